namespace Rebellion.Item
{
    /// <summary>
    /// An amount of a weapon (the laser width): BaseAmount at base, Amount after the item
    /// modifiers.
    /// </summary>
    public class AmountProperty
    {
        public float BaseAmount;
        public float Amount;

        public AmountProperty(float baseAmount)
        {
            BaseAmount = baseAmount;
            Amount = baseAmount;
        }
    }
}
