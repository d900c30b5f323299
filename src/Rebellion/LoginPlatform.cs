namespace Rebellion
{
    /// <summary>
    /// Third-party sign-in offered by the login window.
    /// </summary>
    public enum LoginPlatform
    {
        QQ,
        WEIXIN
    }
}
