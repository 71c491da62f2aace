/*
 * Sets up the creator's folders and asset bundle and hooks the creator into scene loading. Every
 * path is derived from the folder holding the running assembly; the needed folders are created,
 * stray save files, icons and the bundle in that folder are moved into place, and setup stops if
 * the bundle file is still missing. Otherwise the bundle is loaded and SceneLoadedCallback is
 * registered, which starts the creator in scenes whose name contains mcuc and, on menu scenes,
 * loads saved data once and adds a red menu button that opens the MCUC scene.
 */
using GarneNo.Assets;
using GarneNo.Database;
using GarneNo.Fields;
using Landfall.TABS;
using Sirenix.Serialization;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GarneNo
{
    public class MCInit
    {
        //// Singleton Master Handler
        public static MCInit _instance = null;
        /// <summary>
        /// Each construction replaces _instance, so the most recently created MCInit is the one
        /// other classes reach.
        /// </summary>
        public MCInit() => _instance = this;

        //// Variables
        string FileType = ".mc";
        LandfallUnitDatabase db;

        public GameObject AssetHolder;

        public string AppDataPath;
        public string Path_AssetBundlesDir;
        public string Path_DebugDir;
        public string Path_MC_CreatorBundle;
        public string Path_DebugLogFile;
        public string Path_DebugDumpFile;
        public string Path_ContentRoot;
        public string Path_SaveFiles;
        public string Path_CustomIcons;
        public string Path_BackupFiles;
        public string Path_PrefsFile;

        public float MCCreator_Version;

        public GameObject MessageBox;
        public GameObject Rendering;
        public GameObject MenuCam;

        public bool INITED = false;

        public void Init()
        {
            // On failure neither the bundle nor the scene callback is set up, so no menu button is
            // added and the creator scene is never initialised.
            if (!SetupPathsAndContent()) return;

            AssetBundle.LoadFromFile(Path_MC_CreatorBundle);
            SceneManager.sceneLoaded += SceneLoadedCallback;

            MCCreator_Version = 2.0f;

            db = LandfallUnitDatabase.GetDatabase();
        }
        private bool SetupPathsAndContent()
        {
            // All paths hang off the directory of the executing assembly, so content has to sit
            // beside it.
            AppDataPath = Directory.GetParent(Path.GetFullPath(Assembly.GetExecutingAssembly().Location)).FullName;

            Path_ContentRoot = AppDataPath;
            Path_AssetBundlesDir = Path.Combine(Path_ContentRoot, "AssetBundles");
            Path_MC_CreatorBundle = Path.Combine(Path_AssetBundlesDir, "garneno_uc_bundle");
            Path_SaveFiles = Path.Combine(Path_ContentRoot, "SavedFiles");
            Path_CustomIcons = Path.Combine(Path_ContentRoot, "CustomIcons");
            Path_BackupFiles = Path.Combine(Path_SaveFiles, "BackupFiles");
            Path_DebugDir = Path.Combine(Path_ContentRoot, "Debug");
            Path_DebugLogFile = Path.Combine(Path_DebugDir, "DebugLog.txt");
            Path_DebugDumpFile = Path.Combine(Path_DebugDir, "DebugDump.txt");

            if (!Directory.Exists(Path_AssetBundlesDir)) Directory.CreateDirectory(Path_AssetBundlesDir);
            if (!Directory.Exists(Path_SaveFiles)) Directory.CreateDirectory(Path_SaveFiles);
            if (!Directory.Exists(Path_BackupFiles)) Directory.CreateDirectory(Path_BackupFiles);
            if (!Directory.Exists(Path_CustomIcons)) Directory.CreateDirectory(Path_CustomIcons);

            // Runs before the bundle check so that a bundle dropped beside the assembly is moved
            // into AssetBundles first and then found.
            OrganiseFiles();

            if (!File.Exists(Path_MC_CreatorBundle))
            {
                if (MCCreatorController._instance.DebugMode)
                    Debug.Log("-- MCUC++ PROBLEM LOADING FILES");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Scans only the top-level files of AppDataPath and sorts them by name: save files into
        /// SavedFiles, the bundle into AssetBundles and icon PNGs into CustomIcons.
        /// </summary>
        void OrganiseFiles()
        {
            string[] fileName = new string[4] { "MC_PROJECTILE_", "MC_WEAPON_", "MC_UNIT_", "MC_FACTION_" };

            string[] files = Directory.GetFiles(AppDataPath);
            foreach (string file in files)
            {
                if (MCCreatorController._instance.DebugMode)
                    Debug.Log("CHECKING " + file);

                bool isSaveFile = false;
                foreach (string fileN in fileName)
                {
                    // One matching prefix among the four is enough to treat the file as a save.
                    if (file.Contains(fileN)) isSaveFile = true; 
                }

                if (isSaveFile)
                {
                    if (File.Exists(file)) // Got one..
                    {
                        string name = Path.GetFileName(file);
                        string destFile = Path.Combine(Path_SaveFiles, name);
                        
                        int count = 1;
                        string baseName = name.IndexOf(".") > 0 ? name.Substring(0, name.IndexOf(".") - 1) : name;
                        // Existing saves are not overwritten: a counter starting at 1 plus the .mc
                        // extension is appended to the base name, rising until the target path is
                        // free.
                        while (File.Exists(destFile))
                        {
                            destFile = Path.Combine(Path_SaveFiles, baseName + count.ToString() + FileType);
                            ++count;
                        }

                        File.Move(file, destFile);
                    }
                }
                else if (file.Contains("garneno_uc_bundle"))
                {
                    // A newly dropped bundle replaces the installed one; the old file is deleted
                    // first because File.Move throws when the target exists.
                    if (File.Exists(Path_MC_CreatorBundle)) File.Delete(Path_MC_CreatorBundle);
                    File.Move(file, Path_MC_CreatorBundle);
                }
                else if (file.ToLower().Contains("mc_icon_") && file.Contains(".png"))
                {
                    // The mc_icon_ match ignores case but the .png check does not; an icon of the
                    // same name in CustomIcons is replaced.
                    string name = Path.GetFileName(file);
                    string destFile = Path.Combine(Path_CustomIcons, name);
                    if (File.Exists(destFile)) File.Delete(destFile);
                    File.Move(file, destFile);
                }
            }
        }

        public void SceneLoadedCallback(Scene scene, LoadSceneMode mode)
        {
            if (scene.name.ToLower().Contains("mcuc"))
            {
                // Names are compared in lower case, so the MCUC scene loaded by the menu button
                // lands in this branch.
                MC_LoadTiming.SceneLoaded();
                // The editor overlay is up before the creator starts, so its first update follows
                // the scene load.
                MC_EditorTools.EnsureHost();
                MCCreator._instance.Init();
            }           

            if (scene.name.ToLower().Contains("menu"))
            {
                // INITED stops the save system, database and saved items from being set up and
                // loaded again each time the menu reopens; the database is initialised before
                // saves are restored, loaded and old files imported.
                if (!INITED)
                {
                    MC_SaveLoad._instance.Init(MCInit._instance);
                    MC_DatabaseMaster._instance.Init();
                    MC_SaveGuard.RestoreIfWiped(Path_SaveFiles);
                    MC_SaveLoad._instance.LoadAll();
                    MC_ImportOld.Run(Path_SaveFiles);

                    INITED = true;
                }
                
                // Looking for an existing MCUCButton keeps repeated menu loads from adding a
                // second button.
                if (GameObject.Find("MCUCButton") == null)
                {
                    // do button
                    var UIcanvas = GameObject.Find("Canvas");
                    if (UIcanvas != null)
                    {
                        var buttons = UIcanvas.GetComponentsInChildren<Button>();
                        foreach (Button b in buttons)
                        {
                            if (b.gameObject.name == "Quit")
                            {
                                // The button is a clone of Quit, placed under the same parent at
                                // Quit's sibling index, so it comes just before Quit in layout
                                // order.
                                var mcUcButton = UnityEngine.Object.Instantiate(b.gameObject);
                                mcUcButton.name = "MCUCButton";
                                var mcUcButtonText = mcUcButton.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>();
                                mcUcButton.transform.parent = b.transform.parent;
                                mcUcButton.transform.SetSiblingIndex(b.transform.GetSiblingIndex());

                                // DestroyImmediate strips these components from the copied text
                                // child at once, before its listeners and text are replaced.
                                UnityEngine.Object.DestroyImmediate(mcUcButtonText.GetComponent<LocalizeText>());
                                UnityEngine.Object.DestroyImmediate(mcUcButtonText.GetComponent<MainMenuQuitGame>());

                                mcUcButton.GetComponent<Button>().onClick.RemoveAllListeners();
                                // A click records the timing and loads the MCUC scene, which
                                // returns control to the mcuc branch above.
                                mcUcButton.GetComponent<Button>().onClick.AddListener(() => { MC_LoadTiming.Clicked(); TABSSceneManager.LoadScene("MCUC", false); });
                                mcUcButtonText.text = "GarneNo UC++";
                                mcUcButtonText.color = Color.red;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
