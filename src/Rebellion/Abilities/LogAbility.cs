/*
 * Writes its configured message, read from the lowercase log key, to the Unity error log with the
 * current game time appended.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion.Abilities
{
	/// <summary>
	/// 用於log除錯
	/// </summary>
	public sealed class LogAbility : AbilityAction2
	{
		string message = "";
		public LogAbility (string name, KVLib.KeyValue keyValue, AbilityBase ability) : base (name, keyValue, ability)
		{
			owner.TryGetString(keyValue["log"], ref message);
		}

		public override void Execute(Unit2 target = null)
		{
			List<AbilityTarget> targets = ListPool<AbilityTarget>.Get ();
			TargetResolver.ResolveTargets (targets, targetData, owner, context, target);
			ListPool<AbilityTarget>.Release (targets);

			// For the message "hit" at 12.5 seconds, the logged line reads "hit-12.5".
			Debug.LogError(message + "-" + Time.time);
		}
	}
}
