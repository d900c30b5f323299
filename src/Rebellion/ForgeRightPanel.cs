/*
 * Holds the weapon icon Image of the forge's right panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
public class ForgeRightPanel : MonoBehaviour
{
    public Image WeaponIcon;
}
}
