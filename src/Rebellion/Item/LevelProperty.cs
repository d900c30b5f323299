namespace Rebellion.Item
{
    /// <summary>
    /// Bullet fan of a weapon: CurrentLevel bullets and MinValue degrees apart at base, MaxLevel and
    /// MaxValue after the item modifiers.
    /// </summary>
    public class LevelProperty
    {
        public int CurrentLevel = 1;
        public int MaxLevel = 1;
        public float MinValue;
        public float MaxValue;
    }
}
