using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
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
            Directory.CreateDirectory(Path.Combine(PluginDir, "AssetBundles"));
            File.WriteAllBytes(Path.Combine(PluginDir, "AssetBundles", "garneno_uc_bundle"), new byte[0]);
            Application.logMessageReceived += (msg, trace, type) =>
            {
                Log.Add(msg);
                if (type == LogType.Exception || type == LogType.Error) Errors.Add(msg + "\n" + trace);
            };
            Chainloader.LoadPlugins(typeof(Launcher).Assembly);
        }
    }
}
