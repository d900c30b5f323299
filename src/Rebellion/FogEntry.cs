namespace Rebellion
{
    /// <summary>
    /// A fog to show on the Direction side of the map Node, Weight being its alpha.
    /// </summary>
    public class FogEntry
    {
        public EdgeAnchor Node;
        public Direction2 Direction;
        public float Weight;
    }
}
