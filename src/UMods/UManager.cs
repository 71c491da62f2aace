/*
 * Init only writes one line to the Unity log. MasterObject is static and can be set only from
 * inside this class.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using Landfall.TABS;
using Landfall.Modding;

namespace UMods
{
    public class UManager
    {
        AssetBundle CreatorBundle;

        public static GameObject MasterObject { get; private set; }

        public void Init(LandfallUnitDatabase db)
        {
            Debug.Log("CONTOSO UNIT CREATOR UML INIT.....................");
        }
    }
}
