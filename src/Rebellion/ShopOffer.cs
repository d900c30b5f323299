/*
 * Data for one shop offer; both counters start at -1.
 */
namespace Rebellion
{
	public class ShopOffer
	{
		public int Id;
		public int Diamonds;
		public int Gold;
		public double Price;
		public HeroRecord Item;
		public int RemainingClaims = -1;
		public int Sequence = -1;
	}
}
