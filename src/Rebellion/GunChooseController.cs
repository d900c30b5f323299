/*
 * Runs a station that either replaces the hero's equipped weapon (type 0) or rerolls that weapon's
 * random abilities. With showInfo set, a pickup checks gold and opens a replace window, and that
 * window's event calls TakeItem. Otherwise a paused confirm popup calls TakeItem. TakeItem marks
 * the station used and raises ChoiceMade with the type, which GunChooseManager uses to hide the
 * other station. The two reroll methods draw new weapon ids or new abilities at random and reject
 * any candidate whose ExcludeWeapons list names the weapon's category.
 */
using UnityEngine;
using Rebellion.Item;
using System.Collections.Generic;
using KVLib;

namespace Rebellion {
public class GunChooseController : MonoBehaviour {

    static string[] seconds = new string[] { "..." };
    static string[] messages = new string[] { "换枪？", "换技能？" };
    /// <summary>
    /// Selects the mode: 0 is a weapon swap, and any other value takes the ability path in
    /// PlayerChoose. DropItem acts only on 0 or 1, and the popup text indexes messages, which has
    /// two entries.
    /// </summary>
    public int type;
    Pickable item;
    UnitController fromUnit;
    public event System.Action<int> ChoiceMade;
    bool hasTaken;
    int secondCount = 0;
    /// <summary>
    /// Set at declaration and not changed in this class. While it is true, pickups go to the
    /// replace windows and DropItem returns at once.
    /// </summary>
    bool showInfo = true;
    RepleceWeapon2UI repleceUI;
    RepleceWeapon2AbilityUI repleceAbilityUI;

    // Use this for initialization
    void Awake()
    {
        item = GetComponent<Pickable>();
        item.OutlineEvent += EnableOutLine;
        item.PickedUpEvent += OnPickUp;
        item.ExitRangeEvent += _OnPutDown;
        hasTaken = false;
        secondCount = 0;
    }
    private void OnEnable()
    {
    }
    public void PopDialog(string text, Vector2 pos)
    {
        Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(text, pos, 0.5f);
    }

