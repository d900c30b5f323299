/*
 * Seeded linear congruential generator, so the same seed always yields the same sequence. The
 * range helpers reduce raw values by modulo into a half-open range [min, max).
 */
namespace Rebellion.Battle
{
	public class LcgRandom
	{
		private ulong state = 1;
		public LcgRandom(ulong seed)
		{
			state = seed;
		}

		public uint Next()
		{
			// The 64-bit state wraps on overflow, and dividing by 65536 drops the low 16 bits
			// before the result is truncated to 32 bits.
			state = 1103515245 * state + 12345;
			return (uint) (state / 65536);
		}

		public uint Next(uint max)
		{
			return Next() % max;
		}

		public uint Range(uint min, uint max)
		{
			if (min > max)
			{
				throw new System.ArgumentOutOfRangeException("minValue", string.Format("'{0}' can not be greater than '{1}'", min, max));
			}
			// The upper bound is exclusive, so Range(1, 3) yields 1 or 2; when min equals max, the
			// modulo divides by zero.
			return this.Next(max - min) + min;
		}

		public int Next(int max)
		{
			return (int)((long)this.Next() % (long)max);
		}

		public int Range(int min, int max)
		{
			if (min > max)
			{
				throw new System.ArgumentOutOfRangeException("minValue", string.Format("'{0}' can not be greater than '{1}'", min, max));
			}
			return this.Next(max - min) + min;
		}

		public Fixed Range(Fixed min, Fixed max)
		{
			if (Fixed.GreaterThan(min, max))
			{
				throw new System.ArgumentOutOfRangeException("minValue", string.Format("'{0}' can not be greater than '{1}'", min, max));
			}
			// Works on raw fixed-point values, so the result can fall on any raw step between min
			// and max.
			return Fixed.FromRaw(Next((uint) (max.RawValue - min.RawValue)) + min.RawValue);
		}
	}//랜덤을 이런식으로 돌릴수 있단다.
}
