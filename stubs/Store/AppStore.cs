// Stand-in for the platform app store behind FullVersionIAP (in-app purchases). It answers
// unpaid: a purchase fails and a restore finds nothing, unless a test's own call makes it sell
// (SetSellingForTests). Its catalogue holds the products with their localised prices.
using System;
using System.Collections.Generic;

public static class AppStore
{
    static readonly Dictionary<string, string> catalogue = new Dictionary<string, string> { { "fullversion", "3,99 €" } };
    static readonly HashSet<string> owned = new HashSet<string>();
    static bool selling;

    public static bool connected = true;

    /// <summary>Only a test calls this: the store then completes purchases.</summary>
    public static void SetSellingForTests(bool sells) { selling = sells; }

    public static void ResetForTests() { selling = false; connected = true; owned.Clear(); }

    public static string LocalisedPrice(string productId)
    {
        return connected && catalogue.TryGetValue(productId, out string price) ? price : "";
    }

    public static void Purchase(string productId, Action<bool> done)
    {
        bool ok = connected && selling && catalogue.ContainsKey(productId);
        if (ok) owned.Add(productId);
        done(ok);
    }

    public static void Restore(string productId, Action<bool> done)
    {
        done(connected && owned.Contains(productId));
    }
}
