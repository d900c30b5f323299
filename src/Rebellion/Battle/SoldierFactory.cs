/*
 * Spawns a grizzly soldier, adds it to the shared soldier list and starts its interpolation.
 */
namespace Rebellion.Battle
{
	public class SoldierFactory
	{
		public Soldier2 Spawn()
		{
			Soldier2 a = new GrizzlySoldier();
			GameState.Soldiers.Add(a);
			a.StartInterpolation();
			return a;
		}
	}
}
