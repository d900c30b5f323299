namespace Rebellion
{
    /// <summary>
    /// How a hero, pet or weapon is unlocked; the value is the config table's UnlockType, where 0
    /// is unlocked from the start.
    /// </summary>
    public enum UnlockType2
    {
        Unlocked = 0,
        Currency = 1,
        Soul = 2,
        Achievement = 3,
        Level = 4,
        Lottery = 5,
        ShopGold = 6
    }
}