    void TakeItem()
    {
        hasTaken = true;
        // ChoiceMade fires before DropItem, and fromUnit is cleared only afterwards, because both
        // reroll methods read fromUnit.
        ChoiceMade?.Invoke(type);
        DropItem();

        if (fromUnit != null)
        {
            fromUnit = null;
        }
    }
    void DropItem()
    {
        // With showInfo set, TakeItem only marks the station used and raises ChoiceMade, and no
        // weapon or ability changes here.
        if (showInfo)
        {
            return;
        }
        if (type == 0)
        {
            DropRandomWeapon();
        }
        else if (type == 1)
        {
            AddCurWeaponRandomAbility();
        }
    }
    void DropRandomWeapon()
    {
        HeroWeaponCmp cmp = fromUnit.GetComponent<HeroWeaponCmp>();
        WeaponItem oldWeapon = cmp.GetWeapon(0);
        KeyValue[] ablityDatas = oldWeapon.RandomAbilityDatas;
        bool isFind = false;
        int count = 0;
        int itemId = 0;
        WeaponData weaponData = null;
        // Draws random weapon ids until one differs from the current weapon and is not excluded by
        // any of its random abilities. Each draw is counted, and after a rejected candidate the
        // loop gives up once the count reaches 99.
        while (!isFind)
        {
            count += 1;
            itemId = Singleton<NpcChoicePool>.Instance.GetRandomWeaponId();
            if (itemId == oldWeapon.WeaponData.Id)
            {
                continue;
            }
            weaponData = ConfigManager.Instance.GetWeaponData(itemId);
            bool isViableWeapon = true;
            if (ablityDatas != null)
            {
                foreach (KeyValue item in ablityDatas)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    KeyValue excludeWeapons = item["ExcludeWeapons"];
                    if (excludeWeapons == null)
                    {
                        continue;
                    }
                    // ExcludeWeapons holds space-separated category numbers, and tokens that are
                    // not integers are skipped. Example: "3 7" with a candidate of category 7
                    // marks it unviable. The break leaves only this token loop, and the flag stays
                    // false.
                    foreach (string s in excludeWeapons.Value.Split(' '))
                    {
                        if (int.TryParse(s, System.Globalization.NumberStyles.Number, null, out int value))
                        {
                            if (value == weaponData.Category)
                            {
                                isViableWeapon = false;
                                break;
                            }
                        }
                    }
                }
            }
            if (isViableWeapon)
            {
                isFind = true;
                break;
            }
            if (count >= 99)
            {
                Debug.LogError("too many try");
                break;
            }
        }
        if (!isFind)
        {
            Debug.LogError("找不到合适武器");
            return;
        }
        // The new weapon keeps the old quality and level. Its slot count comes from the chapter
        // and the current unit's wave level.
        var quality = oldWeapon.Quality;
        var level = oldWeapon.Level;
        int chapterSlotWeaponCount = ConfigManager.Instance.CalcWeaponSlotCount(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.CurrentUnit.WaveLevel);
        var weapon = cmp.CreateWeapon(weaponData, level, quality, chapterSlotWeaponCount);
        cmp.ExchangeCurrentWeapon(weapon);
    }
    /// <summary>
    /// Removes every non-null random ability from the equipped weapon and remembers their keys,
    /// then draws replacements until SlotCount abilities are added. Example: with SlotCount 3, a
    /// draw of three in which one key was on the old weapon adds two and leaves replaceCount at 1,
    /// so the next draw asks for one. After 99 draws it logs and returns, even if slots remain.
    /// </summary>
    void AddCurWeaponRandomAbility()
    {
        HeroWeaponCmp cmp = fromUnit.GetComponent<HeroWeaponCmp>();
        WeaponItem oldWeapon = cmp.GetWeapon(0);
        KeyValue[] ablityDatas = oldWeapon.RandomAbilityDatas;
        WeaponData weaponData = ConfigManager.Instance.GetWeaponData(oldWeapon.Id);
        int replaceCount = oldWeapon.SlotCount;
        List<string> abilityNames = new List<string>();
        if (ablityDatas != null)
        {
            foreach (KeyValue item in ablityDatas)
            {
                if (item == null)
                {
                    continue;
                }
                oldWeapon.RemoveRandomAbilityByKey(item.Key);
                abilityNames.Add(item.Key);
            }
        }
        int count = 0;
        int index = 0;
        while (replaceCount > 0)
        {
            count += 1;

            List<KeyValue> newabilityDatas = Singleton<RandomItemAbilityPool>.Instance.DrawAbilities(replaceCount, oldWeapon.WeaponData.Category);
            if (newabilityDatas != null)
            {
                // An ability is accepted when it is non-null, its key was not among the removed
                // ones, and its ExcludeWeapons list, if present, lacks the weapon's category. Each
                // accepted ability goes to the next index.
                foreach (KeyValue newAbilityData in newabilityDatas) // 多个技能
                {
                    // 检查技能能否添加
                    if (newAbilityData != null && !abilityNames.Contains(newAbilityData.Key))
                    {
                        KeyValue excludeWeapons = newAbilityData["ExcludeWeapons"];
                        if (excludeWeapons != null)
                        {
                            bool isViableWeapon = true;
                            foreach (string s in excludeWeapons.Value.Split(' '))
                            {
                                if (int.TryParse(s, System.Globalization.NumberStyles.Number, null, out int value))
                                {
                                    if (value == weaponData.Category)
                                    {
                                        isViableWeapon = false;
                                        break;
                                    }
                                }
                            }
                            if (isViableWeapon)
                            {
                                cmp.AddWeaponAbility(newAbilityData.Key, 0, index++);
                                // 扣除替换分数
                                replaceCount -= 1;
                            }
                        }
                        else
                        {
                            cmp.AddWeaponAbility(newAbilityData.Key, 0, index++);
                            // 扣除替换分数
                            replaceCount -= 1;
                        }
                    }
                }
            }
            if (count >= 99)
            {
                Debug.LogError("too many try");
                return;
            }
        }
    }
    public void Disappear()
    {
        PopDialog("再见", (Vector2)transform.position + Vector2.up * 2f);
        gameObject.SetActive(false);
    }
    public void OnPickUp(UnitController unit)
    {
        if (hasTaken)
        {
            // After use, each pickup shows the next entry of seconds and wraps with the modulo.
            // With one entry it always shows index 0.
            PopDialog(seconds[secondCount++], (Vector2)transform.position + Vector2.up * 2f);
            secondCount %= seconds.Length;
            return;
        }
        fromUnit = unit;
        PlayerChoose();
    }
    /// <summary>
    /// Returns true, after showing the price tip, when the unit's gold is below the white-quality
    /// price for the current chapter and region. It only checks and spends nothing.
    /// </summary>
    bool TipIfMoneyEnough()
    {
        GoldCmp goldCmp = fromUnit.GetComponent<HeroWeaponCmp>().GetComponent<GoldCmp>();
        Chapter curChapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
        int needGold = ConfigManager.Instance.ItemPrices.GetPriceByQuality(curChapter, ItemQuality.white, 2);
        if (goldCmp.CurrentGold() < needGold)
        {
            string log = LocalizationManager.Translate("change_gun_money_tip");
            log = string.Format(log, needGold);
            PopDialog(log, (Vector2)transform.position + Vector2.up * 2f);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Returns true only when slot 0 holds a weapon with at least one non-null random ability
    /// entry. A null array, an empty array or all-null entries give false.
    /// </summary>
    bool CheckWeaponHasAbility()
    {
        WeaponItem weaponOri = fromUnit.GetComponent<HeroWeaponCmp>().GetWeapon(0);
        if (weaponOri == null)
        {
            return false;
        }
        if (weaponOri.RandomAbilityDatas == null || weaponOri.RandomAbilityDatas.Length == 0)
        {
            return false;
        }
        for (int i = 0; i < weaponOri.RandomAbilityDatas.Length; i++)
        {
            if (weaponOri.RandomAbilityDatas[i] != null)
            {
                return true;
            }
        }
        return false;
    }
    public void PlayerChoose()
    {
        if (showInfo)
        {
            if (TipIfMoneyEnough())
            {
                return;
            }
            if (type == 0)
            {
                // The window is opened once and cached. TakeItem is subscribed only when the
                // window is created, so a second pickup adds no second handler. Each pickup
                // refreshes the window with the unit's current slot-0 weapon.
                if (!repleceUI)
                {
                    GameObject go = Singleton<WindowManager>.Instance.OpenWindow(WindowId.RepleceWeapon2, GameUI.Instance.transform, 0.8f);
                    repleceUI = go.GetComponent<RepleceWeapon2UI>();
                    repleceUI.UpgradeFinished += TakeItem;
                }
                WeaponItem newWeapon = fromUnit.GetComponent<HeroWeaponCmp>().GetWeapon(0);
                repleceUI.ShowInfo(newWeapon);
                repleceUI.SetUint(fromUnit);
            }
            else
            {
                bool isSuccess = CheckWeaponHasAbility();
                if (!isSuccess)
                {
                    PopDialog(LocalizationManager.Translate("change_gun_repleace_ability_no_ability"), (Vector2)transform.position + Vector2.up * 2f);
                    return;
                }
                if (!repleceAbilityUI)
                {
                    GameObject go = Singleton<WindowManager>.Instance.OpenWindow(WindowId.RepleceWeapon2Ability, GameUI.Instance.transform, 0.8f);
                    repleceAbilityUI = go.GetComponent<RepleceWeapon2AbilityUI>();
                    repleceAbilityUI.ReplaceStarted += TakeItem;
                    // Moves the window, and then its Mask, to the sibling index that
                    // ItemMessageUI3 holds in the hierarchy.
                    int index = Singleton<DialogManager>.Instance.Find<ItemMessageUI3>(null).transform.GetSiblingIndex();
                    repleceAbilityUI.transform.SetSiblingIndex(index);
                    repleceAbilityUI.Mask.transform.SetSiblingIndex(index);
                }
            }
            return;
        }
        // Without showInfo, a confirm popup pauses time and shows messages[type], so type must be
        // 0 or 1 here. Cancel restores time and clears fromUnit, leaving the station usable.
        Time.timeScale = 0;
        Popup popup = Popup.Create(string.Format(messages[type]), null, Popup.PopupType.Bomb);
        popup.AddAction(LocalizationManager.Translate("button_ok"), () =>
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            Time.timeScale = 1;
            TakeItem();
        });
        popup.AddAction(LocalizationManager.Translate("button_cancel"), () =>
        {
            Time.timeScale = 1;
            fromUnit = null;
        });
    }
    void _OnPutDown(UnitController unit) { }

    public void EnableOutLine(bool hightLight)
    {
    }
}
}
