namespace Rebellion
{
    /// <summary>
    /// Route entry: weight of an ability type among a route's ability drops.
    /// </summary>
    [System.Serializable]
    public class AbilityType_Chance
    {
        public string AbilityType;
        public float Chance;
    }
}
