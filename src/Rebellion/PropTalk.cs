namespace Rebellion
{
    /// <summary>
    /// One line an NPC may say and its weight in the random pick.
    /// </summary>
    [System.Serializable]
    public class PropTalk
    {
        public string talk;
        public float prop;
    }
}
