namespace Rebellion
{
    /// <summary>
    /// The configuration that the game's views share: the role that the player plays, which
    /// MapSystem sets from GameController.MVP_PlayerCharacter on each chapter load.
    /// </summary>
    public class ConfigProxy
    {
        public static readonly ConfigProxy Instance = new ConfigProxy();

        public RoleData RoleData = new RoleData();
    }
}
