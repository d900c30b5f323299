/*
 * Shows floating damage numbers over units, using pooled display objects parented to DamageRoot
 * and tracked in a list. DisplayDamage either reuses a unit's oldest display or spawns a new one,
 * then configures it and calls Jump. Jump scales the display in, then jumps and fades it. When the
 * jump completes, the display goes to RemoveDamage through the static Instance, which Awake sets
 * and OnDestroy clears.
 */
using RSG;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Rebellion.AssetBundles;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	public class DamageDisplayManager : MonoBehaviour
	{
		[Header("Damage jump action params")]
		public int MaxCountInOneUint = 10;
		public float DDScaleDuration = 0.2f;
		public float DDJumpHoriOff = 1f;
		public float DDJumpHeight = 1f;
		public float DDJumpPower = 1f;
		public float DDJumpDuration = 1f;
		public float DDFadeOutDuration = 0.5f;

		public Transform DamageRoot;

		private TrashManRecycleBin _damageDisplayRecycleBin;
		private static DamageDisplayManager _instance;
		private List<DamageDisplay> _damageDisplayList = new List<DamageDisplay>();

		public static DamageDisplayManager Instance
		{
			get { return _instance; }
		}

		private void Awake()
		{
			_instance = this;
		}

		private void OnDestroy()
		{
			_instance = null;
		}

		public void DisplayDamage(UnitController uc, int damage, DamageKind dat, Vector2 worldPosition, Unit2 unitData = null)
		{
			var isIceAdd = (dat & DamageKind.IceAdd) != 0;
			var isPosionAdd = (dat & DamageKind.PoisonAdd) != 0;

			// Reuse old damage display or create new one
			var damageDisplays = this._damageDisplayList.FindAll(dd => dd.Unit == uc);
			DamageDisplay damageDisplay;

			// Check damage display count under one unit
			if (damageDisplays.Count > MaxCountInOneUint - 1)
			{
				damageDisplay = damageDisplays.First();
				StopJump(damageDisplay);
			}
			else
			{
				// Cache template asset
				if (this._damageDisplayRecycleBin == null)
				{
					var assetName = "ui/DamageDisplay";
					this._damageDisplayRecycleBin = TrashMan.recycleBinForGameObjectName(assetName);
					if (this._damageDisplayRecycleBin == null)
					{
						var go = AssetBundleManager.LoadAsset<GameObject>(assetName);
						this._damageDisplayRecycleBin = new TrashManRecycleBin(go, assetName);
						TrashMan.manageRecycleBin(this._damageDisplayRecycleBin);
					}
				}

				var spawnedObject = this._damageDisplayRecycleBin.SpawnNewOne();
				spawnedObject.SetActive(true);
				spawnedObject.transform.SetParent(this.DamageRoot, false);

				damageDisplay = spawnedObject.GetComponent<DamageDisplay>();
				this._damageDisplayList.Add(damageDisplay);
			}

			// Configure damage display
			damageDisplay.UnitData = unitData;
			damageDisplay.Damage = damage;
			damageDisplay.DamageType = dat;
			damageDisplay.Unit = uc;
			damageDisplay.IsHidden = isIceAdd;
			damageDisplay.IsMissed = isPosionAdd;

			damageDisplay.transform.position = worldPosition;

			// Play jump scale animation
			Jump(damageDisplay);
		}

		public void RemoveDamage(DamageDisplay damageDisplay)
		{
			this._damageDisplayList.Remove(damageDisplay);
			TrashMan.despawn(damageDisplay.gameObject);
		}

		public void Jump(DamageDisplay damageDisplay)
		{
			// Starting from zero scale makes the number pop in before the jump begins.
			damageDisplay.transform.localScale = Vector2.zero;

			damageDisplay.transform.DOScale(1.0f, this.DDScaleDuration).onComplete += () =>
			{
				var tween = damageDisplay.transform.DOJump(damageDisplay.transform.position + new Vector3(Random.Range(-DDJumpHoriOff, DDJumpHoriOff) , 0, -DDJumpHeight), DDJumpPower, 1, DDJumpDuration);
				var duration = DDJumpDuration;
				// Alpha is remaining jump time divided by fade time: with the defaults 1 and 0.5,
				// the ratio stays at or above 1 for the first half, then falls to 0 at the end.
				tween.onUpdate += () => { damageDisplay.SetAlpha((duration -= Time.deltaTime) / DDFadeOutDuration); };
				tween.onComplete += () =>
				{
					DamageDisplayManager.Instance.RemoveDamage(damageDisplay);
				};
			};
		}

		public void StopJump(DamageDisplay damageDisplay)
		{
			damageDisplay.transform.DOKill(false);
		}
	}
}
