namespace Rebellion
{
    /// <summary>
    /// Role of a pet; the value is the pet table's PetType.
    /// </summary>
    public enum PetType2
    {
        Defensive,
        Offense,
        Supportive
    }
}
