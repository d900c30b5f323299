namespace Rebellion
{
    /// <summary>
    /// Route entry: an item kind that drops from DropFrom with the weight DropChance.
    /// </summary>
    [System.Serializable]
    public class DropItemConfig
    {
        public DropSource DropFrom;
        public Item.ItemKind ItemType;
        public float DropChance;
        public ItemQuality Quality;
        public int PreAbilityCount;
    }
}
