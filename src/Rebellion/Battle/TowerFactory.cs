/*
 * Builds a magic tower, puts it in the stand state so it begins scanning for soldiers, and adds it
 * to the shared tower list.
 */
namespace Rebellion.Battle
{
	public class TowerFactory
	{
		public Tower2 Build()
		{
			Tower2 a = new MagicTower();
			a.ChangeState(StateId.TowerStandState);
			GameState.Towers.Add(a);
			return a;
		}
	}
}
