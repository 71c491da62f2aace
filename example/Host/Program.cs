// The host's part, and no more: a game folder with the plug-in, the loader starts it, the main
// menu loads, then a battle is fought. Everything printed comes from the plug-in's logging and the
// state it leaves (Debug.Log writes to the console in the engine stand-in).
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Landfall.TABS;
using UnityEngine;

static class Program
{
    /// <summary>
    /// The order matters: the dll is copied in and the paths are set before it is loaded, because
    /// BaseUnityPlugin's constructor builds the config path from Paths.ConfigPath, which with
    /// Game/Game.exe as the executable gives Game/BepInEx/config/garneno.unitcreator.cfg.
    /// </summary>
    static void Main()
    {
        string root = Path.Combine(AppContext.BaseDirectory, "Game");
        string pluginDir = Path.Combine(root, "BepInEx", "plugins", "GarneNo");
        Directory.CreateDirectory(Path.Combine(pluginDir, "AssetBundles"));
        string dll = Path.Combine(pluginDir, "IxvaBex.dll");
        // Overwrite is on, so a second run replaces the copy left by the first instead of
        // throwing.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "IxvaBex.dll"), dll, true);
        // The creator bundle is art: a blank placeholder lets the plug-in find it.
        File.WriteAllBytes(Path.Combine(pluginDir, "AssetBundles", "garneno_uc_bundle"), new byte[0]);

        Console.WriteLine("== host: the loader starts the plug-in from " + dll);
        Paths.SetExecutablePath(Path.Combine(root, "Game.exe"));
        Application.persistentDataPath = Path.Combine(root, "persistent");
        GameStandIn.Boot();
        Chainloader.LoadPlugin(dll);
        StandIn.Frame();

        Console.WriteLine("== host: the game's main menu loads");
        TABSSceneManager.LoadScene(GameStandIn.MainMenuScene, false);
        StandIn.Frames(2);
        var quit = GameObject.Find("Quit");
        var mod = GameObject.Find("MCUCButton");
        // Lists every child of the Quit button's parent, so a button the plug-in added under that
        // same parent shows up here; if no Quit object is found this throws.
        Console.WriteLine("== host: menu buttons: " + string.Join(", ", Enumerable.Range(0, quit.transform.parent.childCount).Select(i => quit.transform.parent.GetChild(i).name)));
        // GetFiles throws if the plug-in has not created SavedFiles by this point.
        Console.WriteLine("== host: saves read: " + Directory.GetFiles(Path.Combine(pluginDir, "SavedFiles"), "*.mc").Length);

        Console.WriteLine("== host: a battle");
        // Custom units from SavedFiles where there are some, else the game's own.
        var db = LandfallUnitDatabase.GetDatabase();
        // Substring(8) drops the 8-character MC_UNIT_ prefix: MC_UNIT_Knight.mc gives Knight,
        // which is matched against the unit names below.
        var saved = Directory.GetFiles(Path.Combine(pluginDir, "SavedFiles"), "MC_UNIT_*.mc").Select(f => Path.GetFileNameWithoutExtension(f).Substring(8)).ToList();
        var custom = db.UnitList.Cast<UnitBlueprint>().Where(u => saved.Contains(u.Entity.Name)).Take(3).ToArray();
        // Both teams get the same list of at most three units; with no matching save the first
        // three database units are used.
        var blueprints = custom.Length > 0 ? custom : db.UnitList.Cast<UnitBlueprint>().Take(3).ToArray();
        var units = GameStandIn.StartBattle(blueprints, blueprints);
        StandIn.Frames(30);
        foreach (var u in units) Console.WriteLine("== host: spawned " + u.name + " (" + u.data.team + ", health " + u.data.health + ")");

        // First and Last throw if either team spawned no unit.
        var attacker = units.First(u => u.data.team == Team.Red);
        var target = units.Last(u => u.data.team == Team.Blue);
        Console.WriteLine("== host: " + attacker.name + " hits " + target.name + " until it dies");
        // Each hit takes a quarter of maxHealth, so four hits kill unless the damage is reduced;
        // the cap of 20 ends the loop if the target never dies.
        for (int i = 0; i < 20 && !target.data.Dead; i++)
        {
            target.data.healthHandler.TakeDamage(target.data.maxHealth / 4f, Vector3.forward, attacker);
            StandIn.Frame();
        }
        Console.WriteLine("== host: " + target.name + " dead: " + target.data.Dead);

        PrintPluginState();
        Console.WriteLine("== host: F8, F9 and F10 pressed");
        // Each key is held for exactly one frame and then released, so a check for a fresh press
        // sees it once.
        foreach (var key in new[] { KeyCode.F8, KeyCode.F9, KeyCode.F10 })
        {
            StandIn.PressKey(key);
            StandIn.Frame();
            StandIn.ReleaseKey(key);
        }
        PrintPluginState();

        Console.WriteLine("== host: the game quits");
        Application.Quit();
    }

    // The plug-in's state, read from the assembly that the loader loaded.
    static void PrintPluginState()
    {
        // The lookup throws if the plug-in failed to load, since the loader removes a plug-in from
        // PluginInfos when its component can't be created; types and fields are found by name, so
        // renaming them breaks this only at run time.
        var asm = Chainloader.PluginInfos["garneno.unitcreator"].Instance.GetType().Assembly;
        object Get(string type, string field) => asm.GetType(type).GetField(field).GetValue(null);
        // BoxedValue gives the entry's current value, including one read from the .cfg file.
        object Setting(string field) => ((BepInEx.Configuration.ConfigEntryBase)Get("GarneNo.MC_CombatHooks", field)).BoxedValue;
        Console.WriteLine("== host: battle log shown: " + Get("GarneNo.MC_BattleLog", "Visible") + ", damage numbers: " + Setting("DamageNumbers") + ", team bars: " + Setting("TeamHud"));
        foreach (object row in (System.Collections.IEnumerable)asm.GetType("GarneNo.MC_BattleLog").GetField("Rows").GetValue(null))
        {
            // Each row's Value object must carry the fields who, source, damage, hits and kills; a
            // null field makes ToString throw.
            object r = row.GetType().GetProperty("Value").GetValue(row);
            string Of(string f) => r.GetType().GetField(f).GetValue(r).ToString();
            Console.WriteLine("== host: battle log: " + Of("who") + " - " + Of("source") + ": damage " + Of("damage") + ", hits " + Of("hits") + ", kills " + Of("kills"));
        }
    }
}
