/*
 * Describes what an ability aims at: either a unit or a fixed point. The constructor that ran sets
 * Kind and clears the other field.
 */
using UnityEngine;

namespace Rebellion.Abilities
{
	public class AbilityTarget
	{
		public enum TargetKind
		{
			Unit,
			Point
		}
		public AbilityTarget.TargetKind Kind;
		public Unit2 TargetUnit;
		public Vector2? Point4;
		public AbilityTarget(Unit2 unit)
		{
			this.Kind = AbilityTarget.TargetKind.Unit;
			this.TargetUnit = unit;
			this.Point4 = null;
		}
		public AbilityTarget(Vector2 point)
		{
			this.Kind = AbilityTarget.TargetKind.Point;
			this.Point4 = new Vector2?(point);
			this.TargetUnit = null;
		}
		public Vector2 GetPosition()
		{
			if (this.Kind == AbilityTarget.TargetKind.Unit)
			{
				// Reads the unit's controller transform each call, so the result follows a moving
				// unit. The z coordinate is dropped.
				return this.TargetUnit.GetController().transform.position;
			}
			return this.Point4.Value;
		}
	}
}
