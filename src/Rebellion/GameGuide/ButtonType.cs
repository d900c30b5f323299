namespace Rebellion.GameGuide
{
    /// <summary>
    /// Controls of the game screen that a guide step can point at.
    /// </summary>
    public enum ButtonType
    {
        LeftJoystick,
        ShootButton,
        SwitchButton,
        AbilityButton,
        SelectHeroButton
    }
}
