/*
 * Runs a portal that takes a hero either to the next chapter or to a TeleportEvent handler. A hero
 * touching the portal while it is Active is handled in one of two ways. If TransferToNextChapter
 * is set, the portal registers as the hero's pick-up target. OnPickUp then walks the hero to
 * moveToTrans and starts TeleportRoutine. Otherwise TeleportRoutine starts at once. The State
 * setter drives the Spine animation through UpdateAnimation, and the trigger handlers react only
 * while State is Active.
 */
using DG.Tweening;
using Rebellion.AssetBundles;
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;

namespace Rebellion
{
	/// <summary>
	/// 传送门（移动版）
	/// </summary>
	public class Protal3 : MonoBehaviour, IPickUpTarget
	{
		/// <summary>
		/// Carrying is set only by TeleportRoutine, which leaves it for Active only when
		/// DisabledAfterTransfer is off; otherwise OnEnable is what returns the portal to Active.
		/// </summary>
		public enum PortalState
		{
			Inactive,
			Active,
			carrying
		}

		/// <summary>
		/// 控制传送门是否传送到下一个关卡
		/// </summary>
		[Tooltip("控制传送门是否传送到下一个关卡")]
		public bool TransferToNextChapter = true;

		/// <summary>
		/// 控制传送后是否传送门失效
		/// </summary>
		[Tooltip("控制传送后是否传送门失效")]
		public bool DisabledAfterTransfer = true;

		/// <summary>
		/// When set, TeleportRoutine calls this instead of changing chapter, and
		/// TransferToNextChapter is not checked there.
		/// </summary>
		public Action<UnitController> TeleportEvent;

		/// <summary>
		/// OnEnable writes this field directly, so re-enabling resets the logic without restarting
		/// an animation.
		/// </summary>
		private PortalState _state = PortalState.Active;
		/// <summary>
		/// True while the auto move started by OnPickUp is running; the move callback clears it.
		/// </summary>
		private bool Hisable;

		public Transform moveToTrans;

		public PortalState State
		{
			get
			{
				return this._state;
			}
			set
			{
				// Every assignment restarts the animation, even if the value is unchanged.
				this._state = value;
				this.UpdateAnimation();
			}
		}


		public Vector2 TargetPosition => moveToTrans.position;

		/// <summary>
		/// Holds the hero collider registered in chapter mode, so OnDisable and OnDestroy can
		/// replay the exit logic.
		/// </summary>
		private Collider2D _heroCollider;

		private SkeletonAnimation _skeleton;

		private string _tag;


		public string Tag { get => _tag; set => _tag = value; }

		private void Awake()
		{
			Hisable = false;
			_skeleton = GetComponentInChildren<SkeletonAnimation>();
		}

		// Start is called before the first frame update
		private void Start()
		{
			UpdateAnimation();
		}

		/// <summary>
		/// 更新动画状态
		/// </summary>
		public void UpdateAnimation()
		{
			// Without a skeleton in the children, state changes still affect logic but show
			// nothing.
			if (!_skeleton)
				return;
			switch (_state)
			{
				case PortalState.Inactive:
					_skeleton.state.SetEmptyAnimation(0, 0f);
					break;
				case PortalState.Active:
					// Each Active assignment subscribes OnAnimationEvent to the new track entry,
					// so the "ss" event plays its sound.
					_skeleton.state.SetAnimation(0, "1", loop: false).Event += OnAnimationEvent;
					break;
				case PortalState.carrying:
					_skeleton.state.SetAnimation(0, "2", loop: true);
					break;
			}
		}

		public void nextComp(Spine.AnimationState state, int trackIndex, SpineEventArgs e)
		{
		}

		private void OnEnable()
		{
			_state = PortalState.Active;
		}

