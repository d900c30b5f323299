/*
 * Translate returns the language table's text for a known key and returns an unknown key
 * unchanged, and HasKey reports whether a key is in the table.
 */
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class LocalizationTests
    {
        [Fact]
        public void KeysAreTranslatedFromTheLanguageTableAndUnknownKeysShowThemselves()
        {
            EngineSetup.Fresh();
            Assert.Equal("确定", LocalizationManager.Translate("button_ok"));
            Assert.True(LocalizationManager.HasKey("button_cancel"));
            Assert.Equal("no_such_key", LocalizationManager.Translate("no_such_key"));
            Assert.False(LocalizationManager.HasKey("no_such_key"));
        }
    }
}
