/*
 * Checks that the loader starts the plugin with no errors and writes its settings file, and that
 * MC_StableIds saves slot value "1" as Mark plus MC_Stands.Names[1] and reads it back.
 */
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using Xunit;

namespace GarneNo.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoaderStartsThePluginAndItWritesItsSettingsFile()
        {
            TestGame.Start();
            Assert.Empty(TestGame.StartErrors);
            Assert.True(Chainloader.PluginInfos.ContainsKey("garneno.unitcreator"));
            Assert.True(File.Exists(Path.Combine(Paths.ConfigPath, "garneno.unitcreator.cfg")));
        }

        [Fact]
        public void AStandInAnyEditorSlotSavesAsItsStableName()
        {
            string saved = MC_StableIds.ToSaved("p:ab12.stand", "1");
            Assert.Equal(MC_StableIds.Mark + MC_Stands.Names[1], saved);
            Assert.Equal("1", MC_StableIds.FromSaved("ab12.stand", saved));
            // A key starting with "x." is not converted, so the raw "1" is returned unchanged.
            Assert.Equal("1", MC_StableIds.ToSaved("x.ab12.stand", "1"));
        }
    }
}
