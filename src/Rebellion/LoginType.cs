namespace Rebellion
{
    /// <summary>
    /// How the current account logged in (LoginManager.CurrentLoginType); None before any login.
    /// </summary>
    public enum LoginType
    {
        None,
        Guest,
        QQ,
        Weixin,
        EWAN
    }
}
