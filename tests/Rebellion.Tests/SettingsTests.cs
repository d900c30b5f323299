/*
 * Checks that game settings are stored, so a new GameSettings reads back earlier changes, and that
 * PropertyChanged names each changed property once. The first test changes values directly on an
 * instance. The second registers a fresh GameSettings with ModuleLocator before opening the
 * settings window, taps its toggles, and reads the results from that instance and from a newly
 * built one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreKeptAndAnnouncedUnderThePropertyNamesTheirListenersRead()
        {
            EngineSetup.Fresh();
            var settings = new GameSettings();
            var changed = new List<string>();
            settings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            Assert.True(settings.SfxOn);
            settings.SfxOn = false;
            settings.MusicOn = false;
            // SfxOn is already false here, so the list should still hold only two names.
            settings.SfxOn = false;

            // Audio listens for "SfxOn" and "MusicOn"; setting an unchanged value raises nothing.
            Assert.Equal(new[] { "SfxOn", "MusicOn" }, changed);
            // A second instance has only storage to read from, so these values show what the first
            // one saved.
            var reloaded = new GameSettings();
            Assert.False(reloaded.SfxOn);
            Assert.False(reloaded.MusicOn);
            Assert.True(reloaded.CustomShootDir);
        }

        /// <summary>The settings window (Prefab/Window/Setting, opened by the pause window's setting button): its toggles,
        /// tapped, store the music, sound and joystick settings; the two joystick toggles are one group.</summary>
        [Fact]
        public void TheSettingsWindowsTogglesStoreTheSettings()
        {
            GuestAccount.StartServer();
            // Swapping in a new instance makes the window bind to settings that were just loaded
            // from storage.
            ModuleLocator.Unregister<GameSettings>();
            ModuleLocator.Register(new GameSettings());
            GameSettings settings = ModuleLocator.Get<GameSettings>();
            Transform window = Singleton<WindowManager>.Instance.OpenWindow(WindowId.Setting, new GameObject("Windows").transform, 0.8f).transform;
            // One engine step lets the window set its toggles from the settings before they are
            // read.
            Engine.Step();
            Toggle music = window.Find("Music").GetComponent<Toggle>();
            Assert.Equal(settings.MusicOn, music.isOn);

            // A tap flips a toggle.
            music.isOn = !music.isOn;
            window.Find("Movable").GetComponent<Toggle>().isOn = true;

            Assert.Equal(music.isOn, settings.MusicOn);
            Assert.Equal(JoystickMode.Movable, settings.ControlMode);
            Assert.False(window.Find("Fixed").GetComponent<Toggle>().isOn);
            Assert.True(window.Find("MovableIllustration").gameObject.activeSelf);
            Assert.False(window.Find("FixedIllustration").gameObject.activeSelf);
            // A newly built instance shows that the tap was saved, not only held in memory.
            Assert.Equal(music.isOn, new GameSettings().MusicOn);
        }
    }
}
