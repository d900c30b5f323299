namespace Rebellion
{
    /// <summary>
    /// The role that the player plays: Rid is its id, the played hero's id.
    /// </summary>
    public class RoleData
    {
        public int Rid;
    }
}
