/*
 * Runs a merge station. When enabled, it rolls a combo weapon and shows that weapon's texture on a
 * Spine skeleton. On pickup it checks the backpack and gold, then asks for confirmation with time
 * paused. Confirming spends the gold, removes backpack slot 0 and either backpack slot 1 or the
 * equipped weapon, and chains two animations; a Spine event in the second drops the rolled weapon
 * at point. hasTaken makes the merge single-use, and needGold carries the price from SlotCheck to
 * the popup and to the gold spend.
 */
using UnityEngine;
using Rebellion.Item;
using Spine;
using System.Collections;
using System.Collections.Generic;

namespace Rebellion
{
    public class GunCombineController : MonoBehaviour
    {
        static string[] messages = new string[] { "..." };

        [SerializeField] Transform point;
        Pickable item;
        bool hasTaken;
        int secondCount = 0;
        int needGold;
        WeaponItem comItem;
        bool isCombining;
        Spine.Unity.SkeletonAnimation spine;
        SpineAttacher spineAttacher;

        // Use this for initialization
        void Awake()
        {
            item = GetComponentInChildren<Pickable>();
            item.PickedUpEvent += OnPickUp;
            item.OutlineEvent += EnableOutLine;
            spine = GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
            spineAttacher = GetComponentInChildren<SpineAttacher>();
        }
        private IEnumerator Timer(float seconds, System.Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
        private void OnEnable()
        {
            // The combo weapon is rolled only once, so re-enabling the object keeps the same
            // weapon. The current hero's weapons decide which ids are excluded.
            if (!hasTaken && comItem == null)
            {
                comItem = GetComboWeapon(GameController.Instance.HeroEntity.GetController());
            }
            StartCoroutine(global::Utils.CoroutineHelper.WaitSecondsThen(0.0f, InitSkin));
        }

        private void InitSkin()
        {
            Debug.LogError("InitSkin");
            // The sprite covers the whole loaded texture with a centred pivot and takes the
            // texture's name before it is attached to the skeleton.
            Texture2D texture = AssetBundles.AssetBundleManager.LoadAsset<Texture2D>(comItem.ItemDataBase.Texture);
            Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = texture.name;
            spineAttacher.Attach(sprite);
        }

        void NoticeInfo(string text, Vector2 pos)
        {
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(text, pos, 0.5f);
        }

        WeaponItem GetComboWeapon(UnitController unit)
        {
            int[] weaponids = { 10117, 10079, 10140, 10118, 10110 };
            float[] probabilities = { 0.2f, 0.2f, 0.2f, 0.2f, 0.2f };

            // Ids the hero holds in slot 0 or backpack slot 0 are left out of the draw, and
            // viIndexes maps each filtered position back to weaponids. Example: holding 10079, the
            // weights become four 0.2 values with viIndexes {0, 2, 3, 4}, so a drawn index 1 gives
            // vi 2 and id 10140. At most two ids are excluded, so at least three remain.
            List<float> viWeights = new List<float>();
            List<int> viIndexes = new List<int>();
            HeroWeaponCmp unitWeapon = unit.GetComponent<HeroWeaponCmp>();
            // 排除英雄武器
            WeaponItem heroWeapon = unitWeapon.GetWeapon(0);
            WeaponItem backupWeapon = unitWeapon.GetBackpackWeapon(0);

            Dictionary<int, bool> ignoreId = new Dictionary<int, bool>();
            if (heroWeapon != null)
            {
                ignoreId[heroWeapon.Id] = true;
            }
            if (backupWeapon != null)
            {
                ignoreId[backupWeapon.Id] = true;
            }
            for (int i = 0, count = weaponids.Length; i < count; i++)
            {
                var weaponid = weaponids[i];
                if (ignoreId.ContainsKey(weaponid))
                {
                    continue;
                }
                viWeights.Add(probabilities[i]);
                viIndexes.Add(i);
            }
            int index = global::Utils.RandomHelper.WeightedIndex(viWeights.ToArray());
            int vi = viIndexes[index];
            int weaponId = weaponids[vi];
            WeaponData weaponData = ConfigManager.Instance.GetWeaponData(weaponId);

            int level = 1;
            ItemQuality quality = (ItemQuality)weaponData.Quality;
            // The weapon starts at level 1, with the quality from its data and a slot count of 3.
            return unitWeapon.CreateWeapon(weaponData, level, quality, 3);
        }

        public void Disappear()
        {
            NoticeInfo("再见", (Vector2)transform.position + Vector2.up * 2f);
            gameObject.SetActive(false);
        }
        public void OnPickUp(UnitController unit)
        {
            if (hasTaken)
            {
                NoticeInfo(LocalizationManager.Translate("change_gun_combine_tip2"), (Vector2)transform.position + Vector2.up * 2f);
                return;
            }
            if (!SlotCheck(unit))
            {
                return;
            }
            PlayerChoose(unit);
        }
        public void PlayerChoose(UnitController owner)
        {
            Time.timeScale = 0;
            Popup popup = Popup.Create(string.Format(LocalizationManager.Translate("change_gun_combine_tip1"), needGold), null, Popup.PopupType.Bomb);
            popup.AddAction(LocalizationManager.Translate("button_ok"), () =>
            {
                Singleton<SoundManager>.Instance.PlaySound(9008, false);
                Time.timeScale = 1;

                // hasTaken is set before gold is spent and the merge runs, so later pickups only
                // show the tip. Cancel leaves it false, so the station can be tried again.
                hasTaken = true;
                owner.GetComponent<GoldCmp>().ConsumeGold(needGold);
                Combine(owner);
            });
            popup.AddAction(LocalizationManager.Translate("button_cancel"), () =>
            {
                Time.timeScale = 1;
            });
        }
        void Combine(UnitController unit)
        {
            HeroWeaponCmp unitWeapon = unit.GetComponent<HeroWeaponCmp>();


            WeaponItem colour = unitWeapon.GetBackpackWeapon(0);
            unitWeapon.DropWeaponAbilities(colour);

            unitWeapon.RemoveBackpackWeapon(0);

            // When IsTemporaryWeapon is set, backpack slot 1 is consumed instead of the equipped
            // weapon. Each consumed weapon goes through DropWeaponAbilities before it is removed.
            if (unitWeapon.IsTemporaryWeapon)
            {
                WeaponItem comboWeapon = unitWeapon.GetBackpackWeapon(1);
                unitWeapon.DropWeaponAbilities(comboWeapon);
                unitWeapon.RemoveBackpackWeapon(1);
            }
            else
            {
                WeaponItem heroWeapon = unitWeapon.GetWeapon(0);
                unitWeapon.DropWeaponAbilities(heroWeapon);
                unitWeapon.RemoveWeapon(0);
            }

            // Animation "4" on track 1 chains to CombineStart when it completes, and CombineStart
            // plays "5" on track 0. Any Spine event of "5" calls CombineEnd, which drops comItem.
            spine.state.SetAnimation(1, "4", false).Complete += CombineStart;
        }

        void CombineStart(TrackEntry trackEntry)
        {
            spine.state.SetAnimation(0, "5", false).Event += CombineEnd;
        }

        void CombineEnd(TrackEntry trackEntry, SpineEventArgs e)
        {
            Debug.LogError("合成完毕");
            var position = new Vector3(0, -5, -10);
            // comItem is dropped at the point transform's position, with the fixed vector above
            // passed as the second argument.
            MapSystem.Instance2.DropItemManager.DropManualItem(point.position, position, comItem);
        }


        /// <summary>
        /// Merging needs a weapon in backpack slot 0 and the chapter's base price in gold. This
        /// also stores the price that the popup shows and OK takes.
        /// </summary>
        bool SlotCheck(UnitController unit)
        {
            HeroWeaponCmp unitWeapon = unit.GetComponent<HeroWeaponCmp>();
            unitWeapon.GetWeapon(0);
            if (unitWeapon.GetBackpackWeapon(0) == null)
            {
                NoticeInfo(LocalizationManager.Translate("change_gun_combine_tip3"), (Vector2)transform.position + Vector2.up * 2f);
                return false;
            }

            unit.GetComponent<HeroWeaponCmp>();
            Chapter curChapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
            needGold = ConfigManager.Instance.ItemPrices.GetBasePrice(curChapter);
            if (!unit.GetComponent<GoldCmp>().HasEnoughGold(needGold))
            {
                NoticeInfo(string.Format(LocalizationManager.Translate("change_gun_money_tip"), needGold), (Vector2)transform.position + Vector2.up * 2f);
                return false;
            }
            return true;
        }

        public void EnableOutLine(bool hightLight)
        {
            // Highlighting is ignored once merged or before a combo weapon exists. Losing focus
            // plays "4" on track 1 and loops "1" on track 0.
            if (hasTaken || comItem == null)
            {
                return;
            }

            if (hightLight)
            {
                spine.state.SetAnimation(1, "3", false);
            }
            else
            {
                spine.state.SetAnimation(1, "4", false);
                spine.state.SetAnimation(0, "1", true);
            }
        }
    }
}
