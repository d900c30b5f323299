/*
 * Shows only the child object named Normal or Hard that matches the chosen game mode; a mode that
 * is neither hides both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public sealed class SwitchModeButton : MonoBehaviour
    {
        GameObject _normal, _hard;
        /// <summary>
        /// The children are looked up once here, so both must exist at Awake, and ChangeMode only
        /// works after Awake has run.
        /// </summary>
        void Awake()
        {
            _normal = transform.Find("Normal").gameObject;
            _hard = transform.Find("Hard").gameObject;
        }
        public void ChangeMode(GameMode mode)
        {
            _normal.SetActive(mode == GameMode.Normal);
            _hard.SetActive(mode == GameMode.Hard);
        }
    }
}
