/*
 * Fills a pause screen with the current hero's state and handles its buttons. SetHero is the entry
 * point: it stores the hero's controller in _unit, pushes avatar, weapon and level values into
 * bound properties that the UI listens to, and rebuilds the ability, tarot and ornament icon rows
 * by enabling, cloning and filling child objects. The weapon and head click handlers read _unit
 * again, so SetHero must run before any of them. Weapon and head clicks open info toasts placed
 * next to the clicked element, while resume, home and settings close the window, reset the time
 * scale, load a scene or open another window.
 */
using DG.Tweening;
using Rebellion;
using Rebellion.AssetBundles;
using Rebellion.Item;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public sealed class PauseWindow : NotifyPropertyWindow
    {
        private const string whiteItemBg = "ui/whiteitembg";

        private const string greenItemBg = "ui/greenitembg";

        private const string blueItemBg = "ui/blueitembg";

        private const string purpleItemBg = "ui/purpleitembg";

        private const string goldenItemBg = "ui/goldenitembg";

        /// <summary>
        /// Public, so Unity serializes them; GetColorSprite hands one of these back for each item
        /// quality.
        /// </summary>
        public Sprite whitebg;

        public Sprite greenbg;

        public Sprite bluebg;

        public Sprite purplebg;

        public Sprite goldenbg;

        /// <summary>
        /// SetHero shows exactly one of this pair, depending on whether the hero has a backpack
        /// weapon.
        /// </summary>
        [SerializeField]
        private GameObject _noWeapon2Obj;

        [SerializeField]
        private GameObject _hasWeapon2Obj;

        private Sprite _avatarSprite;

        private Sprite _weapon1Sprite;

        private Sprite _weapon2Sprite;

        private string _weapon1Name;

        private string _weapon2Name;

        private Sprite _weapon1ColorSprite;

        private Sprite _weapon2ColorSprite;

        private int _heroLevel;

        /// <summary>
        /// Set by SetHero and read by the weapon and head click handlers; it stays null until
        /// SetHero has run.
        /// </summary>
        private UnitController _unit;

        /// <summary>
        /// Each must hold a child named "icons" whose children are ability icon slots, each with an
        /// Image and a PauseUISelectAbilityItemController.
        /// </summary>
        public Transform weapon1IconTrans;

        public Transform weapon2IconTrans;

        /// <summary>
        /// Its first child is the template cloned for extra tarot slots; each slot's icon sits on
        /// that slot's own first child.
        /// </summary>
        public Transform tarotTrans;

        /// <summary>
        /// Its first child is cloned for extra ornament slots; each slot carries the Image, a child
        /// named "Text" and the description controller itself.
        /// </summary>
        public Transform ornamentTrans;

        /// <summary>
        /// Sprite and level setters skip the notification when the value is unchanged, using
        /// Unity's object equality; the name and colour-sprite setters notify on every assignment.
        /// </summary>
        [Binding]
        public Sprite AvatarSprite
        {
            get
            {
                return _avatarSprite;
            }
            set
            {
                if (!(_avatarSprite == value))
                {
                    _avatarSprite = value;
                    RaisePropertyChanged2("AvatarSprite");
                }
            }
        }

        [Binding]
        public Sprite Weapon1Sprite
        {
            get
            {
                return _weapon1Sprite;
            }
            set
            {
                if (!(_weapon1Sprite == value))
                {
                    _weapon1Sprite = value;
                    RaisePropertyChanged2("Weapon1Sprite");
                }
            }
        }

        [Binding]
        public Sprite Weapon2Sprite
        {
            get
            {
                return _weapon2Sprite;
            }
            set
            {
                if (!(_weapon2Sprite == value))
                {
                    _weapon2Sprite = value;
                    RaisePropertyChanged2("Weapon2Sprite");
                }
            }
        }

        [Binding]
        public string Weapon1Name
        {
            get
            {
                return _weapon1Name;
            }
            set
            {
                _weapon1Name = value;
                RaisePropertyChanged2("Weapon1Name");
            }
        }

        [Binding]
        public string Weapon2Name
        {
            get
            {
                return _weapon2Name;
            }
            set
            {
                _weapon2Name = value;
                RaisePropertyChanged2("Weapon2Name");
            }
        }

        [Binding]
        public Sprite Weapon1ColorSprite
        {
            get
            {
                return _weapon1ColorSprite;
            }
            set
            {
                _weapon1ColorSprite = value;
                RaisePropertyChanged2("Weapon1ColorSprite");
            }
        }

        [Binding]
        public Sprite Weapon2ColorSprite
        {
            get
            {
                return _weapon2ColorSprite;
            }
            set
            {
                _weapon2ColorSprite = value;
                RaisePropertyChanged2("Weapon2ColorSprite");
            }
        }

        [Binding]
        public int HeroLevel
        {
            get
            {
                return _heroLevel;
            }
            set
            {
                if (_heroLevel != value)
                {
                    _heroLevel = value;
                    RaisePropertyChanged2("HeroLevel");
                }
            }
        }

        /// <summary>
        /// Rebuilds every part of the window from one hero; calling it again updates in place and
        /// reuses any slots cloned by earlier calls.
        /// </summary>
        public void SetHero(Unit2 runtimeData)
        {
            _unit = runtimeData.GetController();
            string resGroup = "hero_icon";
            string resName = "head_";
            int heroRank = runtimeData.Rank;
            // For example, rank 3 gives the icon name head_3 in the hero_icon group.
            string iconName = resName + heroRank;
            Sprite sprite = AssetBundleManager.LoadAsset<Sprite>(resGroup, iconName);
            // If the load yields no sprite, the previous avatar stays, because AvatarSprite is
            // only assigned a truthy sprite.
            if (sprite)
            {
                AvatarSprite = sprite;
            }
            HeroWeaponCmp heroWeapons = _unit.GetComponent<HeroWeaponCmp>();
            // The equipped weapon at index 0 fills the first panel; when it is null, that panel's
            // properties and icons are left as they were.
            WeaponItem weapon = heroWeapons.GetWeapon(0);
            if (weapon != null)
            {
                Weapon1Sprite = AssetBundleManager.LoadAsset<Sprite>(weapon.WeaponData.Texture);
                Weapon1Name = weapon.WeaponData.Name;
                Weapon1ColorSprite = GetColorSprite(weapon.Quality);
                KVLib.KeyValue[] randomAbilityDatas = weapon.RandomAbilityDatas;
                if (randomAbilityDatas != null)
                {
                    weapon1IconTrans.gameObject.SetActive(true);
                    Transform icons = weapon1IconTrans.Find("icons");
                    int abilityCount = randomAbilityDatas.Length;
                    // Ability i maps to icons child i, so the row needs at least as many children
                    // as the array has entries; a null entry hides its icon but keeps its
                    // position.
                    for (int i = 0; i < abilityCount; i++)
                    {
                        KVLib.KeyValue abilityData = randomAbilityDatas[i];
                        if (abilityData == null)
                        {
                            icons.GetChild(i).GetComponent<Image>().enabled = false;
                            continue;
                        }
                        icons.GetChild(i).GetComponent<Image>().enabled = true;
                        // The description key is the ability key plus
                        // GameConfig.DescriptionSuffix, translated and handed to the slot's
                        // controller for display.
                        string description = LocalizationManager.Translate(abilityData.Key + GameConfig.DescriptionSuffix);
                        icons.GetChild(i).GetComponent<PauseUISelectAbilityItemController>().description = description;
                        KVLib.KeyValue abilityTexture = abilityData["AbilityTexture"];
                        icons.GetChild(i).GetComponent<Image>().sprite = AssetBundleManager.LoadAsset<Sprite>(abilityTexture.Value);
                    }
                }
                else
                {
                    weapon1IconTrans.gameObject.SetActive(false);
                }
            }
            // The backpack weapon at index 0 fills the second panel; without one, the panel
            // switches to the empty object, hides every icon and uses the white background.
            WeaponItem backpackWeapon = heroWeapons.GetBackpackWeapon(0);
            if (backpackWeapon != null)
            {
                _hasWeapon2Obj.SetActive(true);
                _noWeapon2Obj.SetActive(false);
                Weapon2Sprite = AssetBundleManager.LoadAsset<Sprite>(backpackWeapon.WeaponData.Texture);
                Weapon2Name = backpackWeapon.WeaponData.Name;
                Weapon2ColorSprite = GetColorSprite(backpackWeapon.Quality);
                KVLib.KeyValue[] backpackAbilityDatas = backpackWeapon.RandomAbilityDatas;
                if (backpackAbilityDatas != null)
                {
                    weapon2IconTrans.gameObject.SetActive(true);
                    Transform icons = weapon2IconTrans.Find("icons");
                    int abilityCount = backpackAbilityDatas.Length;
                    for (int j = 0; j < abilityCount; j++)
                    {
                        KVLib.KeyValue abilityData = backpackAbilityDatas[j];
                        if (abilityData == null)
                        {
                            icons.GetChild(j).GetComponent<Image>().enabled = false;
                            continue;
                        }
                        icons.GetChild(j).GetComponent<Image>().enabled = true;
                        string description = LocalizationManager.Translate(abilityData.Key + GameConfig.DescriptionSuffix);
                        icons.GetChild(j).GetComponent<PauseUISelectAbilityItemController>().description = description;
                        KVLib.KeyValue abilityTexture = abilityData["AbilityTexture"];
                        icons.GetChild(j).GetComponent<Image>().sprite = AssetBundleManager.LoadAsset<Sprite>(abilityTexture.Value);
                    }
                }
                else
                {
                    weapon2IconTrans.gameObject.SetActive(false);
                }
            }
            else
            {
                _hasWeapon2Obj.SetActive(false);
                _noWeapon2Obj.SetActive(true);
                Transform icons = weapon2IconTrans.Find("icons");
                int childCount = icons.childCount;
                for (int k = 0; k < childCount; k++)
                {
                    icons.GetChild(k).GetComponent<Image>().enabled = false;
                }
                Weapon2ColorSprite = GetColorSprite(ItemQuality.white);
            }
            // The level shown is the value of the hero's SingleStat component.
            SingleStat heroLevelStat = runtimeData.FindComponent<SingleStat>();
            HeroLevel = heroLevelStat.Value;
            _ = runtimeData.FindComponent<HeroDataHolder>().Hero;
            PlayerProfile.Instance.GetHero(runtimeData.Rank);
            // Runs after both weapon sprites are assigned; only active WeaponImageResize
            // components under this window are reached.
            foreach (WeaponImageResize weaponImageResize in GetComponentsInChildren<WeaponImageResize>())
            {
                weaponImageResize.Resize();
            }
            List<string> tarotList = _unit.GetComponent<HeroCmp>().GetTarotList();
            GameObject tarotTemplate = tarotTrans.GetChild(0).gameObject;
            int tarotSlotCount = tarotTrans.childCount;
            // Slots only grow: with 3 tarots and 1 slot, 2 clones of child 0 are added and
            // tarotSlotCount becomes 3; surplus slots are never removed, just hidden below.
            if (tarotList.Count > tarotSlotCount)
            {
                int missingTarotSlots = tarotList.Count - tarotTrans.childCount;
                for (int l = 0; l < missingTarotSlots; l++)
                {
                    GameObject tarotObj = Object.Instantiate(tarotTemplate);
                    // SetParent keeps the world transform by default, which can alter the local
                    // scale, so the scale is reset to one afterwards.
                    tarotObj.transform.SetParent(tarotTrans);
                    tarotObj.transform.localScale = Vector3.one;
                    tarotSlotCount++;
                }
            }
            for (int m = 0; m < tarotSlotCount; m++)
            {
                Transform child = tarotTrans.GetChild(m).GetChild(0);
                if (m < tarotList.Count)
                {
                    child.GetComponent<Image>().enabled = true;
                    // Tarot ids are looked up in the Tarot/tarot_abilities config, and the icon
                    // comes from that ability's AbilityTexture value.
                    KVLib.KeyValue ability = ConfigManager.Instance.GetAbility("Tarot/tarot_abilities", tarotList[m]);
                    string description = LocalizationManager.Translate(ability.Key + GameConfig.DescriptionSuffix);
                    child.GetComponent<PauseUISelectAbilityItemController>().description = description;
                    KVLib.KeyValue abilityTexture = ability["AbilityTexture"];
                    child.GetComponent<Image>().sprite = AssetBundleManager.LoadAsset<Sprite>(abilityTexture.Value);
                }
                else
                {
                    child.GetComponent<Image>().enabled = false;
                }
            }
            Inventory[] ornaments = heroWeapons.GetOrnaments();
            GameObject ornamentTemplate = ornamentTrans.GetChild(0).gameObject;
            int ornamentSlotCount = ornamentTrans.childCount;
            // Only ornaments that exist and whose Slot is not -1 are listed, packed to the front
            // in array order; their Slot then selects the OrnamentData.
            List<Inventory> shownOrnaments = new List<Inventory>();
            if (ornaments != null)
            {
                for (int n = 0; n < ornaments.Length; n++)
                {
                    Inventory ornamentRuntimeData = ornaments[n];
                    if (ornamentRuntimeData != null && ornamentRuntimeData.Slot != -1)
                    {
                        shownOrnaments.Add(ornamentRuntimeData);
                    }
                }
                // Cloning happens only for a non-null array; with a null array, every existing
                // slot is hidden by the loop below.
                if (shownOrnaments.Count > ornamentSlotCount)
                {
                    int missingOrnamentSlots = shownOrnaments.Count - ornamentSlotCount;
                    for (int cloneIndex = 0; cloneIndex < missingOrnamentSlots; cloneIndex++)
                    {
                        GameObject ornamentObj = Object.Instantiate(ornamentTemplate);
                        ornamentObj.transform.SetParent(ornamentTrans);
                        ornamentObj.transform.localScale = Vector3.one;
                        ornamentSlotCount++;
                    }
                }
            }
            for (int slot = 0; slot < ornamentSlotCount; slot++)
            {
                Transform slotTransform = ornamentTrans.GetChild(slot);
                Image icon = slotTransform.GetComponent<Image>();
                Text countText = slotTransform.Find("Text").GetComponent<Text>();
                if (slot < shownOrnaments.Count)
                {
                    icon.enabled = true;
                    OrnamentData ornamentData = ConfigManager.Instance.GetOrnamentData(shownOrnaments[slot].Slot);
                    // Only the ornament's first ability supplies the description.
                    string description = LocalizationManager.Translate(ornamentData.Abilities[0] + GameConfig.DescriptionSuffix);
                    slotTransform.GetComponent<PauseUISelectAbilityItemController>().description = description;
                    string texture = ornamentData.Texture;
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>(texture);
                    // A count is shown only above one: 3 items shows "3", while a single item
                    // leaves the text empty.
                    if (shownOrnaments[slot].Items.Count > 1)
                    {
                        countText.text = shownOrnaments[slot].Items.Count.ToString();
                    }
                    else
                    {
                        countText.text = "";
                    }
                }
                else
                {
                    icon.enabled = false;
                    countText.text = "";
                }
            }
        }

        /// <summary>
        /// Maps a quality to its background sprite; any value outside the five cases returns null.
        /// </summary>
        private Sprite GetColorSprite(ItemQuality quality)
        {
            Sprite result = null;
            switch (quality)
            {
                case ItemQuality.white:
                    result = whitebg;
                    break;
                case ItemQuality.green:
                    result = greenbg;
                    break;
                case ItemQuality.blue:
                    result = bluebg;
                    break;
                case ItemQuality.purple:
                    result = purplebg;
                    break;
                case ItemQuality.golden:
                    result = goldenbg;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Both weapon handlers play sound 9008 and read the weapon from _unit at click time, so
        /// the toast reflects current equipment rather than what SetHero saw.
        /// </summary>
        public void OnWeapon1Clicked(GameObject effect)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            HeroWeaponCmp heroWeapons = _unit.GetComponent<HeroWeaponCmp>();
            ShowWeaponInfo(heroWeapons.GetWeapon(0), effect);
        }

        public void OnWeapon2Clicked(GameObject effect)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            HeroWeaponCmp heroWeapons = _unit.GetComponent<HeroWeaponCmp>();
            ShowWeaponInfo(heroWeapons.GetBackpackWeapon(0), effect);
        }

        private void ShowWeaponInfo(Rebellion.Item.WeaponItem magicWeapon, GameObject effect)
        {
            // An empty weapon slot opens nothing.
            if (magicWeapon == null)
            {
                return;
            }
            Canvas canvas = GetComponentInParent<Canvas>();
            WeaponInfoToast toast = WeaponInfoToast.Create(magicWeapon, canvas.transform);
            toast.SetWeaponInfo(magicWeapon);
            RectTransform clickedRect = effect.GetComponent<RectTransform>();
            Vector3[] corners = new Vector3[4];
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners[2]
            // is the top-right corner of the clicked element.
            clickedRect.GetWorldCorners(corners);
            // The 10,10 offset is given in canvas units and turned into a world direction by the
            // canvas matrix, so the gap scales with the canvas.
            Vector3 offset = canvas.transform.localToWorldMatrix.MultiplyVector(new Vector3(10f, 10f, 0f));
            Vector2 position = corners[2] + offset;
            toast.SetPosition(position, new Vector2(1f, 1f));
        }

        public void OnHeadClicked(GameObject effect)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            ShowHeroInfo(_unit.Data, effect);
        }

        private void ShowHeroInfo(Unit2 unit, GameObject effect)
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            HeroInfoToast toast = HeroInfoToast.Create(unit, canvas.transform);
            RectTransform clickedRect = effect.GetComponent<RectTransform>();
            Vector3[] corners = new Vector3[4];
            clickedRect.GetWorldCorners(corners);
            // Same placement as the weapon toast, but 300 canvas units further to the right.
            Vector3 offset = canvas.transform.localToWorldMatrix.MultiplyVector(new Vector3(300f, 10f, 0f));
            Vector2 position = corners[2] + offset;
            toast.SetPosition(position, new Vector2(1f, 1f));
        }

        /// <summary>
        /// Every close sets Time.timeScale back to 1, so both the resume path and the home path
        /// leave game time running.
        /// </summary>
        public override void CloseWindow()
        {
            base.CloseWindow();
            Time.timeScale = 1f;
        }

        public void OnResumeClicked()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            CloseWindow();
        }

        public void OnHomeClicked()
        {
            // Nothing happens until the OK action runs; the cancel action has no callback.
            Popup popup = Popup.Create("是否要退出？", null, 0);
            popup.AddAction(LocalizationManager.Translate("button_ok"), delegate
            {
                Singleton<SoundManager>.Instance.PlaySound(9008, false);
                Singleton<SoundManager>.Instance.StopMusic();
                MapSystem.Instance2.CurChapterType(GameController.Instance.GameMode);
                // Time.timeScale persists across scene loads, so it is reset before StartScene is
                // loaded.
                Time.timeScale = 1f;
                SceneManager.LoadScene("StartScene");
                CloseWindow();
            });
            popup.AddAction(LocalizationManager.Translate("button_cancel"), null);
        }

        public void OnSettingClicked()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            // The settings window opens under this window's parent.
            Singleton<WindowManager>.Instance.OpenWindow(WindowId.Setting, base.transform.parent, 0.8f);
        }

        /// <summary>
        /// Only plays the click sound.
        /// </summary>
        public void OnRecordClicked()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
        }
    }
}
