namespace Rebellion
{
    /// <summary>
    /// One node of the route tree as the map archive keeps it: its route type, whether it is the
    /// current node, and the indices of its children in the traversal order.
    /// </summary>
    [System.Serializable]
    public class RouteNodeDefinition
    {
        public int Index;
        public bool IsLocked;
        public int[] Ids;
    }
}
