/*
 * Lets the hero pay a flat gold price at an NPC to draw a random weapon ability, which a vending
 * machine then drops in the room. On pick-up, ExtraRequest first validates the hero's weapons and
 * gold. If a draw already happened, the NPC repeats a canned line; otherwise the game pauses
 * behind an OK/Cancel popup. Confirming picks an ability key absent from both weapons, opens the
 * machine and charges the price, and the drop itself happens when the machine raises Cast. A
 * replacement-window path also marks the NPC used and charges on success, while _hero, _price,
 * _dropedKey and _executed carry state between these steps.
 */
using Rebellion.Item;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 更换生成枪械的NPC
    /// </summary>
    public class GunChangeNPCController : MonoBehaviour
    {
        /// <summary>
        /// Lines shown after a draw has happened; OnPickUp cycles through them in order.
        /// </summary>
        private static string[] _dialogs = new string[]
        {
            "..."
        };

        private Pickable _pick;
        /// <summary>
        /// Set on pick-up and cleared on rejection, on cancel or after a draw; DrawAbility and
        /// ConsumePrice dereference it, so they must run while it is set.
        /// </summary>
        private UnitController _hero;
        /// <summary>
        /// Once true, further pick-ups only show dialog; nothing in this class sets it back to
        /// false.
        /// </summary>
        private bool _executed = false;
        private int _dialogIndex = 0;
        /// <summary>
        /// Filled by ExtraRequest from the flat price table, then shown in the popup and charged by
        /// ConsumePrice.
        /// </summary>
        private int _price;
        private RepleceAbilityUI _repleceUI;
        private VendingMachineCtrl _vendingMac;
        /// <summary>
        /// Ability key from the last draw, read by NoticeMacSpawnItem when the machine fires Cast.
        /// </summary>
        private string _dropedKey;

        public event Action Confirmed;

        #region 注册

        private void Awake()
        {
            // Components are resolved here because OnEnable, which Unity runs after Awake,
            // subscribes to them.
            this._vendingMac = GetComponent<VendingMachineCtrl>();

            this._pick = GetComponent<Pickable>();
            this._executed = false;
            this._dialogIndex = 0;
        }

        private void OnEnable()
        {
            this._vendingMac.Cast += this.NoticeMacSpawnItem;
            
            this._pick.OutlineEvent += EnableOutLine;
            this._pick.PickedUpEvent += OnPickUp;
            this._pick.ExitRangeEvent += OnHeroExit;
        }



        private void OnDisable()
        {
            // Mirrors OnEnable so that deactivation, e.g. through Disappear, leaves no handlers
            // attached.
            this._vendingMac.Cast -= this.NoticeMacSpawnItem;

            this._pick.OutlineEvent -= EnableOutLine;
            this._pick.PickedUpEvent -= OnPickUp;
            this._pick.ExitRangeEvent -= OnHeroExit;
        }

        #endregion

        /// <summary>
        /// 通知自动售货机生成物品
        /// </summary>
        private void NoticeMacSpawnItem()
        {
            // The drop lands at the center of the current room's bounds, not at the NPC.
            var spawnPos = MapSystem.Instance2.Maps.CurrentRoom.WorldBounds.center;
            spawnPos.y += 0f;
            spawnPos.x += 0f;
            var dir = new Vector3(7, 0, -10f);
            // Turns the drawn key into an ability id, so DrawAbility must have set _dropedKey
            // before the machine raises Cast.
            var abilityId = ConfigManager.Instance.GetRandomItemAbilityId(this._dropedKey);

            MapSystem.Instance2.DropItemManager.DropAbility(spawnPos, abilityId, dir, false);
        }

        public void PopDialog(string message, Vector2 pos)
        {
            Singleton<DialogManager>.Instance
                .Find<GameDialogBoxUI>(null).PopDialogAutoHide(message, pos, 0.5f);
        }

        /// <summary>
        /// 更换武器
        /// </summary>
        private void ExecuteChange()
        {
            // Listeners are notified before the draw, so they fire even when the draw stops for
            // lack of gold.
            Confirmed?.Invoke();
            DropItem();
            // The hero reference is dropped after the draw whatever its result, so the next
            // pick-up must supply it again.
            if(this._hero != null)
            {
                this._hero = null;
            }
        }

        private void DropItem()
        {
            // Cleared first so a draw that returns early leaves it null, and the NPC then stays
            // unused and unpaid.
            _dropedKey = null;
            DrawAbility();
            if (_dropedKey == null)
            {
                return;
            }
            // Marking the NPC used and charging happen only after a key was chosen.
            _executed = true;

            ConsumePrice();
        }

        private void DrawAbility()   //抽取能力
        {
            var hero = _hero;
            var heroWeapon = hero.GetComponent<HeroWeaponCmp>();
            var gold = heroWeapon.GetComponent<GoldCmp>();
            //消耗金币
            var level = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
            // This gate uses the chapter's white-quality price, which is separate from the _price
            // charged later.
            var basePrice = ConfigManager.Instance.ItemPrices.GetPriceByQuality(level, ItemQuality.white, MapSystem.Instance2.ChapterIndex);
            if(gold.CurrentGold() < basePrice)
            {
                //不够钱不让捡
                PopDialog("钱不足",
                    transform.position + Vector3.up * 2f);
                return;
            }
            #region 选择遗物
            // Candidate keys are paired by index with the weights below, which sum to 1.0.
            var rdNames = new string[] { "damage_increase", "damage_increase_2", "damage_increase_3",
                "bonus_damage_enter_chapter",
                "increase_ammo" ,
                "extra_shot" ,"extra_liudan"
            };
            var rdPropability = new float[] { 0.20f, 0.10f, 0.10f, 0.10f, 0.25f, 0.1f, 0.15f };
            var datas = new List<float>();
            var idDatas = new List<int>();

            var gun1 = heroWeapon.GetWeapon(0);
            var gun2 = heroWeapon.GetBackpackWeapon(0);
            var kvs1 = gun1.RandomAbilityDatas;
            // With no backpack weapon, gun2 is null and this stays null, so only the main weapon's
            // keys are collected.
            var kvs2 = gun2?.RandomAbilityDatas;
            // Acts as a set of keys already on the main or first backpack weapon; those keys are
            // left out of the draw.
            var anKVdic = new Dictionary<string, bool>();
            if (kvs1 != null)
            {
                foreach (var kv in kvs1)
                {
                    if (kv != null)
                    {
                        anKVdic[kv.Key] = true;
                    }
                }
            }
            if (kvs2 != null)
            {
                foreach (var kv in kvs2)
                {
                    if (kv != null)
                    {
                        anKVdic[kv.Key] = true;
                    }
                }
            }
            // Builds the filtered weights plus idDatas, which maps each filtered position back to
            // rdNames; e.g. if damage_increase is owned, filtered position 0 holds 0.10 and maps
            // to index 1, damage_increase_2.
            for (int i = 0; i < rdNames.Length; i++)
            {
                var rdName = rdNames[i];
                if (!anKVdic.ContainsKey(rdName))
                {
                    datas.Add(rdPropability[i]);
                    idDatas.Add(i);
                }
            }
            var idx = global::Utils.RandomHelper.WeightedIndex(datas.ToArray());
            var aIdx = idDatas[idx];
            _dropedKey = rdNames[aIdx];
            #endregion
            // Opening the machine is the last step; NoticeMacSpawnItem performs the actual drop.
            _vendingMac.PlayOpen();
        }

        private void ShowReplaceAbility(string key)
        {
            // curIdx receives the number of eligible weapons and anothorIdx the first eligible
            // index.
            CountReplaceableWeapons(out var curIdx, out var anothorIdx);
            if (curIdx > 0)
            {
                // The window is created and wired once, then reused until OnAbilityReplaced or
                // OnHeroExit clears the reference.
                if (_repleceUI == null)
                {
                    var windowObj = Singleton<WindowManager>.Instance.OpenWindow(WindowId.RepleceWeaponAbility, GameUI.Instance.transform, 0.8f);
                    _repleceUI = windowObj.GetComponent<RepleceAbilityUI>();
                    _repleceUI.AbilityReplaced += OnAbilityReplaced;
                    _repleceUI.WindowClosedEvent += OnReplaceWindowClosed;
                    // Both the window and its mask go to ItemMessageUI2's sibling index, with the
                    // mask set last.
                    var idx = Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).transform.GetSiblingIndex();
                    _repleceUI.transform.SetSiblingIndex(idx);
                    _repleceUI.Mask.transform.SetSiblingIndex(idx);
                }
                _repleceUI.dropOldAbility = false;
                _repleceUI.PlaceAbility(key);
                _repleceUI.SettingUIByWeaponAbility(curIdx, anothorIdx);
                _repleceUI.Show(true);
                _repleceUI.UpdatePrice(_price);
            }
            else
            {
                PopDialog(LocalizationManager.Translate("cant_replece_ability_dialog"),
                            transform.position + Vector3.up * 2f);
            }
        }

        /// <summary>
        /// The main weapon counts whenever present; the backpack weapon counts only when present
        /// and not white. Example: main present with a white backpack gives 1 and 0; no main with a
        /// non-white backpack gives 1 and 1; neither gives 0 and -1.
        /// </summary>
        private void CountReplaceableWeapons(out int wepsCount, out int weponIdx)
        {
            wepsCount = 0;
            weponIdx = -1;
            var weapon = GameController.Instance.HeroEntity.GetSceneComponent<HeroWeaponCmp>();
            var mainGunAbility = weapon.GetWeapon(0);
            if (mainGunAbility != null)
            {
                wepsCount++;
                weponIdx = 0;
            }
            mainGunAbility = weapon.GetBackpackWeapon(0);
            if (mainGunAbility != null && mainGunAbility.Quality != ItemQuality.white)
            {
                wepsCount++;
                if (weponIdx == -1) weponIdx = 1;
            }
        }

        private void ConsumePrice()
        {
            // Charges whatever ExtraRequest last stored in _price.
            _hero.GetComponent<GoldCmp>().ConsumeGold(_price);
        }

        /// <summary>
        /// Success in the replacement window counts as the NPC's one use: mark it used, charge,
        /// then close and forget the window.
        /// </summary>
        private void OnAbilityReplaced(UnitController controller)
        {
            _executed = true;
            ConsumePrice();
            if (_repleceUI)
            {
                _repleceUI.CloseWindow();
                _repleceUI = null;
            }
        }

        private void OnReplaceWindowClosed(WindowId id)
        {
            // Closing the window without a replacement shows no line.
            if (_executed)
            {
                PopDialog(LocalizationManager.Translate("repleced_ability_dialog"),
                            transform.position + Vector3.up * 2f);
            }
        }

        /// <summary>
        /// 关闭开启镜头和功能
        /// </summary>
        public void Disappear()
        {
            // Deactivating the object triggers OnDisable, which detaches every handler.
            PopDialog("再见",
                transform.position + Vector3.up * 2f);
            gameObject.SetActive(false);
        }

        public void OnPickUp(UnitController controller)
        {
            _hero = controller;
            // ExtraRequest also fills _price, which the popup text and the charge both use.
            if (!ExtraRequest())
            {
                return;
            }
            if (_executed)    //交换过
            {
                // Post-increment followed by modulo keeps the index inside the array; with a
                // single line it stays 0.
                PopDialog(_dialogs[_dialogIndex++],
                           transform.position + Vector3.up * 2f);
                _dialogIndex %= _dialogs.Length;
                return;
            }
            else  //选择是否交换武器
            {
                PlayerChoose();
            }
        }

        public void PlayerChoose()  //暂停游戏
        {
            // Scaled time stays frozen until OnConfirm or OnCancel sets timeScale back to 1.
            Time.timeScale = 0f;
            var msg = string.Format(LocalizationManager.Translate("change_gun_npc_tip1"), _price);
            var popup = Popup.Create(msg, null, 0);
            popup.AddAction(LocalizationManager.Translate("button_ok"), OnConfirm);
            popup.AddAction(LocalizationManager.Translate("button_cancel"), OnCancel);
        }

        private bool ExtraRequest() //不能交换技能，上古武器不能更换
        {
            var heroWeapon = _hero.GetComponent<HeroWeaponCmp>();
            var weapon1 = heroWeapon.GetWeapon(0);
            var weapon2 = heroWeapon.GetBackpackWeapon(0);
            // Rejects only when the main weapon and the backpack weapon, if any, both have zero
            // slots; one weapon with slots is enough.
            if (weapon1.SlotCount == 0)
            {
                if (weapon2 == null || (weapon2 != null && weapon2.SlotCount == 0))
                {
                    PopDialog(LocalizationManager.Translate("change_gun_repleace_ability_no_ability"),
                             transform.position + Vector3.up * 2f);
                    _hero = null;
                    return false;
                }
            }
            var gold = _hero.GetComponent<HeroWeaponCmp>().GetComponent<GoldCmp>();
            // The price is entry 1 of the flat price table; when current gold is below it, the
            // hero is rejected and _hero is cleared.
            _price = ConfigManager.Instance.ItemPrices.GetFlatPrice(1);
            if (gold.CurrentGold() < _price)
            {
                var msg = string.Format(LocalizationManager.Translate("change_gun_npc_slot_tip2"), _price);
                PopDialog(msg,
                    transform.position + Vector3.up * 2f);
                _hero = null;
                return false;
            }
            return true;
        }


        private void OnConfirm()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            // Normal time is restored before the draw runs.
            UnityEngine.Time.timeScale = 1f;
            ExecuteChange();
        }

        private void OnCancel()
        {
            UnityEngine.Time.timeScale = 1f;
            // Cancelling leaves _executed false, so the hero can pick up again and retry.
            _hero = null;
        }

        private void OnHeroExit(UnitController controller)
        {
            // Leaving range closes any open replacement window without charging.
            if (_repleceUI)
            {
                _repleceUI.CloseWindow();
                _repleceUI = null;
            }
        }

        public void EnableOutLine(bool enable)
        {
        }
    }
}
