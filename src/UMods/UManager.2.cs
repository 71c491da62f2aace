/*
 * Holds a static MasterObject and a bundle field; Init only writes a log line.
 */
using GarneNo;
using UnityEngine;

namespace UMods
{
    public class UManager
    {
        public static GameObject MasterObject { get; private set; }
        AssetBundle CreatorBundle;

        public void Init(Landfall.TABS.LandfallUnitDatabase db)
        {
            UnityEngine.Debug.Log("SAMPLE UNIT CREATOR UML INIT.....................");
        }
    }
}