		private IEnumerator TeleportRoutine(UnitController hero)
		{
			Debug.Log("Begin transfer");
			Singleton<SoundManager>.Instance.PlaySound(9002, false);
			// Leaving Active blocks OnTriggerEnter2D and OnTriggerExit2D until State returns to
			// Active.
			State = PortalState.carrying;
			InputCmp component = hero.GetComponent<InputCmp>();
			component.EnableInput = false;
			hero.GetComponent<MovementCmp>().StopMove();
			// Together with the second wait, this gives one second between entering and the
			// chapter change or event.
			yield return new WaitForSeconds(0.5f);
			hero.SetVisible(true);
			hero.GetComponent<ModelCmp>().ChangeColor(Color.white, 0.5f);
			SpawnFog();
			yield return new WaitForSeconds(0.5f);
			// TeleportEvent takes priority over TransferToNextChapter, and only these two branches
			// count a portal use; the last branch just gives input back.
			if (this.TeleportEvent != null)
			{
				this.TeleportEvent(hero);
				ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.UsedPortal, 1L);
			}
			else if (this.TransferToNextChapter)
			{
				if (GameController.Instance.GameMode == GameMode.Daily)
				{
					GameController.Instance.GotoNextDailyChapter(Direction2.Bottom, MapSystem.Instance2.Maps.CurrentRoomIndex);
				}
				else
				{
					GameController.Instance.GotoNextChapter(Direction2.Bottom, MapSystem.Instance2.Maps.CurrentRoomIndex);
				}
				ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.UsedPortal, 1L);
			}
			else
			{
				component.EnableInput = true;
			}
			// Unregistered on every branch, so a later pick-up press cannot retrigger this portal.
			hero.GetComponent<HeroCmp>().UnRegisterPickUpEvent(this);
			if (!this.DisabledAfterTransfer)
			{
				State = PortalState.Active;
			}
		}

		private void SpawnFog()
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/Fog"));
			gameObject.transform.position = base.transform.position;
			gameObject.transform.parent = MapSystem.Instance2.MapParent.transform;
			Vector3 localPosition = gameObject.transform.localPosition;
			// Fog starts 20 units to the left along the map parent's local x. DOMove then moves it
			// over 1 second to the saved coordinates.
			Vector3 endValue = new Vector3(localPosition.x - 20f, localPosition.y, localPosition.z);
			gameObject.transform.localPosition = endValue;
			gameObject.transform.DOMove(localPosition, 1f);
		}

		/// <summary>
		/// 控制过关
		/// </summary>
		private void OnTriggerEnter2D(Collider2D other)
		{
			if (State != PortalState.Active)
				return;
			UnitController component = other.GetComponent<UnitController>();
			if (!component)
				return;
			if (component.Data.Kind != UnitKind2.Hero)
				return;

			// Chapter mode waits for an explicit pick-up; otherwise touching the portal teleports
			// at once.
			if (TransferToNextChapter)
			{
				_heroCollider = other;
				component.GetComponent<HeroCmp>().RegisterPickUpEvent(this);
				// Plays "2" without changing State, so the portal stays Active and can still react
				// to the exit.
				_skeleton.state.SetAnimation(0, "2", loop: true);
			}
			else
			{
				StartCoroutine(TeleportRoutine(component));
			}
		}

		/// <summary>
		/// 球离开了
		/// </summary>
		private void OnTriggerExit2D(Collider2D other)
		{
			if (State != PortalState.Active)
				return;
			UnitController component = other.GetComponent<UnitController>();
			if (!component)
				return;
			if (component.Data.Kind != UnitKind2.Hero)
				return;
			if (TransferToNextChapter)
			{
				_heroCollider = null;
				component.GetComponent<HeroCmp>().UnRegisterPickUpEvent(this);
				// Exit loops "3".
				_skeleton.state.SetAnimation(0, "3", loop: true);
			}
			else
			{
				// Outside chapter mode, a hero leaving during an auto move is stopped.
				if (Hisable)
					component.GetComponent<MovementCmp>().StopMove();
			}
		}

		public void OnPickUp(UnitController hero)
		{
			HeroCmp heroCmp = hero.GetComponent<HeroCmp>();

			hero.GetComponent<InputCmp>().EnableInput = false;
			Hisable = true;
			// A two-point path from the hero's current position straight to TargetPosition.
			Vector2[] pathPoints = new Vector2[2]
			{
			heroCmp.transform.position,
			TargetPosition
			};

			heroCmp.GetComponent<MovementCmp>().AutoMoveByPath(pathPoints, delegate (bool finished)
			{
				Hisable = false;
				// Snaps to the end point whether or not the move finished; the teleport starts
				// only if the portal is still Active.
				heroCmp.transform.position = pathPoints[1];
				if (State != PortalState.Active)
					return;
				StartCoroutine(TeleportRoutine(heroCmp.GetComponent<UnitController>()));
			});
		}

		public void EnableOutLine(bool enable)
		{
		}

		private void OnDisable()
		{
			// Replays the exit so the hero drops this pick-up target. The exit logic still
			// requires State to be Active.
			if ((bool)_heroCollider)
				this.OnTriggerExit2D(_heroCollider);
		}

		private void OnDestroy()
		{
			if ((bool)_heroCollider)
				this.OnTriggerExit2D(_heroCollider);
		}

		private void OnAnimationEvent(TrackEntry entry, SpineEventArgs e)
		{
			// Only the "ss" event plays the throttled sound at the portal position.
			if (e.Data.Name == "ss")
			{
				Singleton<SoundManager>.Instance.PlayThrottled(9055, base.transform.position, false);
			}
		}
	}
}
