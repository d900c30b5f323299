/*
 * Holds a typed value with its source operation and raw text. Both parse helpers return 0 when
 * Text is null or not a number.
 */
namespace Rebellion.Abilities
{
	public struct ParsedValue<T>
	{
		public T Value;
		public AbilityOperation Source;
		public string Text;
		public int ParseInt()
		{
			int result;
			int.TryParse(this.Text, out result);
			return result;
		}

		public float ParseFloat()
		{
			float result;
			float.TryParse(this.Text, out result);
			return result;
		}
	}
}
