namespace Rebellion
{
    /// <summary>
    /// Saved state of the hero's pet: its id, weapon level and current health.
    /// </summary>
    public class PetArchive
    {
        public int PetId;
        public int Level;
        public int Health;
    }
}
