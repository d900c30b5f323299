namespace Rebellion
{
    /// <summary>
    /// Which team, seen from the caster, a target filter accepts.
    /// </summary>
    public enum TargetTeam
    {
        None,
        Enemy,
        Friend,
        Both,
    }
}
