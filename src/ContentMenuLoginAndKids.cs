/// <summary>
/// The dashboard's panel to log in to the account and manage its kids. The log-in form and the
/// kid list are the scene's; the panel itself only shows and hides like the others.
/// </summary>
public class ContentMenuLoginAndKids : AbstractContentMenu
{
}
