namespace Rebellion
{
	/// <summary>
	/// The unit that stands for no unit where a hit or a bullet has none: a bullet stopped by a wall
	/// (DirectionBlock), a trap's laser that no unit fired (Passive). Both are null.
	/// </summary>
	public static class HitEffectKind
	{
		public static readonly Unit2 DirectionBlock = null;

		public static readonly Unit2 Passive = null;
	}
}
