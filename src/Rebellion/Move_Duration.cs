namespace Rebellion
{
	/// <summary>
	/// One stage of a SequenceMove: the move that drives the bullet and how long it runs, in seconds.
	/// </summary>
	[System.Serializable]
	public class Move_Duration
	{
		public BaseMove Move;

		public float Duration;
	}
}
