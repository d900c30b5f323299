/*
 * Drives a scene object with optional Master and Robot Spine animations that offers to replace a
 * weapon ability. Picking it up opens the replacement window if the hero's first weapon has any
 * random ability, or else shows a refusal dialog, and leaving range closes the window. Once an
 * ability changes, both animations switch to idle2 and each later window close shows a
 * confirmation dialog.
 */
using UnityEngine;
using Spine.Unity;

namespace Rebellion
{
    public class RepleceWeapon2AbilityTable : MonoBehaviour
    {
        private SkeletonAnimation _masterAnimation;
        private SkeletonAnimation _robotAnimation;

        //Component to control ornament appear and disappear
        private Pickable _pickable;
        //ability replace UI
        private RepleceWeapon2AbilityUI _abilityUI;

        /// <summary>
        /// Cleared by OnAbilityChanged and never set back, so every window close after the first
        /// change shows the dialog.
        /// </summary>
        private bool _notReplaced = true;

        private void Awake()
        {
            var master = transform.Find("Master");

            if (master)
            {
                _masterAnimation = master.GetComponent<SkeletonAnimation>();
            }

            // The same local is reused for the Robot child; either child may be missing, which
            // leaves its animation null.
            master = transform.Find("Robot");
            if (master)
            {
                _robotAnimation = master.GetComponent<SkeletonAnimation>();
            }

            _pickable = GetComponent<Pickable>();
            // All three handlers are subscribed once here, so a Pickable component is required on
            // this object.
            _pickable.OutlineEvent += EnableOutLine;
            _pickable.PickedUpEvent += OnPickUp;
            _pickable.ExitRangeEvent += OnExitRange;
        }

        private void OnEnable()
        {
            // Each enable restarts the looping idle animation; state may still be null, so it is
            // checked first.
            if (_masterAnimation && _masterAnimation.state != null)
            {
                _masterAnimation.state.SetAnimation(0, "idle", true);
            }
            if (_robotAnimation && _robotAnimation.state != null)
            {
                _robotAnimation.state.SetAnimation(0, "idle", true);
            }
        }

        public void PopDialog(string text, Vector2 position)
        {
            var ui = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
            ui.PopDialogAutoHide(text, position, 0.5f);
        }

        /// <summary>
        /// 能力替換後執行該動作
        /// </summary>
        private void OnAbilityChanged(UnitController unit)
        {
            this._notReplaced = false;
            if (_masterAnimation)
            {
            
                _masterAnimation.state.SetAnimation(0, "idle2", true);
            }
            if (_robotAnimation)
            {
            
                _robotAnimation.state.SetAnimation(0, "idle2", true);
            }
        }

        /// <summary>
        /// 視窗關閉時執行該動作
        /// </summary>
        private void OnWindowClosed(WindowId windowId)
        {
            if (!_notReplaced)
            {
                PopDialog(
                        LocalizationManager.Translate("repleced_ability_dialog"),
                        (Vector2)this.transform.position + Vector2.up * 2f);
            }
        }

        private bool HasRandomAbility()
        {
            // Example: a weapon whose RandomAbilityDatas is {null, data} counts, while a null,
            // empty or all-null array does not.
            var weapon0 = GameController.Instance.HeroEntity.GetSceneComponent<HeroWeaponCmp>().GetWeapon(0);
            if (weapon0 == null)
            {
                return false;
            }

            if (weapon0.RandomAbilityDatas == null || weapon0.RandomAbilityDatas.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < weapon0.RandomAbilityDatas.Length; i++)
            {
                if (weapon0.RandomAbilityDatas[i] != null)
                {
                    return true;
                }
            }
            return false;
        }



        public void OnPickUp(UnitController unit)
        {
            if (!HasRandomAbility())
            {
                PopDialog(
                        LocalizationManager.Translate("cant_replece_ability_dialog"),
                        (Vector2)this.transform.position + Vector2.up * 2f);
                return;
            }

            // While a window opened here is still referenced, further pickups do nothing.
            if (!_abilityUI)
            {

                var noty = Singleton<WindowManager>.Instance.OpenWindow(WindowId.RepleceWeapon2Ability, GameUI.Instance.transform, 0.8f);

                _abilityUI = noty.GetComponent<RepleceWeapon2AbilityUI>();
                _abilityUI.AbilityChanged += OnAbilityChanged;
                _abilityUI.WindowClosedEvent += OnWindowClosed;
                // The window and its mask each take the sibling index that the item message dialog
                // has, which changes their draw order relative to that dialog.
                var fromIndex = Singleton<DialogManager>.Instance.Find<ItemMessageUI3>(null).transform.GetSiblingIndex();
                _abilityUI.transform.SetSiblingIndex(fromIndex);
                _abilityUI.Mask.transform.SetSiblingIndex(fromIndex);
            }
        }

        private void OnExitRange(UnitController unit)
        {
            if (_abilityUI)
            {
                _abilityUI.CloseWindow();
                // Dropping the reference lets the next pickup open a new window.
                _abilityUI = null;
            }
        }

        public void EnableOutLine(bool enable)
        {

        }
    }
}
