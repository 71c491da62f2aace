/*
 * Appends debug text to two files in a debug folder: debugLog and debugLogD write to the log file,
 * prnt writes to the dump file, and the print helpers walk GameObject hierarchies into them. All
 * output is gated by GLOBAL_DEBUG, which stays false until Init is called with true. Init then
 * replaces the default paths with those MCInit supplies and deletes the previous log. Each write
 * opens the file in append mode, writes, flushes and closes it, creating the folder first if
 * needed. Messages containing a known lowercase key get a leading indent from IndentDict.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Landfall.TABS;

namespace GarneNo.Helpers
{
    public class pd : MonoBehaviour  // Utility script that provides printing and debugging functions
    {
        // printEveryStep enables or disables debug logging for data that prints every frame (playerposition, animation playback...etc)
        public bool printEveryStep = false;
        /// <summary>
        /// Off by default, so every write below does nothing until Init(true) runs.
        /// </summary>
        bool GLOBAL_DEBUG;
        /// <summary>
        /// Default folder, used only until Init(true) replaces it through SetupPaths; the
        /// constructor appends the MCCreator and Debug subfolders to it.
        /// </summary>
        string FolderPath = @"M:\Games\Steam\steamapps\common\Totally Accurate Battle Simulator\TotallyAccurateBattleSimulator_Data\CustomContent";
        string DebugPath;
        string DumpPath;


        /// <summary>
        /// Single shared instance, created when the type is first used; the hierarchy helpers log
        /// through it rather than through this.
        /// </summary>
        public static readonly pd _instance = new pd();
        private pd()    // Singleton
        {
            FolderPath = System.IO.Path.Combine(FolderPath,"MCCreator");
            FolderPath = System.IO.Path.Combine(FolderPath,"Debug");
            DebugPath = System.IO.Path.Combine(FolderPath,"DebugLog.txt");
            DumpPath  = System.IO.Path.Combine(FolderPath,"DebugDump.txt");
            // The indent table has to exist before any write, because UpdateWithIndentation reads
            // it for every logged line.
            SetupIndentations();
        }


        // Debug function that appends a message to the debug log
        public void debugLog(string msg)
        {
            if (GLOBAL_DEBUG)
            {
                // The folder is created first because the StreamWriter below creates a missing
                // file but not a missing directory.
                checkDir();

                // Create Text file at pre-determined directory
                StreamWriter sw = new StreamWriter(DebugPath, true);

                // Add to Text file
                sw.WriteLine(UpdateWithIndentation(msg));

                // Write Text file to path
                sw.Flush();
                sw.Close();
            }
        }


        // Debug function for data that prints every step
        public void debugLogD(string msg)
        {
            // Per-frame output needs printEveryStep set as well as the global switch.
            if (GLOBAL_DEBUG && printEveryStep && GLOBAL_DEBUG)
            {
                checkDir();

                // Create Text file at pre-determined directory
                StreamWriter sw = new StreamWriter(DebugPath, true);

                // Add to Text file
                sw.WriteLine(UpdateWithIndentation(msg));

                // Write Text file to path
                sw.Flush();
                sw.Close();
            }
        }


        // Creates a file if it does not exist. Prints contents of passed data to this file.
        public bool prnt(string msg)
        {
            // Goes to the dump file rather than the log, and Init never deletes the dump, so dumps
            // from earlier sessions are kept.
            if (GLOBAL_DEBUG)
            {
                checkDir();

                // Create Text file at pre-determined directory
                StreamWriter sw = new StreamWriter(DumpPath, true);

                // Add to Text file
                sw.WriteLine(UpdateWithIndentation(msg));

                // Write Text file to path
                sw.Flush();
                sw.Close();
            }

            return false;       //No reason for this to actually return false. It was an experiment. Don't think much of it.
        }


        /// <summary>
        /// Writes each string on its own line with no indent prefix, opening and closing the dump
        /// file once for the whole list.
        /// </summary>
        public bool prnt(List<string> lst)
        {
            if (GLOBAL_DEBUG)
            {
                checkDir();

                // Create Text file at pre-determined directory
                StreamWriter sw = new StreamWriter(DumpPath, true);

                // Add to Text file from input
                foreach (string str in lst)
                {
                    sw.WriteLine(str);
                }

                // Write Text file to path
                sw.Flush();
                sw.Close();
            }

            return false;       //No reason for this to actually return false. It was an experiment. Don't think much of it.
        }


        public void Init(bool enableDebugPrint)
        {
            GLOBAL_DEBUG = enableDebugPrint;
            // Paths are swapped only when debugging is enabled; with it off the defaults remain
            // but nothing is ever written.
            if (GLOBAL_DEBUG) SetupPaths();

            // Deletes the previous session's log so each enabled run starts with an empty log; the
            // dump file is left alone.
            if (GLOBAL_DEBUG && File.Exists(DebugPath))
                File.Delete(DebugPath);
        }


        /// <summary>
        /// Builds a dotted path from the topmost ancestor down to item, for example Root, Body and
        /// Arm give "Root.Body.Arm", logs it between separator lines and returns it.
        /// </summary>
        public string printAncestry(GameObject item)
        {
            string retStr = "";
            Transform iter = item.transform.parent;
            List<string> tempLst = new List<string>();

            while (iter != null)
            {
                tempLst.Add(iter.name);
                iter = iter.parent;
            }

            // Parents were gathered from the item upward, so this loop runs backwards to put the
            // root first.
            for (int i = tempLst.Count - 1; i >= 0; i--)
            {
                retStr += tempLst[i] + ".";
            }

            retStr += item.name;

            _instance.debugLog("-------------------------------------------------------------------------------------------------");
            _instance.debugLog("Ancestry : " + retStr);
            _instance.debugLog("-------------------------------------------------------------------------------------------------");

            return retStr;
        }


        public void printHierarchy(GameObject item)
        {
            _instance.debugLog("-------------------------------------------------------------------------------------------------");
            _instance.debugLog("-------------------------------------------------------------------------------------------------");
            _instance.debugLog("ASSET ITEM : " + item.name);
            _instance.debugLog("-------------------------------------------------------------------------------------------------");
            int level = 1;

            iterateAndPrint(item,level);
        }


        /// <summary>
        /// Logs one line per object with its active flag, local position, scale and Euler rotation,
        /// then recurses depth-first into each child with level raised by one.
        /// </summary>
        void iterateAndPrint(GameObject thisObj, int level)
        {
            string preString = "-";

            // Doubling the prefix on each pass makes its length 2 to the power of level: level 1
            // gives "--", level 2 gives four dashes, level 3 gives eight.
            for (int i = 0; i < level; i++)
                preString += preString;

            _instance.debugLog(preString + " " + thisObj.name + "(" + thisObj.activeSelf.ToString() +") - " + thisObj.transform.localPosition.ToString() + " / " + thisObj.transform.localScale.ToString() + " / " + thisObj.transform.localRotation.eulerAngles.ToString());

            for (int i = 0; i < thisObj.transform.childCount; i++)
                iterateAndPrint(thisObj.transform.GetChild(i).gameObject, level + 1);
        }


        /// <summary>
        /// Each node, not just the first, prints its own header and footer around its name and its
        /// children, so the nested marker lines show the depth.
        /// </summary>
        public void printChildren(Transform child)
        {
            prnt("------- PD.printChildren ------------------------------------------");
            prnt(child.name);
            for (int i = 0; i < child.childCount; i++)
            {
                printChildren(child.GetChild(i));
            }
            prnt("------- PD.printChildren ------------------------------------------");
        }


        public void printAliveObjects()
        {
            List<string> list = new List<string>();

            list.Add("------- PD.printAliveObjects ------------------------------------------");
            // Unity returns only active objects here, so inactive ones are left out of the dump.
            GameObject[] objects = GameObject.FindObjectsOfType<GameObject>();

            foreach (GameObject item in objects)
            {
                list.Add(item.name);
            }
            list.Add("------- PD.printAliveObjects END --------------------------------------");

            prnt(list);
        }



        private void checkDir()
        {
            // Check if folder exists. Create if it does not
            if (!Directory.Exists(FolderPath))
                Directory.CreateDirectory(FolderPath);
        }


        /// <summary>
        /// Ordinal, case-sensitive match against the lowercase keys: "mc_fieldmaster loaded" gets
        /// four spaces, while "MC_FieldMaster loaded" matches nothing and is written without an
        /// indent. The first matching key wins; overlapping keys such as mc_fieldlist and
        /// mc_fieldlist_editunit share one indent, so which one matches makes no difference.
        /// </summary>
        private string UpdateWithIndentation(string msg)
        {
            foreach (KeyValuePair<string,string> IndentSet in IndentDict)
            {
                if (msg.Contains(IndentSet.Key))
                {
                    return IndentSet.Value + msg;
                }
            }
            return msg;
        }


        private Dictionary<string, string> IndentDict;
        /// <summary>
        /// Four indent levels: no indent for the top-level names, then four, eight and twelve
        /// spaces for deeper ones.
        /// </summary>
        private void SetupIndentations()
        {
            IndentDict = new Dictionary<string, string>();
            IndentDict["mcsaveload"]                    = "";
            IndentDict["mc_serializer"]                 = "";
            IndentDict["mcassetpicker"]                 = "";
            IndentDict["mcmodelviewer"]                 = "";
            IndentDict["mccreator"]                     = "";
            IndentDict["mcdatahandler"]                 = "";

            IndentDict["mc_serializedfaction"]          = "    ";
            IndentDict["mc_serializedunitblueprint"]    = "    ";
            IndentDict["mc_unitmaster"]                 = "    ";
            IndentDict["mc_factionmaster"]              = "    ";
            IndentDict["mc_fieldmaster"]                = "    ";

            IndentDict["mc_unitholder"]                 = "        ";
            IndentDict["mc_factionholder"]              = "        ";
            IndentDict["mc_fieldlist"]                  = "        ";
            IndentDict["mc_fieldlist_editunit"]         = "        ";
            IndentDict["mc_fieldlist_editfaction"]      = "        ";

            IndentDict["mc_fieldedit"]                  = "            ";
            IndentDict["mc_fieldplain"]                 = "            ";
        }


        /// <summary>
        /// All three paths come from MCInit, so MCInit._instance must already be set up before
        /// Init(true) is called.
        /// </summary>
        private void SetupPaths()
        {
            FolderPath = MCInit._instance.Path_DebugDir;
            DebugPath  = MCInit._instance.Path_DebugLogFile;
            DumpPath   = MCInit._instance.Path_DebugDumpFile;
        }
    }
}
