/*
 * Tower stand state: it plays the Stand animation, and on each update it scans every soldier and
 * targets one within attack range, switching the tower to the attack state.
 */
namespace Rebellion.Battle
{
	public class StandState : StateHandler
	{
		public static Fixed AccumulatedDistance;
		public static string DistanceLog;
		
		public StandState()
		{
			Initialize();
		}

		private void Initialize()
		{
			HandledState = StateId.TowerStandState;
		}

		public override void Attach(Building unit)
		{
			Unit = unit;
		}

		public override void Activate(Fixed duration)
		{
			Unit.PlayAnimation("Stand");
		}

		public override void Deactivate()
		{
		}

		//Find enermy
		public override void Update()
		{
			for (int i = 0; i < GameState.Soldiers.Count; i++)
			{
				Soldier2 a = GameState.Soldiers[i];
				Fixed b = Vector32.Distance(Unit.DefaultPose, a.DefaultPose);
				// DistanceLog and AccumulatedDistance are static, so they gather values across
				// every tower that uses this state.
				DistanceLog += b.ToString() + ",";
				if (Fixed.NotGreater(b, Unit.AttackRange))
				{
					AccumulatedDistance = Fixed.Sum(AccumulatedDistance, b);
					// The loop does not stop after a match, so each later soldier in range repeats
					// the targeting steps and the state change.
					Unit.Parent = a;
					Unit.AddDeathListener(a);
					a.AddDependent(Unit);
					Unit.ChangeState(StateId.TowerAttackState);
				}
			}
		}
	}
}
