/*
 * Links two portal objects: while Running, a hero inside can trigger pick-up, which walks them
 * onto this portal and then moves them to Destination's position. The Running setter keeps the
 * single looping animation in step with the flag. The hero is stunned and blocked from switching
 * weapons for two half-second stages before the jump. The minimap is then shown. This portal's own
 * Running state is left unchanged.
 */
using BehaviorDesigner.Runtime.Tasks;
using DG.Tweening;
using Spine;
using Spine.Unity;
using Spine.Unity.Examples;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	public class Protal2 : MonoBehaviour, IPickUpTarget
	{

		/// <summary>
		/// The target portal; only its transform position is read when the hero arrives.
		/// </summary>
		public Protal2 Destination;

		[InspectorLabel("Running")]
		[SerializeField]
		private bool _running;

		/// <summary>
		/// Setting the flag immediately starts or clears the looping animation on track 0.
		/// </summary>
		public bool Running
		{
			get { return _running; }
			set
			{
				_running = value;
				UpdateAnimation();
			}

		}

		public Vector2 Position
		{
			get
			{
				return transform.position;
			}
		}


		private bool Transporting;

		private SkeletonAnimation skl;

		private Collider2D inputCollder;

		void Awake()
		{
			Transporting = false;
			skl = GetComponentInChildren<SkeletonAnimation>();

		}

		void Start()
		{
			UpdateAnimation();
		}

		public void UpdateAnimation()
		{
			if (!skl)
				return;
			if (_running)
			{
				skl.AnimationState.SetAnimation(0, "animation", true);

			}
			else
			{
				skl.AnimationState.SetEmptyAnimation(0, 0);
			}
		}


		/// <summary>
		/// Both unit states are set before the first wait and reset after the second, so the hero
		/// is locked for about one second in total.
		/// </summary>
		private IEnumerator OnTeleport(UnitController unit)
		{
			unit.SetState(UnitState2.Stun);
			unit.SetState(UnitState2.NoSwitchWeapon);
			unit.GetComponent<MovementCmp>().StopMove();
			yield return new WaitForSeconds(0.5f);

			unit.SetVisible(true);
			unit.GetComponent<ModelCmp>().ChangeColor(Color.white, 0.5f);
			yield return new WaitForSeconds(0.5f);
			unit.ResetState(UnitState2.Stun);
			unit.ResetState(UnitState2.NoSwitchWeapon);

			// The hero lands directly on the destination's position, inside its trigger.
			unit.transform.position = Destination.transform.position;
			//传送结束
			GameController.Instance.MiniMapShown = true;
		}



		/// <summary>
		/// When the portal is not Running it ignores entering units, and it also ignores anything
		/// that is not a Hero.
		/// </summary>
		private void OnTriggerEnter2D(Collider2D collision)
		{
			if (!Running)
				return;
			UnitController unit = collision.GetComponent<UnitController>();
			if (!unit)
				return;
			if (unit.Data.Kind != UnitKind2.Hero)
				return;
			inputCollder = collision;

			unit.GetComponent<HeroCmp>().RegisterPickUpEvent(this);
		}



		/// <summary>
		/// Also returns early when not Running, so stopping a portal while the hero is inside
		/// leaves the pick-up registration in place.
		/// </summary>
		void OnTriggerExit2D(Collider2D collision)
		{
			if (!Running)
				return;
			UnitController unit = collision.GetComponent<UnitController>();
			if (!unit)
				return;
			if (unit.Data.Kind != UnitKind2.Hero)
				return;
			inputCollder = null;
			unit.GetComponent<HeroCmp>().UnRegisterPickUpEvent(this);
		}

		/// <summary>
		/// Input is not disabled during this walk, unlike Protal's OnConfirmInput.
		/// </summary>
		public void OnPickUp(UnitController unit)
		{
			HeroCmp heroComponent = unit.GetComponent<HeroCmp>();
			Transporting = true;
			Vector2[] path = new Vector2[]
			{
				heroComponent.transform.position,
				Position
			};
			// Regardless of the move result, the hero is snapped onto the portal and the teleport
			// starts.
			heroComponent.GetComponent<MovementCmp>().AutoMoveByPath(path, (result) =>
			{
				Transporting = false;
				heroComponent.transform.position = path[1];

				//传送
				StartCoroutine(OnTeleport(heroComponent.GetComponent<UnitController>()));
			});
		}

		public void EnableOutLine(bool value)
        {
            
        }

		/// <summary>
		/// Calls the exit handler for a hero still inside so the pick-up registration is removed
		/// when the portal is switched off.
		/// </summary>
		void OnDisable()
		{
			if (inputCollder)
			{
				OnTriggerExit2D(inputCollder);
			}
		}

		void OnDestroy()
		{
			if (inputCollder)
			{
				OnTriggerExit2D(inputCollder);
			}
		}
	}
}
