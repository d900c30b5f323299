/*
 * Turns a world object into a one-time weapon upgrade station. Picking it up checks gold and the
 * first weapon's level, then opens an UpgradeWeaponUI; leaving range closes that window. Once the
 * window reports an upgrade through its Upgraded event, further pickups only show a message.
 */
using UnityEngine;
using Rebellion;
using Rebellion.AssetBundles;

namespace Rebellion
{
    public class UpgradeWeaponTableController : MonoBehaviour
    {
        private Canvas _stageCanvas;
        /// <summary>
        /// Set by OnUpgrade through the window's Upgraded event; once true, pickups only pop the
        /// level_upped message.
        /// </summary>
        private bool _upgraded;

        private Pickable _pickable;
        /// <summary>
        /// The open window, or null. It is cleared on leave, so the next pickup opens a fresh one.
        /// </summary>
        private UpgradeWeaponUI _upgradeWeaponUI;

        void Awake()
        {
            // Awake needs a GameObject named GameCanvas in the scene and a Pickable on this
            // object.
            _stageCanvas = GameObject.Find("GameCanvas").GetComponent<Canvas>();

            _pickable = GetComponent<Pickable>();
            _pickable.OutlineEvent += OnHover;
            _pickable.PickedUpEvent += OnPickUp;
            _pickable.ExitRangeEvent += OnLeave;
        }

        private void OnHover(bool isHover)
        {

        }

        private void OnLeave(UnitController unitController)
        {
            // Unity's overloaded bool check also treats a destroyed window as absent.
            if (this._upgradeWeaponUI)
            {
                _upgradeWeaponUI.CloseWindow();
                this._upgradeWeaponUI = null;
            }
        }

        private void OnPickUp(UnitController player)
        {
            if (_upgraded)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(LocalizationManager.Translate("level_upped") + "!", this.transform.position + new Vector3(0, 1.36f), 0.5f);
                return;
            }

            var chapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
            var gold = ConfigManager.Instance.ItemPrices.GetBasePrice(chapter);
            // Only checks against the base price; no gold is taken here.
            var hasEnoughGold = player.GetComponent<GoldCmp>().HasEnoughGold(gold);
            if (!hasEnoughGold)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(LocalizationManager.Translate("gold_not_enough") + "!", this.transform.position + new Vector3(0, 1.36f), 0.5f);
                return;
            }
            var playerWeapon = player.GetComponent<HeroWeaponCmp>();
            // Only weapon slot 0 is offered for upgrade.
            var weapon = playerWeapon.GetWeapon(0);

            // A missing weapon, or one at ConfigInt07 or above, gets the max-level message
            // instead.
            if (weapon != null && weapon.Level < GameConfig.ConfigInt07) //檢查當前武器是否達到最大值
            {
                // An already open window is reused. Only a newly opened one is subscribed and
                // reordered, so OnUpgrade is added once per window.
                if (!_upgradeWeaponUI)
                {
                    GameObject window = Singleton<WindowManager>.Instance.OpenWindow(WindowId.UpgradeWeapon, GameUI.Instance.transform, 0.8f);
                    this._upgradeWeaponUI = window.GetComponent<UpgradeWeaponUI>();
                    this._upgradeWeaponUI.Upgraded += OnUpgrade;

                    // The window and its mask are both moved to the sibling index currently held
                    // by the ItemMessageUI2 dialog.
                    var windowSibling = Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).transform.GetSiblingIndex();
                    _upgradeWeaponUI.transform.SetSiblingIndex(windowSibling); // 再顯示道具前面
                    _upgradeWeaponUI.Mask.transform.SetSiblingIndex(windowSibling); // 再顯示道具前面
                }
                // Refreshes the stats on every pickup, even when the window was already open.
                _upgradeWeaponUI.ShowInfo(weapon);
            }
            else
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(LocalizationManager.Translate("reach_max_weapon_level") + "!", transform.position + new Vector3(0, 1f, 0), 0.5f);
            }
        }

        private void OnUpgrade()
        {
            _upgraded = true;
        }
    }
}
