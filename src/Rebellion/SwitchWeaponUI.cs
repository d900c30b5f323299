/*
 * Shows a weapon icon, and hides the whole object whenever the icon is cleared.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class SwitchWeaponUI : MonoBehaviour
    {
        private Sprite _weaponIcon;

        public Sprite WeaponIcon
        {
            get => _weaponIcon;
            set
            {
                _weaponIcon = value;
                // This uses Unity's overloaded null check, so a destroyed sprite also hides the
                // object.
                if (_weaponIcon != null)
                {
                    // The Image is looked up on this same GameObject each time the icon is set.
                    GetComponent<Image>().sprite = value;
                    gameObject.SetActive(true);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
