/*
 * Reads a Time value in seconds and, when executed, runs a coroutine on the GameGuide instance
 * that completes the step after that delay.
 */
using System.Collections;
using System.Collections.Generic;
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
	public class DelayStep : GuideOperator
	{
		private float delay;

		public DelayStep(KeyValue data)
			: base(data)
		{
			delay = data["Time"].GetFloat();
		}

		public override void Execute()
		{
			GameGuide.Instance.StartCoroutine(WaitAndComplete());
		}

		private IEnumerator WaitAndComplete()
		{
			yield return new WaitForSeconds(delay);
			Complete();
		}
	}
}
