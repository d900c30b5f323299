/*
 * Pops up floating text above a unit whenever a stat modifier is added to it or its health
 * changes. Awake caches the model and subscribes to the modifier component's ModifierAdded event.
 * OnModifierAdded passes each stat/value pair of a visible ability to AttachEffect, which turns
 * the value into a signed, localized label. AttachHealthInfoEffect builds the same kind of label
 * for a health change. Both hand the label to ShowInfo, which spawns a recycled BuffInfo object
 * that follows the model's effect container and despawns itself when its animation completes.
 */
using Newtonsoft.Json;
using Rebellion.AssetBundles;
using System;
using UnityEngine;

namespace Rebellion
{
    public class BuffEffectCmp : UnitComponent
    {
        ModelCmp model;
        UnitModifierCmp modifiers;
        /// <summary>
        /// Both components must be on the same GameObject; if GetComponent finds no
        /// UnitModifierCmp, the event subscription throws.
        /// </summary>
        protected override void Awake()
        {
            model = GetComponent<ModelCmp>();
            modifiers = GetComponent<UnitModifierCmp>();
            modifiers.ModifierAdded += OnModifierAdded;
        }

        private void OnModifierAdded(Rebellion.Abilities.Ability2 ability)
        {
            // Abilities that hide their properties produce no popup at all.
            if (ability.ShowProperties == false)
                return;
            // A null property set is skipped, and each pair yields at most one popup.
            if (ability.GetProperties() != null)
            {
                foreach (var pair in ability.GetProperties())
                {
                    AttachEffect(pair.Key, pair.Value);
                }
            }
        }
        public void AttachEffect(StatType statType, Rebellion.Abilities.ParsedValue<StatType> value)
        {
            string addOnDescribtion = null;
            string symbol;
            string magnitude;
            int value_int;
            // Integer parsing is tried first so whole numbers print without float formatting. For
            // example, "-12" gives symbol "-" and magnitude "12", while "1.5" fails as an int and
            // gives "+" and "1.5". Text that parses as neither leaves both empty, so a Constant
            // value would still show "unit=".
            if (Int32.TryParse(value.Text, out value_int))
            {
                if (value_int < 0)
                {
                    symbol = "-";
                    magnitude = (-value_int).ToString();
                }
                else
                {
                    symbol = "+";
                    magnitude = value_int.ToString();
                }
            }
            else
            {
                float value_float;
                if (float.TryParse(value.Text, out value_float))
                {
                    if (value_float < 0)
                    {
                        symbol = "-";
                        magnitude = (-value_float).ToString();
                    }
                    else
                    {
                        symbol = "+";
                        magnitude = value_float.ToString();
                    }
                }
                else
                {
                    symbol = "";
                    magnitude = "";
                }
            }

            // Only these five stat types get a unit label; any other stat leaves unit empty, and
            // then nothing is shown.
            string unit;
            switch (statType)
            {
                default:
                    unit = "";
                    break;
                case StatType.Gold:
                    unit = LocalizationManager.Translate("gold");
                    break;
                case StatType.Ammo:
                    unit = LocalizationManager.Translate("ammo");
                    break;
                case StatType.PhysicalAttack:
                    unit = LocalizationManager.Translate("attack_damage");
                    break;
                case StatType.MoveSpeed:
                    unit = LocalizationManager.Translate("movement_speed");
                    break;
                case StatType.CritChange:
                    unit = LocalizationManager.Translate("cirt_chance");
                    break;
            }
            if (!string.IsNullOrEmpty(unit))
            {
                // For example, Bonus with "-3" on Gold gives "-3" followed by the translated gold
                // text, and BonusPercent puts "%" between magnitude and unit. Constant writes
                // "unit=magnitude" without a sign, and Percent writes the magnitude, the 倍
                // character, then the unit. Any other operation leaves the description null, so no
                // popup appears.
                switch (value.Source)
                {
                    case Rebellion.Abilities.AbilityOperation.Bonus:
                        addOnDescribtion = symbol + magnitude + unit;
                        break;
                    case Rebellion.Abilities.AbilityOperation.BonusPercent:
                        addOnDescribtion = symbol + magnitude + "%" + unit;
                        break;
                    case Rebellion.Abilities.AbilityOperation.Constant:
                        addOnDescribtion = unit + "=" + magnitude;
                        break;
                    case Rebellion.Abilities.AbilityOperation.Percent:
                        addOnDescribtion = magnitude + "倍" + unit;
                        break;
                }
            }
            if (!string.IsNullOrEmpty(addOnDescribtion))
                ShowInfo(addOnDescribtion);
        }

        /// <summary>
        /// A zero amount shows nothing, and a negative amount prints "-" with its absolute value,
        /// so -7 becomes "-7" followed by the translated health text.
        /// </summary>
        public void AttachHealthInfoEffect(int amount)
        {
            if (amount > 0)
            {
                ShowInfo("+" + amount + LocalizationManager.Translate("health"));
            }
            else if(amount < 0)
            {
                ShowInfo("-" + (-amount) + LocalizationManager.Translate("health"));
            }
        }

        /// <summary>
        /// The spawned root follows the model's effect container and starts at its position. The
        /// Completed handler despawns the whole root through TrashMan so it returns to the pool.
        /// </summary>
        private void ShowInfo(string text)
        {
            var effect = AssetBundleManager.GetRecycledGameObject("buff_icon/BuffInfo", true);
            var follower = model.EffectContainer.transform;
            effect.GetComponent<FollowTarget>().Target = follower;
            effect.transform.position = follower.position;
            var buffInfo = effect.GetComponentInChildren<BuffInfoEffect>();
            buffInfo.Completed += () => {
                TrashMan.despawn(effect);
            };
            // The text starts above the model's center at twice the body height, so a body 1 unit
            // tall puts it 2 units above Center.
            buffInfo.transform.position = model.Center + new Vector3(0, model.BodyBounds.size.y * 2, 0);
            buffInfo.Show(text);
        }
    }
}
