namespace Rebellion
{
    /// <summary>
    /// Route entry: a prefab placed in the link between the rooms MapIndex1 and MapIndex2.
    /// </summary>
    [System.Serializable]
    public class ItemInLink
    {
        public int MapIndex1;
        public int MapIndex2;
        public bool Reverse;
        public string ItemPrefab;
    }
}
