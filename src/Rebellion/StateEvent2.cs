namespace Rebellion
{
    /// <summary>
    /// The events that move a unit's state machine from one state to another.
    /// </summary>
    public enum StateEvent2
    {
        Idle,
        Move,
        Attack,
        FinishAttack,
        CastAbility,
        FinishCastAbility,
        AbilityAction,
        FinishAbilityAction,
        AutoMove,
        FinishAutoMove,
        Hurt,
        Sleep,
        Wake,
        Die,
        Empty,
    }
}
