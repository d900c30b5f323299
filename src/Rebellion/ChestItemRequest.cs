namespace Rebellion
{
    /// <summary>
    /// An item kind a chest may hold and its weight. The callers fill it under several names;
    /// those stand for ItemType and Probability.
    /// </summary>
    [System.Serializable]
    public class ChestItemRequest
    {
        public Item.ItemKind ItemType;
        public float Probability;

        public Item.ItemKind ItemKind { get => ItemType; set => ItemType = value; }
        public Item.ItemKind Kind { get => ItemType; set => ItemType = value; }
        public Item.ItemKind Item { get => ItemType; set => ItemType = value; }
        public Item.ItemKind RequestedKind { get => ItemType; set => ItemType = value; }
        public float Chance { get => Probability; set => Probability = value; }
        public float Amount { get => Probability; set => Probability = value; }
        public float Weight { get => Probability; set => Probability = value; }
        public float probWeight { get => Probability; set => Probability = value; }
        public float RequestedWeight { get => Probability; set => Probability = value; }
    }
}
