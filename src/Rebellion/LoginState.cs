namespace Rebellion
{
    /// <summary>
    /// Progress of the Game Center login.
    /// </summary>
    public enum LoginState
    {
        NotLogin,
        LoginGameServer
    }
}
