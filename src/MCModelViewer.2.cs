/*
 * Shows the active creator asset in the preview area: units are spawned and frozen, weapons, props
 * and projectiles are instantiated as motionless copies, and factions appear only as their icon
 * sprite. RefreshDisplay and StartDisplay clear the previous preview and pick a display method
 * from MCCreatorController's CurrentMode, reading its ActiveAsset. For spawned objects the
 * combined bounds of their active renderers are computed, a single model is moved to stand centred
 * on the floor, and the CamLerper gets the centre and size to frame. Init has to run first, since
 * it finds the UI elements and adds the CamLerper used elsewhere.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
    public class MCModelViewer : MonoBehaviour
    {
        public static readonly MCModelViewer _instance = new MCModelViewer();
        public enum DisplayItemType { UNIT, MODEL, FAC }
        /// <summary>
        /// Added to the model camera by Init; every framing target goes through it.
        /// </summary>
        CamLerper camLerper;

        public GameObject ModelCam;
        public GameObject SpawnPoint;
        GameObject DisplayImage;
        /// <summary>
        /// Objects spawned for the current preview; ClearDisplay destroys and empties them before
        /// each new display.
        /// </summary>
        public List<GameObject> DisplayModel_SpawnedList;
        public DisplayItemType displayItemType;

        public Text ModelNameText;

        /// <summary>
        /// Set by RefreshDisplay to true when no display method matched the current mode.
        /// </summary>
        public bool REFRESHFAIL = true;




        private MCModelViewer() { }

        //// UTILITY
        Vector3 GetCenterPos(Vector3 min, Vector3 max) => (Vector3.zero + min + max) / 2;
        /// <summary>
        /// Projectiles are turned to face +Z and every other asset -Z.
        /// </summary>
        Quaternion GetLookRot(AssetType assetType)
        {
            if (assetType != AssetType.PROJECTILE)
                return Quaternion.LookRotation(new Vector3(0, 0, -1), Vector3.up);
            return Quaternion.LookRotation(new Vector3(0, 0, 1), Vector3.up);
        }


        /// <summary>
        /// Builds one axis-aligned box around every active renderer of the spawned objects,
        /// recentres a single model, then passes the box centre and size to the camera lerper.
        /// </summary>
        private void DisplayModel_SetupCamAndScript()
        {
            DisableScripts(false);

            Vector3 min = Vector3.zero;
            Vector3 max = Vector3.zero;

            int count = 0;
            foreach (GameObject displayItem_parent in DisplayModel_SpawnedList)
            {
                foreach (Renderer r in displayItem_parent.GetComponentsInChildren<Renderer>(false))
                {
                    if (r.gameObject.activeInHierarchy)
                    {

                        Vector3 center = r.bounds.center;
                        Vector3 min_ = r.bounds.min;
                        Vector3 max_ = r.bounds.max;


                        // The first active renderer seeds the box and later ones only widen it;
                        // with no active renderers the box stays at the origin with zero size.
                        if (count == 0)
                        {
                            min = min_;
                            max = max_;
                        }

                        else
                        {
                            if (min_.x < min.x) min.x = min_.x;
                            if (min_.y < min.y) min.y = min_.y;
                            if (min_.z < min.z) min.z = min_.z;

                            if (max_.x > max.x) max.x = max_.x;
                            if (max_.y > max.y) max.y = max_.y;
                            if (max_.z > max.z) max.z = max_.z;
                        }
                        count++;
                    }
                }
            }

            Vector3 center_all = GetCenterPos(min, max);
            float sizeX = Mathf.Abs(max.x - min.x);
            float sizeY = Mathf.Abs(max.y - min.y);
            float sizeZ = Mathf.Abs(max.z - min.z);

            // Models move so the box is centred on x and z with its bottom at y = 0. Example:
            // bounds (1,2,3) to (3,4,5) give centre (2,3,4), half height 1 and floor 2, so the
            // model goes to (-2,-2,-4) and the framing centre becomes (0,1,0).
            if (displayItemType == DisplayItemType.MODEL)
            {
                Vector3 newDisplayModelPos = Vector3.zero;
                float modelVerticalHalfExtent = sizeY / 2f;
                float modelFloorPos = center_all.y - modelVerticalHalfExtent;
                newDisplayModelPos.x -= center_all.x;
                newDisplayModelPos.y -= modelFloorPos;
                newDisplayModelPos.z -= center_all.z;

                center_all.x = 0;
                center_all.y -= modelFloorPos;
                center_all.z = 0;
                // Models under one unit tall are raised a further 0.5 along with the framing
                // centre; a 0.4-tall model has half extent 0.2 and is lifted.
                if (modelVerticalHalfExtent < 0.5f)
                {
                    newDisplayModelPos.y += 0.5f;
                    center_all.y += 0.5f;
                }

                // Display_Model spawns one object at the origin, so the offset from its bounds can
                // be set as its absolute position.
                DisplayModel_SpawnedList[0].transform.position = newDisplayModelPos;
            }

            // Units and models alike are framed here, units where they spawned.
            camLerper.DoLerp(center_all, new Vector3(sizeX, sizeY, sizeZ));
        }

        private void ClearDisplay()
        {
            if (DisplayModel_SpawnedList != null)
            {
                foreach (GameObject g in DisplayModel_SpawnedList)
                {
                    if (g != null) GameObject.Destroy(g);
                }

                DisplayModel_SpawnedList.Clear();
            }

            // The faction sprite is hidden on every clear; only Display_Fac turns it back on.
            DisplayImage.SetActive(false);
        }

        private void DisableScripts(bool areYouSure = true)
        {
            if (areYouSure)
            {
                foreach (GameObject displayItem in DisplayModel_SpawnedList)
                {
                    MonoBehaviour[] mbs = displayItem.GetComponentsInChildren<MonoBehaviour>();
                    foreach (MonoBehaviour mb in mbs) mb.enabled = false;
                }
            }
        }

        // Main Public
        public void RefreshDisplay()
        {
            ClearDisplay();
            bool modelPass = false;
            // Mode names are matched by substring, so any mode containing a type's name gets that
            // display; if several match, the last result is kept.
            if (Enum.GetName(typeof(ModeType), MCCreatorController._instance.CurrentMode).Contains("UNIT")) modelPass = Display_Unit();
            if (Enum.GetName(typeof(ModeType), MCCreatorController._instance.CurrentMode).Contains("FACTION")) modelPass = Display_Fac();
            if (Enum.GetName(typeof(ModeType), MCCreatorController._instance.CurrentMode).Contains("WEAPON")) modelPass = Display_Model(AssetType.WEAPON);
            if (Enum.GetName(typeof(ModeType), MCCreatorController._instance.CurrentMode).Contains("PROP")) modelPass = Display_Model(AssetType.PROP);
            if (Enum.GetName(typeof(ModeType), MCCreatorController._instance.CurrentMode).Contains("PROJECTILE")) modelPass = Display_Model(AssetType.PROJECTILE);

            // Every display method returns true, so REFRESHFAIL is true only when no name matched.
            REFRESHFAIL = !modelPass;
        }

        /// <summary>
        /// Factions have no model: the name and icon sprite, set on the image and its first child,
        /// are all that is shown, and the camera is not moved.
        /// </summary>
        public bool Display_Fac()
        {
            Faction facton = ((Faction)MCCreatorController._instance.ActiveAsset);
            ModelNameText.text = facton.name;

            // Sprite
            DisplayImage.SetActive(true);
            DisplayImage.GetComponent<Image>().sprite = facton.Entity.SpriteIcon;
            DisplayImage.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = facton.Entity.SpriteIcon;

            displayItemType = DisplayItemType.FAC;
            return true;
        }

        public bool Display_Unit()
        {
            Unit spawnedUnit;

            UnitBlueprint unitbp = (UnitBlueprint)MCCreatorController._instance.ActiveAsset;
            // The unit is spawned at the origin on Team.Blue facing -Z, and every returned object
            // is kept for clearing and framing.
            DisplayModel_SpawnedList = new List<GameObject>(unitbp.Spawn(Vector3.zero, GetLookRot(AssetType.UNIT), Team.Blue, out spawnedUnit, 1f, false, true, 0));

            // spawnedUnit - handle our unit
            if (spawnedUnit != null)
                spawnedUnit.FreezeBody();

            displayItemType = DisplayItemType.UNIT;
            
            ModelNameText.text = unitbp.name;

            DisplayModel_SetupCamAndScript();

            return true;
        }

        public bool Display_Model(AssetType assetType)
        {
            DisplayModel_SpawnedList = new List<GameObject>();
            DisplayModel_SpawnedList.Add(GameObject.Instantiate((GameObject)MCCreatorController._instance.ActiveAsset, Vector3.zero, GetLookRot(assetType)));

            // Kinematic rigidbodies without gravity keep physics from moving the copy while it is
            // shown.
            foreach (Rigidbody r in DisplayModel_SpawnedList[0].GetComponentsInChildren<Rigidbody>())
            {
                r.isKinematic = true;
                r.useGravity = false;
            }

            // Unity appends "(Clone)" to instantiated names; cutting at the last '(' turns
            // "Sword(Clone)" into "Sword", while a '(' at index 0 is left alone.
            string name = DisplayModel_SpawnedList[0].name;
            if (name.LastIndexOf('(') > 0)
                name = name.Substring(0, name.LastIndexOf('('));

            displayItemType = DisplayItemType.MODEL;
            ModelNameText.text = name;
            DisplayModel_SetupCamAndScript();

            return true;
        }



        /// <summary>
        /// Shows the main screen once the welcome is over and displays the item only for the five
        /// home modes, matched exactly; REFRESHFAIL is left unchanged here.
        /// </summary>
        public void StartDisplay()
        {
            if (MCCreator._instance.WelcomeOver)
            {
                MCCreator._instance.WelcomeScreen.SetActive(false);
                MCCreator._instance.MainScreen.SetActive(true);
            }

            ClearDisplay();
            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_UNITS) Display_Unit();
            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_FACTIONS) Display_Fac();
            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_WEAPONS) Display_Model(AssetType.WEAPON);
            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_PROPS) Display_Model(AssetType.PROP);
            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_PROJECTILES) Display_Model(AssetType.PROJECTILE);
        }

        public void Init()
        {
            // Display image and name text are found by their paths under the creator canvas.
            DisplayImage = MCCreator._instance.CreatorCanvas.transform.Find("UnitCreator/Inner/ImageDisplay").gameObject;
            ModelCam = MCCreator._instance.SceneCam;
            SpawnPoint = MCCreator._instance.SpawnPoint;

            ModelNameText = MCCreator._instance.CreatorCanvas.transform.Find("UnitCreator/Inner/AssetName").gameObject.GetComponent<Text>();
            ModelNameText.text = "No Asset Loaded";

            DisplayModel_SpawnedList = new List<GameObject>();
            DisplayImage.SetActive(false);
            // camLerper only exists after this call, so framing depends on Init having run.
            camLerper = ModelCam.AddComponent<CamLerper>();
        }
    }
}
