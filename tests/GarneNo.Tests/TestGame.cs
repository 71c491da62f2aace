using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using Landfall.TABS;
using Sirenix.Serialization;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarneNo.Tests
{
    /// <summary>
    /// Does the host's part once per test run: a game folder for the loader, the creator bundle's
    /// placeholder beside the plug-in, then the loader stand-in starts the plug-in.
    /// </summary>
    public static class TestGame
    {
        public static readonly List<string> Errors = new List<string>();
        public static readonly List<string> Log = new List<string>();
        public static string Root;
        public static string PluginDir => Path.GetDirectoryName(typeof(Launcher).Assembly.Location);

        public static void Start()
        {
            if (Root != null) return;
            Root = Path.Combine(Path.GetTempPath(), "garneno-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Paths.SetExecutablePath(Path.Combine(Root, "Game.exe"));
            Application.persistentDataPath = Path.Combine(Root, "persistent");
            Directory.CreateDirectory(Path.Combine(PluginDir, "AssetBundles"));
            File.WriteAllBytes(Path.Combine(PluginDir, "AssetBundles", "garneno_uc_bundle"), new byte[0]);
            Application.logMessageReceived += (msg, trace, type) =>
            {
                Log.Add(msg);
                if (type == LogType.Exception || type == LogType.Error) Errors.Add(msg + "\n" + trace);
            };
            GameStandIn.Boot();
            Chainloader.LoadPlugins(typeof(Launcher).Assembly);
            StartErrors = Errors.ToArray();
        }

        /// <summary>What was logged as an error or exception while the loader started the plug-in.</summary>
        public static string[] StartErrors;

        public const string SavedUnit = "Test Knight";

        /// <summary>
        /// Loads the game's main menu. Before the first load, a unit save record of the plug-in's own
        /// save class is put into SavedFiles, for the menu load to read.
        /// </summary>
        public static void Menu()
        {
            Start();
            if (!MCInit._instance.INITED)
            {
                var knight = GameSeed.Unit("Knight");
                var one = Vector3.one;
                var record = new MC_SerializedUnitBlueprint
                {
                    m_name = SavedUnit, m_id = knight.Entity.GUID, m_unitBase = new DatabaseID(-1, 100), m_unitBase_matList = new string[0], m_health = 500f,
                    m_chubby_head = one, m_chubby_chest = one, m_chubby_hips = one, m_chubby_upperLeg = one,
                    m_chubby_lowerLeg = one, m_chubby_upperArm = one, m_chubby_foreArm = one,
                };
                File.WriteAllBytes(Path.Combine(MCInit._instance.Path_SaveFiles, "MC_UNIT_" + SavedUnit + ".mc"),
                    SerializationUtility.SerializeValue<object>(record, DataFormat.JSON));
            }
            TABSSceneManager.LoadMainMenu();
            StandIn.Frame();
        }
    }
}
