/*
 * Grizzly soldier type: OnAttack sets its health to 200, and the constructor registers the soldier
 * prefab under the name "grizzly".
 */
namespace Rebellion.Battle
{
	public class GrizzlySoldier : Soldier2
	{
		public GrizzlySoldier()
		{
			OnAttack();
			Notify("Prefabs/Soldier", this);
			
			Name = "grizzly";
		}

		public override void Update()
		{
			base.Update();
		}

		public override void OnAttack()
		{
			ResetHealth(Fixed.FromInteger(200L));
		}
	}
}
