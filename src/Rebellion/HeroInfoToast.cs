/*
 * Shows a masked popup listing a hero's stats, one per child Text of the Panel object. Create adds
 * a mask, instantiates the prefab from Resources, fills the rows with SetHeroInfo and then
 * attaches the mask. The Attack property raises PropertyChanged for data binding only when its
 * value changes.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityWeld.Binding;
using Ease = DG.Tweening.Ease;

namespace Rebellion
{
	[Binding]
	public class HeroInfoToast : MaskToast, INotifyPropertyChanged
	{
		[Binding]
	    public string Attack
		{
            get
            {
                return mAttack;
            }
            set
            {
                // Equality is decided by ordinal comparison, so assigning the same text again
                // raises no change event.
                if (string.Compare(mAttack, value, StringComparison.Ordinal) == 0)
                {
                    return;
                }

                mAttack = value;
                OnPropertyChanged("Attack");
            }
		}
		
		private string mAttack;
		private float mExitTime;
		
		public static HeroInfoToast Create(Unit2 hero, Transform parent)
		{
			var maskUI = MaskUI.Create(parent);	// 添加Mask
			
			var go = Instantiate(Resources.Load<GameObject>("Prefab/Toast/HeroInfoToast"));
			var toast = go.GetComponent<HeroInfoToast>();
			toast.SetHeroInfo(hero);
			toast.SetMask(maskUI);
			return toast;
		}
		
		public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

		protected override void Awake()
		{
			base.Awake();
		}

		public void SetHeroInfo(Unit2 hero)
		{
			// The rows are found by child index 0 to 7 under Panel, so reordering the prefab's
			// children puts labels on the wrong rows.
			var panel = transform.Find("Panel");
			
			var text = panel.GetChild(0).GetComponent<Text>();
			var attack = hero.FindComponent<Damage2>();
			// When buffs raise the stat above its base, the row shows the base followed by a green
			// bonus. For example, Base 10.7 and Value 15.2 print 10 then +4, because each part is
			// floored separately.
			if (attack.Value > attack.Base)
			{
				text.text = $"攻击力:{Mathf.FloorToInt(attack.Base)}<color=#81CE3A>+{Mathf.FloorToInt(attack.Value - attack.Base)}</color>";
			}
			else
			{
				text.text = $"攻击力:{Mathf.FloorToInt(attack.Value)}";
			}
			
			text = panel.GetChild(1).GetComponent<Text>();
			var attackSpeed = hero.FindComponent<AttackSpeedStat>();
			if (attackSpeed.Value > attackSpeed.BaseValue)
			{
				// Attack speed is shown as a percent, so BaseValue 1.0 and Value 1.25 print 100%
				// followed by a green +25%.
				text.text = $"攻击速度:{Mathf.RoundToInt(attackSpeed.BaseValue * 100)}%<color=#81CE3A>+{Mathf.RoundToInt((attackSpeed.Value - attackSpeed.BaseValue) * 100)}%</color>";
			}
			else
			{
				text.text = $"攻击速度:{Mathf.RoundToInt(attackSpeed.Value * 100)}%";
			}
			
			text = panel.GetChild(2).GetComponent<Text>();
			var critRate = hero.FindComponent<CritStats>();
			// The crit rate and crit damage rows print the stored numbers as they are, without the
			// ×100 scaling used for attack speed.
			if (critRate.Chance > critRate.BaseValue)
			{
				text.text = $"暴击率:{critRate.BaseValue}%<color=#81CE3A>+{critRate.Chance - critRate.BaseValue}%</color>";
			}
			else
			{
				text.text = $"暴击率:{critRate.Chance}%";
			}
			
			text = panel.GetChild(3).GetComponent<Text>();
			if (critRate.Multiplier > critRate.ChanceCap)
			{
				text.text = $"暴击伤害:{critRate.ChanceCap}%<color=#81CE3A>+{critRate.Multiplier - critRate.ChanceCap}%</color>";
			}
			else
			{
				text.text = $"暴击伤害:{critRate.Multiplier}%";
			}
			
			text = panel.GetChild(4).GetComponent<Text>();
			var moveSpeed = hero.FindComponent<Speed2>();
			if (moveSpeed.Value > moveSpeed.Base)
			{
				// Casting to decimal before rounding to one place keeps float digits out of the
				// text. Math.Round rounds halves to even by default, so 2.25 shows as 2.2.
				text.text = $"移速:{Math.Round((decimal)moveSpeed.Base, 1)}<color=#81CE3A>+{Math.Round((decimal)(moveSpeed.Value - moveSpeed.Base), 1)}</color>";
			}
			else
			{
				text.text = $"移速:{Math.Round((decimal)moveSpeed.Value, 1)}";
			}
			
			text = panel.GetChild(5).GetComponent<Text>();
			var icy = hero.FindComponent<ExtendedStats>();
			// The last three rows show a single value with no base and bonus split.
			text.text = $"冰冻:{icy.Value}";
			
			text = panel.GetChild(6).GetComponent<Text>();
			var burn = hero.FindComponent<PrimaryStats>();
			text.text = $"燃烧:{burn.Value}";
			
			text = panel.GetChild(7).GetComponent<Text>();
			var poison = hero.FindComponent<SecondaryStats>();
			text.text = $"中毒:{poison.Value}";
		}
	}
}
