namespace RestKit
{
    /// <summary>
    /// The account server the build talks to (see AppSettings.serverHost).
    /// </summary>
    public enum Environments
    {
        STAGING,
        BETA,
        PROD
    }
}
