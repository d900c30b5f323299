/*
 * Turns one or more named trigger events into a single PopTriggered notification. An OrdinalType
 * child equal to "RETAINING" (exact case) selects Retaining. Any other value leaves the default,
 * Disposable. A PopEvent child lists event names; for each name the constructor reuses or creates
 * an EventAbility and subscribes OnPopEvent to its Updated event.
 */
using System;
using UnityEngine;

namespace Rebellion.Abilities
{
	public class PopEventModifier : Ability2
	{
		private PopEventModifier.OrdinalType ordinal;
		public event Action PopTriggered;
		public enum OrdinalType
		{
			Disposable,
			Retaining
		}
		public PopEventModifier.OrdinalType Ordinal
		{
			get
			{
				return this.ordinal;
			}
		}
		public PopEventModifier(Unit2 caster, Unit2 target, string name, Ability3 ability, KVLib.KeyValue keyValues) : base(caster, target, name, ability, keyValues)
		{
			if (keyValues != null)
			{
				foreach (KVLib.KeyValue keyValue in keyValues.Children)
				{
					string key;
					if ((key = keyValue.Key) != null)
					{
						if (key == "OrdinalType")
						{
							if (string.Equals(keyValue.Value, "RETAINING", StringComparison.Ordinal))
							{
								this.ordinal = PopEventModifier.OrdinalType.Retaining;
								continue;
							}
							continue;
						}
						else if (key == "PopEvent")
						{
							// The value is split on '|'. For example, "A|B" hooks both A and B to
							// the same pop.
							string[] array = keyValue.Value.Split(new char[]
							{
								'|'
							});
							for (int i = 0; i < array.Length; i++)
							{
								string text = array[i];
								EventAbility handler;
								if (!this.TriggerHandlers.TryGetValue(text, out handler))
								{
									handler = new EventAbility(this, text, null);
									this.TriggerHandlers[text] = handler;
								}
								handler.Updated += this.OnPopEvent;
							}
							continue;
						}
					}
				}
			}
		}

		private void OnPopEvent()
		{
			// Does nothing when there are no subscribers.
			if (this.PopTriggered != null)
			{
				this.PopTriggered();
			}
		}
	}
}
