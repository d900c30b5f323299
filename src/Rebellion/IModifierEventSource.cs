namespace Rebellion
{
    /// <summary>
    /// A component of a bullet told when the bullet ends (BulletDieCmp.Die).
    /// </summary>
    public interface IModifierEventSource
    {
        void OnBulletFinish(Unit2 unit);
    }
}
