namespace Rebellion
{
    /// <summary>
    /// A hand: a boss hand's side (StoneStatueHandController.HandType) or the hand a weapon is
    /// held in (AnimationController; WeaponData.AttachedHand 1 is the left hand).
    /// </summary>
    public enum HandSide
    {
        Right = 0,
        Left = 1
    }
}
