/*
 * Lets the hero trade a backpack weapon or an equipped ornament for a max-health pickup, once.
 * Coming into range plays an animation and a greeting. Interacting opens a check box with two
 * entries, each enabled only when the hero has that kind of item. Choosing an entry opens a
 * removal window, and its RemoveCompleted event hands over the pickup and marks the NPC used.
 */
using System;
using Spine.Unity;
using UnityEngine;
using Rebellion.Item;
using Random = UnityEngine.Random;

namespace Rebellion
{
    public class RecycleManNPC : MonoBehaviour
    {
        /// <summary>
        /// Only shown in the entry texts as the health gained.
        /// </summary>
        [SerializeField] private int _maxHealth = 1;
        Pickable _pickable;
        bool _isUsed;
        SkeletonAnimation _skeletonAnimation;

        private void Awake()
        {
            _pickable = GetComponentInChildren<Pickable>();
            _pickable.PickedUpEvent += AfterPickupHandler;
            _pickable.EnterRangeEvent += AfterGetNearHandler;
            _skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        }

        private void AfterGetNearHandler(UnitController unitCtrl)
        {
            // Plays "animation2" once on track 0, then queues the looping "animation" with no
            // delay, so the NPC falls back to that loop.
            _skeletonAnimation.state.SetAnimation(0, "animation2", false);
            _skeletonAnimation.state.AddAnimation(0, "animation", true, 0);
            GameDialogBoxUI dialogBox = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
            dialogBox.PopDialogAutoHide("把您手上的破铜烂铁换成生命吧，朋友。",
                this.transform.position + new Vector3(0, 1.36f), 0.85f);
        }

        private void AfterPickupHandler(UnitController unitCtrl)
        {
            if (_isUsed)
            {
                GameDialogBoxUI dialogBox = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
                dialogBox.PopDialogAutoHide("去接受新的挑战吧,再来光顾我的生意啊", this.transform.position + new Vector3(0, 1.36f),
                    0.85f);
                return;
            }

            HeroCmp heroCmp = unitCtrl.GetComponent<HeroCmp>();
            HeroWeaponCmp weaponCmp = unitCtrl.GetComponent<HeroWeaponCmp>();

            bool hasWeapon = weaponCmp.BackpackWeapons.Count > 0;
            bool hasOrnament = weaponCmp.HasEquipOrnament();
            // With neither item kind, only a dialog appears and _isUsed is unchanged, so a later
            // visit can still trade.
            if (!hasWeapon && !hasOrnament)
            {
                GameDialogBoxUI dialogBox = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
                dialogBox.PopDialogAutoHide("去接受新的挑战吧,再来光顾我的生意啊", this.transform.position + new Vector3(0, 1.36f),
                    0.85f);
                return;
            }

            // Created empty first because the entry callbacks use checkBox.transform as the parent
            // of the removal window; entries are added at the end.
            var checkBox = CheckBox.Create(Array.Empty<CheckBox.CheckBoxEntry>());
            var checkItem1 = new CheckBox.CheckBoxEntry()
            {
                Text = $"1.移除1把武器获得{_maxHealth}点生命上限。",
                Enabled = hasWeapon,
                Callback = _ =>
                {
                    var ui = Singleton<WindowManager>.Instance.OpenWindow(WindowId.RemoveWeaponUI,
                        checkBox.transform, 0.8f).GetComponent<RemoveWeaponUI>();
                    ui.Init();
                    // The reward and _isUsed happen only in this handler, so opening the window by
                    // itself does not use up the NPC.
                    ui.RemoveCompleted += () =>
                    {
                        GameDialogBoxUI dialogBox = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
                        dialogBox.PopDialogAutoHide("有生命才有安全感嘛，哈哈哈。", this.transform.position + new Vector3(0, 1.36f),
                            0.85f);
                        // Pickup built inline with Id 0, Type 11, Name Life and white quality,
                        // then given to the hero at the hero's position.
                        var maxHealth = new ItemBase(new ItemData()
                        {
                            Id = 0,
                            Name = "Life",
                            Type = 11,
                            Texture = "item/血量上限"
                        }, 1, ItemQuality.white);
                        heroCmp.PickUpItem(maxHealth, unitCtrl.transform.position);
                        _isUsed = true;
                    };
                }
            };
            var checkItem2 = new CheckBox.CheckBoxEntry()
            {
                Text = $"2.移除1个装饰品获得{_maxHealth}点生命上限",
                Enabled = hasOrnament,
                Callback = _ =>
                {
                    // Same flow as the weapon entry, using the ornament removal window.
                    var ui = Singleton<WindowManager>.Instance.OpenWindow(WindowId.RemoveOrnamentUI,
                        checkBox.transform, 0.8f).GetComponent<RemoveOrnamentUI>();
                    ui.Init();
                    ui.RemoveCompleted += () =>
                    {
                        GameDialogBoxUI dialogBox = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
                        dialogBox.PopDialogAutoHide("有生命才有安全感嘛，哈哈哈。", this.transform.position + new Vector3(0, 1.36f),
                            0.85f);
                        var maxHealth = new ItemBase(new ItemData()
                        {
                            Id = 0,
                            Name = "Life",
                            Type = 11,
                            Texture = "item/血量上限"
                        }, 1, ItemQuality.white);
                        heroCmp.PickUpItem(maxHealth, unitCtrl.transform.position);
                        _isUsed = true;
                    };
                }
            };

            // Both entries are always added; their Enabled flags were set from hasWeapon and
            // hasOrnament.
            checkBox.AddItem(new[] { checkItem1, checkItem2 });
        }
        
        



    }
}
