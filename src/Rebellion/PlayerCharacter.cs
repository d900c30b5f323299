namespace Rebellion
{
    /// <summary>
    /// The character that the player plays, as GameController.MVP_PlayerCharacter gives it: rid is
    /// the hero's id.
    /// </summary>
    public class PlayerCharacter
    {
        public int rid;
    }
}
