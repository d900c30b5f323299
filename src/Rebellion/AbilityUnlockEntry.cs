namespace Rebellion
{
    /// <summary>
    /// One forge list entry: the item id and its unlock state.
    /// </summary>
    public struct AbilityUnlockEntry
    {
        public int Id;
        public ForgeItemState State;

        public AbilityUnlockEntry(int id, ForgeItemState state)
        {
            Id = id;
            State = state;
        }
    }
}
