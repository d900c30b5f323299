/*
 * Writes a temporary key-values abilities file under a new data folder, points UNITY_DATA_PATH at
 * it, and resets the engine. It then checks that ConfigManager reads the abilities by file path
 * and by name, including nested values.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class AbilityFileTests
    {
        [Fact]
        public void AbilitiesAreReadFromTheKeyValuesFileByName()
        {
            // A new GUID folder for each run keeps files from earlier runs out of what is read.
            string data = Path.Combine(Path.GetTempPath(), "RebellionAbilityFileTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "Abilities", "Test"));
            File.WriteAllText(Path.Combine(data, "Abilities", "Test", "abilities.txt"),
                "// test abilities\n\"abilities\"\n{\n" +
                "  \"fire\" { \"Id\" \"4\" \"CoolDown\" \"1.5\" \"Modifiers\" { \"burn\" { \"Passive\" \"true\" } } }\n" +
                "  \"ice\" { \"Id\" \"5\" }\n}\n");
            // The previous value is kept so the finally block can put it back and reset the engine
            // again.
            string dataPath = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", data);
            Engine.Reset();
            try
            {
                var abilities = ConfigManager.Instance.GetAbilities("Test/abilities");

                Assert.Equal(new[] { "fire", "ice" }, abilities.Keys);
                var fire = ConfigManager.Instance.GetAbility("Test/abilities", "fire");
                Assert.Equal(4, fire["Id"].GetInt());
                Assert.Equal(1.5f, fire["CoolDown"].GetFloat());
                Assert.True(fire["Modifiers"]["burn"]["Passive"].GetBool());
                // A key the file does not hold gives null.
                Assert.Null(fire["AbilityTexture"]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_DATA_PATH", dataPath);
                Engine.Reset();
            }
        }
    }
}
