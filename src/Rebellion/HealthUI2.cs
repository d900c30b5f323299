/*
 * Drives a health and armor bar display: the setters clamp and store values, then refresh the
 * matching bar fill and count text. Refreshes requested before Awake has found the child widgets
 * only set a pending flag, and Awake replays them once. Armor and temporary armor share one
 * fixed-width strip, and the split is recomputed only when the armor layout is marked dirty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	public sealed class HealthUI2 : MonoBehaviour
	{
		private int health;

		private int armor;

		private int maxHealth;

		private int maxArmor;

		private bool armorLayoutDirty;

		private int armorTemp;

		private int maxArmorTemp;

		private Image healthBar;

		private Text healthText;

		private Image armorBar;

		private Text armorText;

		private Image tempArmorBar;

		private Text tempArmorText;

		private Image middleBar;

		private bool initialized;

		private bool refreshPending;

		public int Health
		{
			get
			{
				return health;
			}
			set
			{
				// Health and Armor compare before clamping, so setting -5 when the value is
				// already 0 stores 0 and refreshes again with no visible change.
				if (health != value)
				{
					if (value < 0)
					{
						value = 0;
					}
					health = value;
					RefreshHealth();
				}
			}
		}

		public int Armor
		{
			get
			{
				return armor;
			}
			set
			{
				if (armor != value)
				{
					if (value < 0)
					{
						value = 0;
					}
					armor = value;
					RefreshArmor();
				}
			}
		}

		public int MaxHealth
		{
			get
			{
				return maxHealth;
			}
			set
			{
				if (maxHealth != value)
				{
					maxHealth = value;
					RefreshHealth();
				}
			}
		}

		public int MaxArmor
		{
			get
			{
				return maxArmor;
			}
			set
			{
				if (maxArmor != value)
				{
					maxArmor = value;
					// Changing the armor cap marks the layout dirty, so RefreshArmor, which calls
					// RefreshArmorLayout, resizes the strip.
					armorLayoutDirty = true;
					RefreshArmor();
				}
			}
		}

		public int ArmorTemp
		{
			get
			{
				return armorTemp;
			}
			set
			{
				// ArmorTemp clamps first, so a negative value while the current value is 0
				// triggers no refresh.
				if (value < 0)
				{
					value = 0;
				}
				if (armorTemp != value)
				{
					armorTemp = value;
					armorLayoutDirty = true;
					RefreshTempArmor();
				}
			}
		}

		public int MaxArmorTemp
		{
			get
			{
				return maxArmorTemp;
			}
			set
			{
				if (maxArmorTemp != value)
				{
					maxArmorTemp = value;
					RefreshTempArmor();
				}
			}
		}

		private void Awake()
		{
			// Children named Blood, Armor, TempArmor and middlebar must exist, and the first three
			// each need a count child, or these lookups throw.
			Transform transform = base.transform.Find("Blood");
			healthBar = transform.GetComponent<Image>();
			healthText = transform.Find("count").GetComponent<Text>();
			transform = base.transform.Find("Armor");
			armorBar = transform.GetComponent<Image>();
			armorText = transform.Find("count").GetComponent<Text>();
			transform = base.transform.Find("TempArmor");
			tempArmorBar = transform.GetComponent<Image>();
			tempArmorText = transform.Find("count").GetComponent<Text>();
			middleBar = base.transform.Find("middlebar").GetComponent<Image>();
			initialized = true;
			// All refreshes are replayed. RefreshArmor also runs the armor layout.
			if (refreshPending)
			{
				refreshPending = false;
				RefreshHealth();
				RefreshArmor();
				RefreshTempArmor();
			}
		}

		private void RefreshHealth()
		{
			if (!initialized)
			{
				refreshPending = true;
				return;
			}
			healthBar.fillAmount = (float)Health / (float)MaxHealth;
			healthText.text = $"{Health}/{MaxHealth}";
		}

		private void RefreshArmor()
		{
			if (!initialized)
			{
				refreshPending = true;
				return;
			}
			// A zero cap or zero armor forces an empty fill, which keeps the division below from
			// running with a MaxArmor of zero.
			if (MaxArmor == 0 || Armor == 0)
			{
				armorBar.fillAmount = 0f;
			}
			else
			{
				armorBar.fillAmount = (float)Armor / (float)MaxArmor;
			}
			if (Armor == 0)
			{
				armorText.text = "";
			}
			else
			{
				armorText.text = $"{Armor}/{MaxArmor}";
			}
			RefreshArmorLayout();
		}

		private void RefreshArmorLayout()
		{
			if (!initialized)
			{
				refreshPending = true;
			}
			else
			{
				// Layout work is skipped until MaxArmor or ArmorTemp has set the dirty flag;
				// MaxArmorTemp does not set it.
				if (!armorLayoutDirty)
				{
					return;
				}
				float totalWidth = 456f;
				float barLeft = 89f;
				float armorRatio = 1f;
				if (MaxArmor > 0)
				{
					// The 456-unit strip is split by MaxArmor against MaxArmor plus ArmorTemp.
					// With 100 and 50, armor gets 304, temp armor gets 152, and the temp bar
					// starts at 89 + 304 = 393. With MaxArmor 0, temp armor takes the whole strip.
					armorRatio = (float)MaxArmor / (float)(MaxArmor + ArmorTemp);
				}
				else
				{
					armorRatio = 0f;
				}
				float armorWidth = totalWidth * armorRatio;
				float tempArmorWidth = totalWidth - armorWidth;
				if (ArmorTemp == 0)
				{
					tempArmorWidth = 0f;
				}
				Vector2 sizeDelta = armorBar.rectTransform.sizeDelta;
				armorBar.rectTransform.sizeDelta = new Vector2(armorWidth, sizeDelta.y);
				sizeDelta = tempArmorBar.rectTransform.sizeDelta;
				tempArmorBar.rectTransform.sizeDelta = new Vector2(tempArmorWidth, sizeDelta.y);
				Vector3 localPosition = tempArmorBar.rectTransform.localPosition;
				tempArmorBar.rectTransform.localPosition = new Vector3(barLeft + armorWidth, localPosition.y, 0f);
			}
		}

		private void RefreshTempArmor()
		{
			if (!initialized)
			{
				refreshPending = true;
				return;
			}
			if (ArmorTemp == 0)
			{
				tempArmorText.text = "";
			}
			else
			{
				tempArmorText.text = ArmorTemp.ToString();
			}
			RefreshArmorLayout();
		}
	}
}
