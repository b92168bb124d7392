using System.Globalization;

/// <summary>
/// The device's country code ("GB", "US", ...), taken from its culture; empty when the culture
/// names no country.
/// </summary>
public static class iOSCountryCodeUtils
{
    public static string GetCountryCode()
    {
        string name = CultureInfo.CurrentCulture.Name;
        int dash = name.LastIndexOf('-');
        return dash < 0 ? string.Empty : name.Substring(dash + 1);
    }
}
