/*
 * Drives a hero-activated portal through four visual states and, once the hero commits, walks them
 * onto it and plays a timed departure. Entering the trigger either starts the departure at once or
 * registers the portal as a pick-up target, depending on TransferToNextChapter. In the pick-up
 * case, OnPickUp first passes through either a new-game start or a mode-choice window.
 * OnConfirmInput then auto-moves the hero onto the portal and OnTeleport ends the sequence. Every
 * State assignment re-runs UpdateAnimation, so state changes and visuals always stay in step.
 */
using BehaviorDesigner.Runtime.Tasks;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using Spine;
using Spine.Unity;
using Spine.Unity.Examples;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Rebellion
{
    public class Protal : MonoBehaviour, IPickUpTarget
    {
			/// <summary>
			/// Visual and interaction states; Inactive is the only one in which both trigger
			/// handlers ignore the hero.
			/// </summary>
			public enum PortalState
		    {
			    Inactive,
			    Active,
			    carrying,
			    Trigger,
		    }

		    /// <summary>
		    /// Starts Active, so a freshly placed portal reacts to the hero without any setup.
		    /// </summary>
		    private PortalState _state = PortalState.Active;

		    public PortalState State
		    {
			    get { return _state; }
			    // The setter refreshes the animation even when the new value equals the old one,
			    // which also restarts the one-shot overlay in carrying.
			    set
			    {
				    _state = value;
				    UpdateAnimation();             
			    }
		    }

		    [Tooltip("控制传送门是否传送到下一个关卡")]
		    public bool TransferToNextChapter = true;

		    [Tooltip("控制传送后是否传送门失效")]
		    public bool DisabledAfterTransfer = true;




		    public Vector2 Position
		    {
			    get
			    {
				    return transform.position;
			    }
		    }

		    /// <summary>
		    /// When set, it replaces the chapter change entirely: OnTeleport invokes it instead of
		    /// calling GameController.
		    /// </summary>
		    public Action<UnitController> TeleportEvent;

		    /// <summary>
		    /// True only while OnConfirmInput's auto-move toward the portal is running; the exit
		    /// handler checks it.
		    /// </summary>
		    private bool Transporting;

		    private SkeletonAnimation skl;

		    private string _logicID;

		    private Direction2 _portalType;

		    private GameObject activeBg;

		    private GameObject triggerBg;

		    private GameObject carryingBg;

		    /// <summary>
		    /// The hero collider that registered this portal as a pick-up target, kept so OnDisable
		    /// and OnDestroy can undo the registration.
		    /// </summary>
		    private Collider2D inputCollder;
		    public string PortalId {
			    get => _logicID;
			    set => _logicID = value;
		    }

		    public Direction2 NextChapter {
			    get => _portalType;
			    set => _portalType = value;
		    }

		    void Awake()
		    {
			    Transporting = false;
			    skl = GetComponentInChildren<SkeletonAnimation>();
			    //search bg
			    Transform active = transform.Find("active");
			    if (active)
			    {
				    activeBg = active.gameObject;
			    }

			    Transform trigger = transform.Find("trigger");
			    if (trigger)
			    {
				    triggerBg = trigger.gameObject;
			    }

			    Transform carring = transform.Find("carring");
			    if (carring)
			    {
				    carryingBg = carring.gameObject;
			    }
		    }

		    void Start()
		    {
			    UpdateAnimation();
		    }


		    /// <summary>
		    /// Starts or stops every BaseEffect under the given object, replaying each with its own
		    /// looping flag and duration.
		    /// </summary>
		    private static void OnBgPlay(GameObject bg,bool play)
		    {
			    if (!bg)
				    return;

			    BaseEffect[] effects = bg.GetComponentsInChildren<BaseEffect>();
			    if (play)
			    {
				    foreach (var eff in effects)
				    {
					    eff.Play(eff.IsLooping, eff.Duration);
				    }
			    }
			    else
			    {
				    foreach (var eff in effects)
				    {
					    eff.Stop();
				    }
			    }
		    }

		    /// <summary>
		    /// Track 1 carries the looping base "animation" in every visible state, and track 0
		    /// carries the state-specific overlay on top of it.
		    /// </summary>
		    public void UpdateAnimation()
		    {
			    if (!skl)
				    return;
			    switch (State)
			    {
				    case PortalState.Inactive:
					    // Inactive clears both tracks with a zero mix duration, so the portal
					    // disappears immediately.
					    skl.AnimationState.SetEmptyAnimation(0, 0);
					    skl.AnimationState.SetEmptyAnimation(1, 0);
					    OnBgPlay(activeBg,false);
					    OnBgPlay(triggerBg, false);
					    OnBgPlay(carryingBg, false);
					    break;
				    case PortalState.Active:
					    // Track 1 is only restarted when it is not already playing "animation", so
					    // switching between visible states does not reset the base loop.
					    if (skl.AnimationState == null || skl.AnimationState.GetCurrent(1) == null ||
					        !string.Equals(skl.AnimationState.GetCurrent(1).Animation.Name, "animation",
						        StringComparison.Ordinal))
					    {
						    skl.AnimationState.SetAnimation(1, "animation", true);
					    }
					    // Clears any carrying or Trigger overlay left on track 0.
					    skl.AnimationState.SetEmptyAnimation(0, 0f);
					    OnBgPlay(activeBg,true);
					    OnBgPlay(triggerBg, false);
					    OnBgPlay(carryingBg, false);
					    if (BasementController.Instance != null)
					    {
						    BasementController.Instance.SetGameArrowVisible(true);
					    }
					    break;
				    case PortalState.carrying:
					    if (skl.AnimationState == null || skl.AnimationState.GetCurrent(1) == null ||
					        !string.Equals(skl.AnimationState.GetCurrent(1).Animation.Name, "animation",
						        StringComparison.Ordinal))
					    {
						    skl.AnimationState.SetAnimation(1, "animation", true);
					    }
					    // The overlay plays once and is only applied if the skeleton data contains
					    // it.
					    Spine.AnimationEntry transportAnim = skl.skeleton.Data.FindAnimation("animation2");
					    if (transportAnim != null)
					    {
						    skl.AnimationState.SetAnimation(0, transportAnim, false);
					    }
					    OnBgPlay(activeBg,true);
					    OnBgPlay(triggerBg, false);
					    OnBgPlay(carryingBg, true);

					    break;
				    case PortalState.Trigger:
					    if (skl.AnimationState == null || skl.AnimationState.GetCurrent(1) == null ||
					        !string.Equals(skl.AnimationState.GetCurrent(1).Animation.Name, "animation",
						        StringComparison.Ordinal))
					    {
						    skl.AnimationState.SetAnimation(1, "animation", true);
					    }
					    // Unlike the carrying overlay, this one loops for as long as the hero
					    // stays inside.
					    Spine.AnimationEntry animTrigger = skl.skeleton.Data.FindAnimation("animation3");
					    if (animTrigger != null)
					    {
						    skl.AnimationState.SetAnimation(0, animTrigger, true);
					    }

					    OnBgPlay(activeBg,true);
					    OnBgPlay(triggerBg, true);
					    OnBgPlay(carryingBg, false);
					    // The game arrow is hidden while the hero stands on the portal and shown
					    // again in Active; carrying leaves it as it is.
					    if (BasementController.Instance != null)
					    {
						    BasementController.Instance.SetGameArrowVisible(false);
					    }
					    break;
				    default:
					    break;
			    }
		    }


		    /// <summary>
		    /// Locks the hero for two one-second stages, then hands off to TeleportEvent, the
		    /// chapter change, or neither.
		    /// </summary>
		    private IEnumerator OnTeleport(UnitController unit)
		    {
            UnityEngine.Debug.Log("Begin transfer");

            Singleton<SoundManager>.Instance.PlaySound(9002, false);

			    // Input is disabled here, and only the final branch below turns it back on.
			    State = PortalState.carrying;
			    InputCmp inputCmp = unit.GetComponent<InputCmp>();
			    inputCmp.EnableInput = false;
			    unit.GetComponent<MovementCmp>().StopMove();
			    yield return new WaitForSeconds(1.0f);

			    unit.SetVisible(true);
			    unit.GetComponent<ModelCmp>().ChangeColor(Color.white, 1.0f);
			    yield return new WaitForSeconds(1.0f);
			    // UsedPortal is counted in the event and chapter branches, but not when nothing
			    // happens.
			    if (TeleportEvent != null)
			    {
				    TeleportEvent(unit);
				    ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.UsedPortal, 1L);
			    }
			    else if (TransferToNextChapter)
			    {
				    // The Daily game mode uses its own chapter transition, and every other mode
				    // uses the default one. Both receive the exit direction and the current room
				    // index.
				    switch (GameController.Instance.GameMode)
				    {
					    case GameMode.Daily:
						    GameController.Instance.GotoNextDailyChapter(NextChapter, MapSystem.Instance2.Maps.CurrentRoomIndex);
						    break;
					    default:
						    GameController.Instance.GotoNextChapter(NextChapter, MapSystem.Instance2.Maps.CurrentRoomIndex);
						    break;
				    }
				    ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.UsedPortal, 1L);
			    }
			    else
			    {       
				    //没有任何事件直接开启
				    inputCmp.EnableInput = true;
			    }

			    // Runs after every branch, so a reusable portal returns to whatever state the exit
			    // handler last set.
			    if (DisabledAfterTransfer)
			    {
				    State = PortalState.Inactive;
			    }
			    // Unregisters even in the immediate-teleport path, where no registration was made.
			    unit.GetComponent<HeroCmp>().UnRegisterPickUpEvent(this);
		    }



		    /// <summary>
		    /// Only a UnitController whose data kind is Hero reacts; every other collider is
		    /// ignored.
		    /// </summary>
		    private void OnTriggerEnter2D(Collider2D collision)
		    {
			    if (State == PortalState.Inactive)
				    return;
			    UnitController unit = collision.GetComponent<UnitController>();
			    if (!unit)
				    return;
			    if (unit.Data.Kind != UnitKind2.Hero)
				    return;

			    State = PortalState.Trigger;



			    // Chapter portals wait for the hero's pick-up action, while other portals start
			    // teleporting as soon as the hero enters.
			    if (TransferToNextChapter)
			    {
				    inputCollder = collision;
				    unit.GetComponent<HeroCmp>().RegisterPickUpEvent(this);
			    }
			    else
			    {
				    StartCoroutine(OnTeleport(unit));
			    }
		    }



		    void OnTriggerExit2D(Collider2D collision)
		    {
			    if (State == PortalState.Inactive)
				    return;
			    UnitController unit = collision.GetComponent<UnitController>();
			    if (!unit)
				    return;
			    if (unit.Data.Kind != UnitKind2.Hero)
				    return;
			    // Leaving returns the portal to Active even if it was mid-departure.
			    State = PortalState.Active;

			    if (TransferToNextChapter)
			    {
				    inputCollder = null;
				    unit.GetComponent<HeroCmp>().UnRegisterPickUpEvent(this);
			    }
			    else
			    {
				    if (Transporting)
				    {
					    unit.GetComponent<MovementCmp>().StopMove();
				    }
			    }
		    }

		    /// <summary>
		    /// The new-game path is taken unless both the fifty medal has been awarded and the
		    /// first achievement progress exists; otherwise the player chooses a mode first. Both
		    /// paths continue in OnConfirmInput.
		    /// </summary>
		    public void OnPickUp(UnitController unit)
		    {
			    PlayerData playerData = ModuleLocator.Get<PlayerData>();
			    bool hasProgress = playerData.HasFirstAchievementProgress();
			    if (!playerData.IsMedalFiftyAwarded() || !hasProgress)
			    {
				    ModuleLocator.Get<GameSessionManager>().StartNewGame(() => OnConfirmInput(unit));
				    return;
			    }
			    // Opens the mode window inside the basement window container, with 0.8f as the
			    // third argument.
			    var ui = Singleton<WindowManager>.Instance.OpenWindow(WindowId.ChooseGameMode, BasementController.Instance.WindowContainer, 0.8f).GetComponent<ChooseGameModeUI>();
			    ui.ModeChosen += () => OnConfirmInput(unit);
		    }

		    /// <summary>
		    /// Takes the hero's input away before the walk so the auto-move cannot be overridden.
		    /// </summary>
		    private void OnConfirmInput(UnitController unit)
		    {
			    HeroCmp heroComponent = unit.GetComponent<HeroCmp>();
			    InputCmp inputCmp = unit.GetComponent<InputCmp>();
			    inputCmp.EnableInput = false;
			    Transporting = true;
			    // The path has two points, from the hero's current position straight to the portal
			    // centre.
			    Vector2[] path = new Vector2[]
			    {
				    heroComponent.transform.position,
				    Position
			    };
			    heroComponent.GetComponent<MovementCmp>().AutoMoveByPath(path, (result) =>
				{
					Transporting = false;
					// Snaps onto the exact endpoint whatever the move result was.
					heroComponent.transform.position = path[1];
					// If the portal was deactivated during the walk, the teleport is skipped.
					if (State == PortalState.Inactive)
						return;

					//传送
					StartCoroutine(OnTeleport(heroComponent.GetComponent<UnitController>()));
				});
		    }

        public void EnableOutLine(bool value)
        {
            
        }

        void OnDisable()
        {
            // Reuses the exit handler so a hero still standing in the portal is unregistered as a
            // pick-up target. It does nothing when the state is already Inactive.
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
