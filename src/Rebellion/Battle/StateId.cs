namespace Rebellion.Battle
{
    /// <summary>
    /// The states that the battle simulation's state machines register.
    /// </summary>
    public enum StateId
    {
        NormalState,
        TowerAttackState,
        TowerStandState,
        CoolingState,
    }
}
