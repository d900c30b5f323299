/*
 * Fills an item detail panel with a weapon's stats, up to three ability slots and a
 * quality-coloured background. Awake binds child widgets by their exact names. ShowItemMessage
 * fills the panel and stops any ability-slot wobble, and ShowItemMessageEx then enlarges it, shows
 * the weapon icon and starts the wobble. The wobble tweens all share this object's instance id, so
 * one DOTween.Kill stops every one of them. AbilityIconShake plays an effect on a slot and bounces
 * the panel, resolving a promise when the bounce ends.
 */
using System;
using DG.Tweening;
using Promises;
using Rebellion.AssetBundles;
using Rebellion.Item;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class ItemMessageUI3 : GameDialogBase
    {
        private const string white_item_bg = "ui/whiteitembg";
        private const string green_item_bg = "ui/greenitembg";
        private const string blue_item_bg = "ui/blueitembg";
        private const string purple_item_bg = "ui/purpleitembg";
        private const string golden_item_bg = "ui/goldenitembg";

        private const string RepleceAbilityEffect = "ui/RepleceAbilityEffect";

        /// <summary>
        /// Indexed by slot 0 to 2, matching the SkillName, SkillDesc and Skill children numbered 1
        /// to 3.
        /// </summary>
        private Text[] abilityNames = new Text[3];
        private Text[] abilityDescs = new Text[3];
        private Image[] abilityIcons = new Image[3];

        private Text attackText;
        private Text ammoText;
        private Text speedText;
        private Text accText;

        private Image itemBg;

        private GameObject weaponIconBg;

        private Image weaponIcon;

        /// <summary>
        /// Captured in Awake and used as the landing point of the bounce in AbilityIconShake.
        /// </summary>
        private Vector3 orgPos;


        /// <summary>
        /// Each event passes the zero-based slot index, for example 0 for the first slot.
        /// </summary>
        public event Action<int> Ability1Touched;
        public event Action<int> Ability2Touched;
        public event Action<int> Ability3Touched;

        protected override void Awake()
        {
            base.Awake();
            itemBg = GetComponent<Image>();
            // Only direct children whose names match a case exactly are bound. Any widget that is
            // missing leaves its field null.
            foreach (Transform tf in transform)
            {
                switch (tf.name)
                {
                    case "Attack":
                        attackText = tf.GetComponent<Text>();
                        break;
                    case "Ammo":
                        ammoText = tf.GetComponent<Text>();
                        break;
                    case "Speed":
                        speedText = tf.GetComponent<Text>();
                        break;
                    case "Acc":
                        accText = tf.GetComponent<Text>();
                        break;
                    case "SkillName1":
                        abilityNames[0] = tf.GetComponent<Text>();
                        break;
                    case "SkillName2":
                        abilityNames[1] = tf.GetComponent<Text>();
                        break;
                    case "SkillName3":
                        abilityNames[2] = tf.GetComponent<Text>();
                        break;
                    case "Skill1":
                        abilityIcons[0] = tf.GetComponent<Image>();
                        break;
                    case "Skill2":
                        abilityIcons[1] = tf.GetComponent<Image>();
                        break;
                    case "Skill3":
                        abilityIcons[2] = tf.GetComponent<Image>();
                        break;
                    case "WeaponIconBg":
                        weaponIconBg = tf.gameObject;
                        // The icon image is taken from the first child of WeaponIconBg.
                        weaponIcon = tf.GetChild(0).GetComponent<Image>();
                        break;
                    case "SkillDesc1":
                        abilityDescs[0] = tf.GetComponent<Text>();
                        break;
                    case "SkillDesc2":
                        abilityDescs[1] = tf.GetComponent<Text>();
                        break;
                    case "SkillDesc3":
                        abilityDescs[2] = tf.GetComponent<Text>();
                        break;
                }
            }
            orgPos = transform.localPosition;
        }

        private void Start()
        {
            gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            // Stops the looping wobble and resets the slot rotations whenever the panel is hidden.
            DisabledRepleceAbilityButton();
        }

        public void ShowItemMessageEx(Rebellion.Item.Item item)
        {
            ShowItemMessage(item);
            transform.localScale = new Vector3(1.25f, 1.25f, 1f);
            weaponIconBg.SetActive(true);
            var iconName = item.ItemDataBase.Texture;
            weaponIcon.sprite = AssetBundleManager.LoadAsset<Sprite>(iconName);
            weaponIcon.SetNativeSize();
            // Must come after ShowItemMessage, because that method ends by disabling the slot
            // buttons.
            EnabledRepleceAbilityButton();
        }

        public void UpdateAbilityMessage(int i, Sprite icon, string name, string desc)
        {
            abilityIcons[i].sprite = icon;
            abilityNames[i].text = name;
            abilityDescs[i].text = desc;
        }

        public void DisabledRepleceAbilityButton()
        {
            // Passing false stops the tweens where they are without completing them, which is why
            // the loop below resets each slot's rotation to zero.
            DOTween.Kill(GetInstanceID(), false);
            foreach (Image icon in abilityIcons)
            {
                icon.GetComponent<Button>().enabled = false;
                icon.GetComponent<Image>().raycastTarget = false;
                icon.transform.localRotation = Quaternion.Euler(0, 0, 0);
            }
        }

        public void EnabledRepleceAbilityButton()
        {
            const float angle = 5;
            const float time = 0.15f;
            DOTween.Kill(GetInstanceID(), false);
            foreach (Image icon in abilityIcons)
            {
                // Only slots that ShowItemMessage enabled, meaning those inside the item's slot
                // count, become clickable and wobble.
                if (icon.enabled)
                {
                    icon.GetComponent<Button>().enabled = true;
                    icon.GetComponent<Image>().raycastTarget = true;
                    // Starts at -5 degrees. The sequence turns the slot to +5 and back over 0.15 s
                    // per step, so one swing takes 0.3 s.
                    icon.transform.localRotation = Quaternion.Euler(0, 0, -angle);
                    var seq = DOTween.Sequence();
                    seq.SetId(GetInstanceID());
                    seq.Append(icon.transform.DOLocalRotate(new Vector3(0, 0, angle), time).SetEase(Ease.InOutSine));
                    seq.Append(icon.transform.DOLocalRotate(new Vector3(0, 0, -angle), time).SetEase(Ease.InOutSine));
                    // A loop count of -1 repeats forever, until DOTween.Kill with this instance id
                    // stops it.
                    seq.SetLoops(-1);
                }
            }
        }

        public void ShowItemMessage(Rebellion.Item.Item item)
        {
            transform.localScale = Vector3.one;
            gameObject.SetActive(true);
            weaponIconBg.SetActive(false);
            var itemData = item.ItemDataBase;

            ChangeBg(item.Quality);

            // Items that are not weapons show blank stat fields.
            if (item is WeaponItem weaponItem)
            {
                attackText.text = weaponItem.Damage.ToString();

                if (weaponItem.WeaponData is GunData gunData)
                {
                    // Ammo is stored per level. For level 2 with three entries, the text shows
                    // Ammo[1]. If the array is shorter than the level, it shows "-".
                    ammoText.text = gunData.Ammo.Length < weaponItem.Level ? "-" : gunData.Ammo[weaponItem.Level - 1].ToString();
                    speedText.text = GetSpeedText(gunData.AttackInterval);
                    accText.text = gunData.DriftAngle.ToString();
                }
                else if (weaponItem.WeaponData is SwordData swordData)
                {
                    ammoText.text = "-";
                    speedText.text = GetSpeedText(swordData.AttackInterval);
                    accText.text = "-";
                }
            }
            else
            {
                attackText.text = "";
                ammoText.text = "";
                speedText.text = "";
                accText.text = "";
            }
            // For example, a SlotCount of 2 fills slots 0 and 1, and the loop further down clears
            // slot 2 and hides its icon.
            var abilityCount = Mathf.Min(3, item.SlotCount);
            // When this is null, the first abilityCount slots keep whatever they showed before.
            if (item.RandomAbilityDatas != null)
            {
                for (int i = 0; i < abilityCount; i++)
                {
                    var config = item.RandomAbilityDatas[i];
                    if (config != null)
                    {
                        abilityNames[i].text = LocalizationManager.Translate(config.Key);
                        abilityDescs[i].text = LocalizationManager.Translate(config.Key + GameConfig.DescriptionSuffix);
                        abilityIcons[i].enabled = true;
                        // If the config has no AbilityTexture entry, the icon keeps its previous
                        // sprite.
                        var value = config["AbilityTexture"];
                        if (value != null)
                        {
                            abilityIcons[i].sprite = AssetBundleManager.LoadAsset<Sprite>(value.Value);
                        }
                    }
                    else
                    {
                        abilityNames[i].text = "";
                        abilityDescs[i].text = "";
                        abilityIcons[i].enabled = true;
                        abilityIcons[i].sprite = AssetBundleManager.LoadAsset<Sprite>("ui/技能框");
                    }
                }
            }
            for (int i = abilityCount; i < 3; i++)
            {
                abilityNames[i].text = "";
                abilityDescs[i].text = "";
                abilityIcons[i].enabled = false;
            }
            // Leaves the slots unclickable and still. ShowItemMessageEx re-enables them
            // afterwards.
            DisabledRepleceAbilityButton();
        }

        /// <summary>
        /// The thresholds are checked in ascending order, each with a strict less-than. For
        /// example, 0.5 falls under "middle", and 0.72 or more is "very_slow".
        /// </summary>
        private string GetSpeedText(float attackInterval)
        {
            if (attackInterval < 0.19f)
                return LocalizationManager.Translate("very_fast");
            if (attackInterval < 0.42f)
                return LocalizationManager.Translate("fast");
            if (attackInterval < 0.6f)
                return LocalizationManager.Translate("middle");
            if (attackInterval < 0.72f)
                return LocalizationManager.Translate("slow");
            return LocalizationManager.Translate("very_slow");
        }

        /// <summary>
        /// Picks the background sprite for the item quality. A quality without a case leaves sp
        /// null, which clears the background sprite.
        /// </summary>
        private void ChangeBg(ItemQuality buglv)
        {
            Sprite sp = null;
            switch (buglv)
            {
                case ItemQuality.white:
                    sp = AssetBundleManager.LoadAsset<Sprite>(white_item_bg);
                    var height = AssetBundleManager.LoadAsset<Sprite>(green_item_bg).textureRect.height;
                    break;
                case ItemQuality.green:
                    sp = AssetBundleManager.LoadAsset<Sprite>(green_item_bg);
                    var height1 = sp.textureRect.height;
                    break;
                case ItemQuality.blue:
                    sp = AssetBundleManager.LoadAsset<Sprite>(blue_item_bg);
                    var height2 = sp.textureRect.height;
                    break;
                case ItemQuality.purple:
                    sp = AssetBundleManager.LoadAsset<Sprite>(purple_item_bg);
                    var height3 = sp.textureRect.height;
                    break;
                case ItemQuality.golden:
                    sp = AssetBundleManager.LoadAsset<Sprite>(golden_item_bg);
                    break;
            }
            itemBg.sprite = sp;
        }

        public void OnAbility1Touched()
        {
            Ability1Touched?.Invoke(0);
        }

        public void OnAbility2Touched()
        {
            Ability2Touched?.Invoke(1);
        }

        public void OnAbility3Touched()
        {
            Ability3Touched?.Invoke(2);
        }

        public Image GetAbilityIcon(int i)
        {
            return abilityIcons[i];
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns a promise that resolves when the panel finishes its bounce. The effect stays
        /// attached to the slot icon.
        /// </summary>
        public IPromise2 AbilityIconShake(int i)
        {
            var promise = new Promise();

            var icon = abilityIcons[i];

            // The effect is parented to the slot icon without keeping its world position, then
            // centred on the icon.
            var effect = AssetBundleManager.GetRecycledGameObject(RepleceAbilityEffect, true);
            effect.transform.SetParent(icon.transform, false);
            effect.transform.localPosition = Vector3.zero;

            var corners = new Vector3[4];
            (icon.transform as RectTransform).GetLocalCorners(corners);
            // corners[0] is the bottom-left corner and corners[2] the top-right. A 90-unit-tall
            // icon gives (-45 - 45) / 3 = -30, a negative jump power a third of the icon's height.
            var power = (corners[0].y - corners[2].y) / 3;


            // Jumps the whole panel once over 0.3 s and lands it at the position recorded in
            // Awake.
            transform.DOLocalJump(orgPos, power, 1, 0.3f, false).SetEase(Ease.Linear).onComplete += () =>
            {
                promise.Resolve();
            };

            return promise;
        }

    }
}
