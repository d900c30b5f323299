using System.Collections.Generic;
using UnityEngine;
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
            P3Setup.Fresh();
            var settings = new GameSettings();
            var changed = new List<string>();
            settings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            Assert.True(settings.SfxOn);
            settings.SfxOn = false;
            settings.MusicOn = false;
            settings.SfxOn = false;

            // Audio listens for "SfxOn" and "MusicOn"; setting an unchanged value raises nothing.
            Assert.Equal(new[] { "SfxOn", "MusicOn" }, changed);
            var reloaded = new GameSettings();
            Assert.False(reloaded.SfxOn);
            Assert.False(reloaded.MusicOn);
            Assert.True(reloaded.CustomShootDir);
        }
    }
}
