/*
 * Checks StatStore's salted values: 50 turned into its stored form and back gives 50 as an int and
 * as a float, a saved value equals its total minus its salt, and a key never saved reads 0 for
 * both.
 */
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class StatStoreTests
    {
        [Fact]
        public void ASavedValueIsKeptSaltedAndTheOffsetRoundTrips()
        {
            // A Guid in the key keeps this run from reading a value saved by an earlier run.
            string key = "StatStoreTests_" + System.Guid.NewGuid();
            int stored = StatStore.ToStoredValue(key, 50);
            Assert.Equal(50, StatStore.ToDisplayValue(key, stored));
            Assert.Equal(50f, StatStore.ToDisplayFloat(key, StatStore.ToStoredFloat(key, 50f)));

            StatStore.SaveValue(key, stored);
            Assert.Equal(stored, StatStore.GetTotal(key) - StatStore.GetSalt(key));

            // A key never saved reads as 0, salt included.
            Assert.Equal(0, StatStore.GetTotal(key + "_unsaved"));
            Assert.Equal(0, StatStore.GetSalt(key + "_unsaved"));
        }
    }
}
