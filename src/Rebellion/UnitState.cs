namespace Rebellion
{
    /// <summary>
    /// The states of a unit's state machine.
    /// </summary>
    public enum UnitState
    {
        NullState,
        Any,
        Idle,
        Stand,
        Walk,
        Attack,
        CastAbility,
        AbilityAction,
        AutoMove,
        Hurt,
        Sleep,
        Wake,
        Die,
        Empty,
    }
}
