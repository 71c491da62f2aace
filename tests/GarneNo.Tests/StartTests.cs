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
    }
}
