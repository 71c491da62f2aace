using System.Collections;
using System.Linq;
using HarmonyLib;
using Xunit;
using Xunit.Abstractions;
namespace GarneNo.Tests
{
    public class ScratchIssue6
    {
        readonly ITestOutputHelper o; public ScratchIssue6(ITestOutputHelper o) { this.o = o; }
        [Fact]
        public void Rows()
        {
            TestGame.Menu();
            var rows = (IList)AccessTools.Field(typeof(MC_SettingsTab), "rows").GetValue(null);
            o.WriteLine("rows " + rows.Count);
            int n = 0;
            foreach (var r in rows) { var t = r.GetType(); if (!(bool)t.GetField("Header").GetValue(r) && !(bool)t.GetField("GroupHead").GetValue(r)) n++; }
            o.WriteLine("setting rows " + n + " family " + MC_FxStyle.FamilyCfg.Length);
            foreach (var e in TestGame.Log.Where(l => l.Contains("UC++"))) o.WriteLine(e.Length > 200 ? e.Substring(0,200) : e);
        }
    }
}
