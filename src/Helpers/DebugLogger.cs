/*
 * Appends debug text lines to two files, a log and a dump, and only after Init has switched
 * debugging on. Init sets the flag, moves both paths to the ones held by MCInit's shared instance,
 * and deletes the old log. Every write makes sure the folder exists, opens the file for appending,
 * writes and closes it. debugLog, debugLogD and DumpLine put an indent before each message, chosen
 * by the first key from IndentDict found in it; DumpLines writes its lines unchanged. The other
 * helpers walk GameObject trees and write names and transforms through the shared instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace GarneNo.Helpers
{

    public class DebugLogger : MonoBehaviour
    {
        /// <summary>
        /// The one shared logger; the printing helpers also write through it, so its flag and paths
        /// are set once by Init.
        /// </summary>
        public static readonly DebugLogger _instance = new DebugLogger();

        /// <summary>
        /// False by default, so every write method does nothing until Init(true) is called.
        /// </summary>
        private bool GLOBAL_DEBUG;
        /// <summary>
        /// An extra gate read only by debugLogD; while it is false those step messages are dropped
        /// even with debugging on.
        /// </summary>
        public bool printEveryStep;
        private string FolderPath;
        private string DebugPath;
        private string DumpPath;
        /// <summary>
        /// Maps a key looked for inside each message to the spaces put before that message; built
        /// once in the constructor.
        /// </summary>
        private Dictionary<string, string> IndentDict;

        /// <summary>
        /// Sets fallback paths and builds the indent table. Init replaces the paths when it turns
        /// debugging on, so after Init(false) these paths stay in place but nothing is written to
        /// them.
        /// </summary>
        private DebugLogger()
        {
            printEveryStep = false;
            FolderPath = "M:\\GameLibrary\\Steam\\steamapps\\common\\Totally Accurate Battle Simulator\\TotallyAccurateBattleSimulator_Data\\CustomContent";
            FolderPath = Path.Combine(FolderPath, "MCCreator");
            FolderPath = Path.Combine(FolderPath, "Debug");
            DebugPath = Path.Combine(FolderPath, "DebugLog.txt");
            DumpPath = Path.Combine(FolderPath, "DebugDump.txt");
            SetupIndentations();
            
        }

        public void debugLog(string msg)
        {
            if (GLOBAL_DEBUG)
            {
                // Each call recreates the folder if it is missing, then opens the file in append
                // mode and closes it again, so every message costs one file open.
                checkDir();
                StreamWriter sw = new StreamWriter(DebugPath, true);
                sw.WriteLine(UpdateWithIndentation(msg));
                sw.Flush();
                sw.Close();
            }
        }

        public bool DumpLine(string msg)
        {
            if (GLOBAL_DEBUG)
            {
                checkDir();
                StreamWriter sw = new StreamWriter(DumpPath, true);
                sw.WriteLine(UpdateWithIndentation(msg));
                sw.Flush();
                sw.Close();
            }

            // The result is false on every path, whether or not a line was written.
            return false;
        }

        public bool DumpLines(List<string> lst)
        {
            if (GLOBAL_DEBUG)
            {
                checkDir();
                StreamWriter sw = new StreamWriter(DumpPath, true);
                // Lines go out as given, with no indent prefix, in a single file open.
                foreach (string str in lst)
                    sw.WriteLine(str);
                sw.Flush();
                sw.Close();

            }

            return false;
        }

        public void Init(bool enableDebugPrint)
        {
            // Only an enabled logger switches to the MCInit paths and deletes the old log, so each
            // enabled run starts with an empty DebugLog while DebugDump keeps growing across runs.
            GLOBAL_DEBUG = enableDebugPrint;
            if (GLOBAL_DEBUG) SetupPaths();
            if (GLOBAL_DEBUG && File.Exists(DebugPath)) File.Delete(DebugPath);
            
        }

        public string printAncestry(GameObject item)
        {
            
            string _ancestry = "";
            Transform _parent = item.transform.parent;
            List<string> _parents = new List<string>();
            // Collects names from the immediate parent up to the root, and the reverse loop then
            // writes them root first. For item C under B under root A, the result is "A.B.C".
            while (_parent != null)
            {
                _parents.Add(_parent.name);
                _parent = _parent.parent;
            }
            for (int i = (_parents.Count - 1); i >= 0; i--)
            {
                _ancestry += _parents[i] + ".";
            }

            _ancestry += item.name;
            _instance.debugLog("-------------------------------------------------------------------------------------------------");
            _instance.debugLog("Ancestry : " + _ancestry);
            _instance.debugLog("-------------------------------------------------------------------------------------------------");

            return _ancestry;
        }

        public void printHierarchy(GameObject item)
        {
            _instance.debugLog("-------------------------------------------------------------------------------------------------");
            _instance.debugLog("-------------------------------------------------------------------------------------------------");
            _instance.debugLog("ASSET ITEM : " + item.name);
            _instance.debugLog("-------------------------------------------------------------------------------------------------");
            int _level = 1;
            iterateAndPrint(item, _level);
        }

        private void iterateAndPrint(GameObject thisObj, int level)
        {
            string _indents = "-";
            // The string doubles on each pass, so the dash count is 2 to the power of level: the
            // root printed at level 1 gets 2 dashes, its children 4 and grandchildren 8.
            for (int i = 0; i < level; i++) _indents += _indents;

            _instance.debugLog(_indents + " " + thisObj.name + "(" + thisObj.activeSelf.ToString() + ") - " + thisObj.transform.localPosition.ToString() + " / "
                + thisObj.transform.localScale.ToString() + " / " + thisObj.transform.localRotation.eulerAngles.ToString());

            // Depth first, so a child's whole subtree is logged before its next sibling.
            for (int i = 0; i < thisObj.transform.childCount; i++) iterateAndPrint(thisObj.transform.GetChild(i).gameObject, level + 1);
        }

        public void printChildren(Transform child)
        {
            DumpLine("------- PD.printChildren ------------------------------------------");
            DumpLine(child.name);
            // Each recursive call writes its own header and footer lines, so a child's block sits
            // nested inside its parent's block in the dump.
            for (int i = 0; i < child.childCount; i++)
            {
                printChildren(child.GetChild(i));
            }
            DumpLine("------- PD.printChildren ------------------------------------------");
        }

        public void printAliveObjects()
        {
            List<string> _lst = new List<string>();
            _lst.Add("------- PD.printAliveObjects ------------------------------------------");
            // FindObjectsOfType returns only active objects in loaded scenes, so disabled objects
            // are left out of the list.
            foreach (GameObject gameObject in FindObjectsOfType<GameObject>())
            {
                _lst.Add(gameObject.name);
            }
            _lst.Add("------- PD.printAliveObjects END --------------------------------------");
            DumpLines(_lst);
        }

        public void debugLogD(string msg)
        {
            if (GLOBAL_DEBUG)
            {
                // GLOBAL_DEBUG and printEveryStep must both be true before anything is written.
                if (!printEveryStep) return;
                if (GLOBAL_DEBUG)
                {
                    checkDir();
                    StreamWriter sw = new StreamWriter(DebugPath, true);
                    sw.WriteLine(UpdateWithIndentation(msg));
                    sw.Flush();
                    sw.Close();
                }
            }
            
        }

        private void checkDir()
        {
            if (!Directory.Exists(FolderPath)) Directory.CreateDirectory(FolderPath);
        }

        private string UpdateWithIndentation(string msg)
        {
            // Returns on the first key found anywhere in the message, matched case-sensitively; a
            // message with no key, or an empty one, comes back unchanged. For example,
            // "mc_unitholder: added" gets eight spaces. Overlapping keys such as mc_fieldlist and
            // mc_fieldlist_editunit map to the same prefix, so the order of enumeration does not
            // change their result.
            foreach (KeyValuePair<string, string> _item in IndentDict)
            {
                if (msg.Contains(_item.Key))
                {
                    return _item.Value + msg;
                }
            }
            return msg;
        }

        private void SetupIndentations()
        {
            IndentDict = new Dictionary<string, string>();
            // The top-level keys get no indent, the master and serialized keys four spaces,
            // holders and lists eight, and single field types twelve, so the log reads as an
            // outline by layer.
            IndentDict["mcsaveload"] = "";
            IndentDict["mc_serializer"] = "";
            IndentDict["mcassetpicker"] = "";
            IndentDict["mcmodelviewer"] = "";
            IndentDict["mccreator"] = "";
            IndentDict["mcdatahandler"] = "";

            IndentDict["mc_serializedfaction"] = "    ";
            IndentDict["mc_serializedunitblueprint"] = "    ";
            IndentDict["mc_unitmaster"] = "    ";
            IndentDict["mc_factionmaster"] = "    ";
            IndentDict["mc_fieldmaster"] = "    ";
            IndentDict["mc_unitholder"] = "        ";
            IndentDict["mc_factionholder"] = "        ";
            IndentDict["mc_fieldlist"] = "        ";
            IndentDict["mc_fieldlist_editunit"] = "        ";
            IndentDict["mc_fieldlist_editfaction"] = "        ";
            IndentDict["mc_fieldedit"] = "            ";
            IndentDict["mc_fieldplain"] = "            ";
        }

        private void SetupPaths()
        {
            // Reads MCInit's shared instance, which must already exist when Init(true) runs.
            FolderPath = MCInit._instance.Path_DebugDir;
            DebugPath = MCInit._instance.Path_DebugLogFile;
            DumpPath = MCInit._instance.Path_DebugDumpFile;
        }

    }
}
