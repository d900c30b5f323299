/*
 * Toggles between two child panels found by name in Awake: each click handler plays sound 9008 and
 * shows one panel while hiding the other, so exactly one of the two is active after any click.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using Rebellion;
using DG.Tweening;

namespace Rebellion
{
    public sealed class UpgradeHeroTabUI : MonoBehaviour
    {
        GameObject UpgradePropertyGroup;
        GameObject UpgradePassiveGroup;

        void Awake ()
        {
            // Transform.Find returns null when no child has that name, so reading gameObject here
            // would throw.
            UpgradePropertyGroup = transform.Find ("PropertyPanel").gameObject;
            UpgradePassiveGroup = transform.Find ("PassivePanel").gameObject;
        }

        public void OnPropertyClicked ()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            UpgradePropertyGroup.SetActive(true);
            UpgradePassiveGroup.SetActive(false);
        }

        public void OnPassiveClicked ()
        {
            Singleton<SoundManager>.Instance.PlaySound (9008, false);
            UpgradePropertyGroup.SetActive(false);
            UpgradePassiveGroup.SetActive(true);
        }
    }
}
