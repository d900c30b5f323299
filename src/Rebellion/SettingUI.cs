/*
 * A settings window that copies the stored GameSettings into its toggles on Start and writes each
 * change back from the toggle callbacks, playing a click sound each time. The joystick mode uses
 * two toggles, and only the one being turned on writes the mode and swaps the illustration. The
 * custom shoot direction setting is also copied to GameController.customAttack.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

namespace Rebellion
{
    public sealed class SettingUI : WindowBase
    {
        public Toggle MusicToggle;

        public Toggle SfxToggle;

        public Toggle FixedToggle;

        public Toggle MovableToggle;

        public GameObject FixedIllustrationObj;

        public GameObject MovableIllustrationObj;

        public Toggle shootDirToggle;

        private void Start()
        {
            GameSettings LocalSetting = ModuleLocator.Get<GameSettings>();
            JoystickMode mode = LocalSetting.ControlMode;
            // Any mode other than Movable is shown as Fixed.
            if (mode == JoystickMode.Movable)
            {
                MovableToggle.isOn = true;
            }
            else
            {
                FixedToggle.isOn = true;
            }
            UpdateIllustration(mode);
            MusicToggle.isOn = LocalSetting.MusicOn;
            SfxToggle.isOn = LocalSetting.SfxOn;
            shootDirToggle.isOn = LocalSetting.CustomShootDir;
            // Keeps GameController in step with the stored setting from the moment the window
            // opens.
            GameController.customAttack = shootDirToggle.isOn;
        }

        public void OnMusicClicked(bool isOn)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            ModuleLocator.Get<GameSettings>().MusicOn = isOn;
        }

        public void OnSfxClicked(bool isOn)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            ModuleLocator.Get<GameSettings>().SfxOn = isOn;
        }

        public void OnCustomShootDirClicked(bool isOn)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            ModuleLocator.Get<GameSettings>().CustomShootDir = isOn;
            // Reads the toggle itself rather than the isOn argument.
            GameController.customAttack = shootDirToggle.isOn;
        }

        public void OnJoystickFixed(bool isOn)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            // The callback also fires when the toggle turns off, and that is ignored, so the mode
            // is set only by the toggle being switched on.
            if (isOn)
            {
                ModuleLocator.Get<GameSettings>().ControlMode = JoystickMode.Fixed;
                UpdateIllustration(JoystickMode.Fixed);
            }
        }

        public void OnJoystickMovable(bool isOn)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            if (isOn)
            {
                ModuleLocator.Get<GameSettings>().ControlMode = JoystickMode.Movable;
                UpdateIllustration(JoystickMode.Movable);
            }
        }

        /// <summary>
        /// Exactly one illustration is shown; any mode other than Movable shows the fixed one.
        /// </summary>
        private void UpdateIllustration(JoystickMode mode)
        {
            if (mode == JoystickMode.Movable)
            {
                MovableIllustrationObj.SetActive(value: true);
                FixedIllustrationObj.SetActive(value: false);
            }
            else
            {
                MovableIllustrationObj.SetActive(value: false);
                FixedIllustrationObj.SetActive(value: true);
            }
        }
    }
}
