/*
 * Scene table the hero picks up to open the RepleceWeapon2 window for the weapon it holds. Awake
 * wires the Pickable events: pick-up opens or reuses the window, leaving range closes it, and the
 * window's close event pops a dialog above the table. m_isReplaced gates pick-up; while it is set,
 * a refusal dialog appears instead.
 */
using Spine.Unity;
using UnityEngine;

namespace Rebellion
{
    public class RepleceWeapon2Table : MonoBehaviour
    {
        //是否已经替换了一条了，这个只能有一次
        bool m_isReplaced = false;

        string m_mark;

        SkeletonAnimation m_masterSkeletonAni;
        SkeletonAnimation m_robotSkeletonAni;
        Pickable m_pickable;

        RepleceWeapon2UI m_repleceWeapon2UI;

        private void Awake()
        {
            // Master and Robot children are optional; their animations are set only when present.
            var _tTransform = transform.Find("Master");
            if (_tTransform) m_masterSkeletonAni = _tTransform.GetComponent<SkeletonAnimation>();
            _tTransform = transform.Find("Robot");
            if (_tTransform) m_robotSkeletonAni = _tTransform.GetComponent<SkeletonAnimation>();
            m_pickable = GetComponent<Pickable>();
            m_pickable.OutlineEvent += EnableOutLine;
            m_pickable.PickedUpEvent += OnPickUp;
            m_pickable.ExitRangeEvent += DestroyTool;
        }

        private void OnEnable()
        {
            // state can be null before the skeleton is set up, so it is checked before setting the
            // looping idle on track 0.
            if (m_masterSkeletonAni && m_masterSkeletonAni.state != null)
                m_masterSkeletonAni.state.SetAnimation(0, "idle", true);
            if (m_robotSkeletonAni && m_robotSkeletonAni.state != null)
                m_robotSkeletonAni.state.SetAnimation(0, "idle", true);
        }

        /// <summary>
        /// dialog界面的中间文字
        /// </summary>
        public void PopDialog(string text, Vector2 pos)
        {
            // Shows the text at the given position, hidden again automatically with a 0.5
            // argument.
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(text, pos, 0.5f);
        }

        void RefreshGetSameAbility(WindowId windowId)
        {
            // The dialog sits two units above the table.
            PopDialog(LocalizationManager.Translate("repleced_ability_dialog"), transform.position + Vector3.up * 2);
        }

        bool IsReplaced()
        {
            // Returns true while no replacement is recorded, so true means pick-up may go on.
            if (m_isReplaced) return false;
            return true;
        }

        public void OnPickUp(UnitController _unitController)
        {
            if (!IsReplaced())
            {
                PopDialog(LocalizationManager.Translate("cant_replece_ability_dialog"), transform.position + Vector3.up * 2);
                return;
            }

            // The window is opened once and reused; the close handler is attached only on opening,
            // so it is not added twice.
            if (m_repleceWeapon2UI == null)
            {
                GameObject _tGameObject = Singleton<WindowManager>.Instance.OpenWindow(WindowId.RepleceWeapon2, GameUI.Instance.transform, 0.8f);
                m_repleceWeapon2UI = _tGameObject.GetComponent<RepleceWeapon2UI>();
                m_repleceWeapon2UI.WindowClosedEvent += RefreshGetSameAbility;
            }
            Item.WeaponItem _tempWeapon;
            // Always shows the picking unit's equipped weapon 0.
            _tempWeapon = _unitController.GetComponent<HeroWeaponCmp>().GetWeapon(0);

            m_repleceWeapon2UI.ShowInfo(_tempWeapon);
            m_repleceWeapon2UI.SetUint(_unitController);
        }

        private void DestroyTool(UnitController _unitController)
        {
            // Leaving range closes the window and drops the reference, so the next pick-up opens a
            // new one.
            if (m_repleceWeapon2UI)
            {
                m_repleceWeapon2UI.CloseWindow();
                m_repleceWeapon2UI = null;
            }
        }

        public void EnableOutLine(bool _isActive)
        {
        }
    }
}
