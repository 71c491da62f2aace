/*
 * Shows a preview of the creator's active asset, which can be a spawned unit, an instantiated
 * weapon, prop or projectile, or a faction icon, and points the preview camera at it.
 * RefreshDisplay and StartDisplay clear the previous preview and then choose Display_Unit,
 * Display_Fac or Display_Model from the controller's current mode. The unit and model paths keep
 * the spawned objects in DisplayModel_SpawnedList and call DisplayModel_SetupCamAndScript, which
 * measures the visible renderer bounds and drives the CamLerper. Init has to run before any
 * display call, because it looks up the image and the name text and creates camLerper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Landfall.TABS;
using GarneNo.Database;
using GarneNo.Fields;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
	public class MCModelViewer : MonoBehaviour
	{
        /// <summary>
        /// Built through the private constructor, so it is not attached to any GameObject. The
        /// coroutines are started on camLerper instead.
        /// </summary>
        public static readonly MCModelViewer _instance = new MCModelViewer();

        public GameObject ModelCam;
        public GameObject SpawnPoint;
        private GameObject DisplayImage;
        public List<GameObject> DisplayModel_SpawnedList;
        public DisplayItemType displayItemType;
        public Text ModelNameText;
        /// <summary>
        /// Set to !success by RefreshDisplay. It stays true when the mode name matches none of the
        /// keywords. StartDisplay never changes it.
        /// </summary>
        public bool REFRESHFAIL = true;
        public enum DisplayItemType
        {
            UNIT,
            MODEL,
            FAC
        }

        private MCModelViewer()
        {

        }

        private CamLerper camLerper;

        /// <summary>
        /// Midpoint of the two corners. For example, min (-1,0,-1) and max (1,2,1) give (0,1,0).
        /// Adding Vector3.zero has no effect.
        /// </summary>
        private Vector3 GetCenterPos(Vector3 min, Vector3 max)
        {
            return (Vector3.zero + min + max) / 2f;
        }

        /// <summary>
        /// Projectiles are turned to face +Z, and every other asset type faces -Z.
        /// </summary>
        private Quaternion GetLookRot(AssetType assetType)
        {
            if (assetType == AssetType.PROJECTILE)
            {
                return Quaternion.LookRotation(new Vector3(0f, 0f, 1f), Vector3.up);
            }

            return Quaternion.LookRotation(new Vector3(0f, 0f, -1f), Vector3.up);
        }

        public void FrameArea(Vector3 centre, Vector3 size)
        {
            if (camLerper != null)
                camLerper.DoLerp(centre, size);
        }

        /// <summary>
        /// Merges the world bounds of enabled mesh and skinned-mesh renderers under active objects.
        /// GetComponentsInChildren(false) leaves out inactive children. Boxes with NaN centres,
        /// with extent length over 60 or under 0.0001 are skipped. If nothing qualifies, it returns
        /// false and result stays default.
        /// </summary>
        private bool VisibleBounds(out Bounds result)
        {
            result = default(Bounds);
            bool found = false;
            foreach (GameObject go in DisplayModel_SpawnedList)
            {
                if (go == null) continue;
                foreach (Renderer r in go.GetComponentsInChildren<Renderer>(false))
                {
                    if (!r.enabled || !r.gameObject.activeInHierarchy) continue;
                    if (!(r is MeshRenderer) && !(r is SkinnedMeshRenderer)) continue; // skip trails/particles
                    Bounds b = r.bounds;
                    if (float.IsNaN(b.center.x)) continue;
                    if (b.extents.magnitude > 60f) continue; // ignore map/terrain-scale geometry
                    if (b.extents.magnitude < 0.0001f) continue; // ignore zero-size dummies
                    if (!found) { result = b; found = true; }
                    else result.Encapsulate(b);
                }
            }
            return found;
        }

        /// <summary>Public access to the spawned preview's visible bounds.</summary>
        public bool TryGetVisibleBounds(out Bounds result)
        {
            return VisibleBounds(out result);
        }

        public void DisplayModel_SetupCamAndScript()
        {
            // With false, DisableScripts returns at once, so the spawned scripts stay enabled.
            DisableScripts(false);
            object active = MCCreatorController._instance.ActiveAsset;
            // Reference comparison with the previously framed asset. It decides between a smooth
            // refit and a snap.
            bool sameAsset = active != null && active == lastFramedAsset;
            lastFramedAsset = active;

            Bounds bounds;
            if (!VisibleBounds(out bounds))
                bounds = new Bounds(new Vector3(0f, 1f, 0f), new Vector3(1f, 2f, 1f)); // fallback box

            Vector3 focus = bounds.center;
            if (displayItemType == DisplayItemType.MODEL && DisplayModel_SpawnedList.Count > 0)
            {
                // Moves the first spawned object so that the bounds are centred on x and z and
                // their bottom sits at y 0, or at y 0.5 if the model is under 1 tall. Example:
                // centre (2,0.3,1), min.y 0.1 and size.y 0.4 give the offset (-2,0.4,-1). The
                // focus is shifted by the same amount to stay on the model.
                Vector3 dispOffsetPos = new Vector3(0f - bounds.center.x,
                    0f - bounds.min.y + (bounds.size.y < 1f ? 0.5f : 0f), 0f - bounds.center.z);
                DisplayModel_SpawnedList[0].transform.position += dispOffsetPos;
                focus += dispOffsetPos;
            }

            camLerper.DoLerp(focus, bounds.size, sameAsset);
            if (!sameAsset) camLerper.Snap(); // new asset: evaluate the fit once now
            // Cancels any RefitLater still running from an earlier preview before a new one
            // starts.
            camLerper.StopAllCoroutines();
            camLerper.StartCoroutine(RefitLater());
        }

        // Child renderers often come up a beat after the root Spawn,
        // so refit a couple of times.
        private IEnumerator RefitLater()
        {
            // Refits after 0.1 s and again 0.5 s later, in real time, so timeScale does not affect
            // it. It stops early if the preview is empty or a test is running. Each refit passes
            // true, so the camera lerps instead of snapping.
            for (int i = 0; i < 2; i++)
            {
                yield return new WaitForSecondsRealtime(i == 0 ? 0.1f : 0.5f);
                if (DisplayModel_SpawnedList == null || DisplayModel_SpawnedList.Count == 0 ||
                    (MC_EditorTools.Instance != null && MC_EditorTools.Instance.IsTesting))
                    yield break;
                Bounds later;
                if (VisibleBounds(out later))
                    camLerper.DoLerp(later.center, later.size, true);
            }
        }

        /// <summary>Back to the default framing.</summary>
        public void ResetView()
        {
            if (camLerper != null) camLerper.ResetView();
        }

        /// <summary>Orbit the preview model.</summary>
        public void OrbitView(float dYaw, float dPitch)
        {
            if (camLerper != null) camLerper.Orbit(dYaw, dPitch);
        }

        /// <summary>Zoom the preview camera.</summary>
        public void ZoomView(float wheel)
        {
            if (camLerper != null) camLerper.Zoom(wheel);
        }

        /// <summary>Pan the framed area.</summary>
        public void PanView(Vector2 delta)
        {
            if (camLerper != null) camLerper.Pan(delta);
        }

        public void ClearDisplay()
        {
            // Destroys every spawned preview object and empties the list. The faction image is
            // also hidden, so DisplayImage must already be set by Init.
            if(DisplayModel_SpawnedList != null)
            {
                foreach(GameObject spawned in DisplayModel_SpawnedList)
                {
                    if (spawned != null) UnityEngine.Object.Destroy(spawned);
                }
                DisplayModel_SpawnedList.Clear();
            }
            DisplayImage.SetActive(false);
            return;
        }

        private void DisableScripts(bool areYouSure = true)
        {
            // Only a true argument disables every MonoBehaviour under each spawned object.
            if (!areYouSure) return;
            foreach (GameObject displayModel_Spawned in DisplayModel_SpawnedList)
            {
                foreach (MonoBehaviour monoBehaviour in displayModel_Spawned.GetComponentsInChildren<MonoBehaviour>())
                {
                    monoBehaviour.enabled = false;
                }
            }
        }

        public void RefreshDisplay()
        {
            // Stops a running test first, because the clear below destroys the preview objects.
            if (MC_EditorTools.Instance != null && MC_EditorTools.Instance.IsTesting)
                MC_EditorTools.Instance.StopTest(false);  // tear down the test squad before rebuilding
            ClearDisplay();
            bool success = false;
            // The checks run one after another and are not exclusive. If a mode name contains
            // several keywords, the last matching branch decides success.
            if (Enum.GetName(typeof(ModeType), MCCreatorController._instance.CurrentMode).Contains("UNIT"))
            {
                success = Display_Unit();
            }
            if (Enum.GetName(typeof(ModeType), MCCreatorController._instance.CurrentMode).Contains("FACTION"))
            {
                success = Display_Fac();
            }
            if (Enum.GetName(typeof(ModeType), MCCreatorController._instance.CurrentMode).Contains("WEAPON"))
            {
                success = Display_Model(AssetType.WEAPON);
            }
            if (Enum.GetName(typeof(ModeType), MCCreatorController._instance.CurrentMode).Contains("PROP"))
            {
                success = Display_Model(AssetType.PROP);
            }
            if (Enum.GetName(typeof(ModeType), MCCreatorController._instance.CurrentMode).Contains("PROJECTILE"))
            {
                success = Display_Model(AssetType.PROJECTILE);
            }
            this.REFRESHFAIL = !success;
        }

        public bool Display_Fac()
        {
            // A direct cast, so an active asset that is not a Faction throws here. The image and
            // its first child get the same sprite.
            Faction fac = (Faction)MCCreatorController._instance.ActiveAsset;
            ModelNameText.text = MC_Names.Pretty(fac.name);
            DisplayImage.SetActive(true);
            DisplayImage.GetComponent<Image>().sprite = fac.Entity.SpriteIcon;
            DisplayImage.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = fac.Entity.SpriteIcon;
            displayItemType = DisplayItemType.FAC;
            return true;
        }

        public bool Display_Unit()
        {
            UnitBlueprint unit = MCCreatorController._instance.ActiveAsset as UnitBlueprint;

            // When ActiveAsset is not a UnitBlueprint, the unit is looked up by the id selected in
            // the field editor. If the lookup fails or throws, the name text shows "Unit not
            // found" and the method returns false.
            if (unit == null)
            {
                // restore user content in case our calls to the unit pool ask for it
                try
                {
                    MC_Compat.RestoreUserContent();

                    if (MC_FieldMaster._instance != null)
                    {
                        // get unit and load data
                        DatabaseID guid = MC_FieldMaster._instance.CurrentlySelectedAssetID;
                        unit = MC_DatabaseMaster._instance.GetItemByGUID(MC_FieldMaster._instance.CurrentlySelectedAssetID, AssetType.UNIT) as UnitBlueprint;
                    }
                }
                catch (Exception e)
                { Debug.LogWarning("UC++ : could not find the selected unit: " + e.Message); }

                if (unit == null)
                {
                    ModelNameText.text = "Unit not found";
                    return false;
                }

                // Stores the found unit, so later calls skip the lookup.
                MCCreatorController._instance.ActiveAsset = unit;
            }

            Unit unitScript = null;
            try
            {
                // Spawns at the origin on the preview team, facing -Z. The result becomes the new
                // spawned list.
                DisplayModel_SpawnedList = new List<GameObject>(unit.Spawn(new Vector3(0f, 0f, 0f), GetLookRot(AssetType.UNIT), MC_UnitEditorExtras.PreviewTeam, ref unitScript, 1f, false, true, 0, default(TFBGames.UnitPoolInfo?)));
            }
            catch (Exception e)
            {
                // A bad preview spawn must not abort the whole show. Show the name and carry on.
                Debug.LogWarning("UC++ : could not show " + unit.name + ": " + e.Message);
                ModelNameText.text = MC_Names.Pretty(unit.name) + " (could not display)";
                return false;
            }
            // Only frozen when Spawn handed back a Unit script.
            if (unitScript != null)
                unitScript.FreezeBody();  // keep the model standing still in the viewer

            displayItemType = DisplayItemType.UNIT;
            ModelNameText.text = MC_Names.Pretty(unit.name);
            DisplayModel_SetupCamAndScript();
            return true;
        }

        public bool Display_Model(AssetType assetType)
        {
            DisplayModel_SpawnedList = new List<GameObject>();
            DisplayModel_SpawnedList.Add(UnityEngine.Object.Instantiate((GameObject)MCCreatorController._instance.ActiveAsset, new Vector3(0f, 0f, 0f), GetLookRot(assetType)));
            Rigidbody[] rbs = DisplayModel_SpawnedList[0].GetComponentsInChildren<Rigidbody>();
            // Makes every rigidbody kinematic and turns gravity off, so the instantiated model
            // does not fall or move while it is viewed.
            foreach (Rigidbody rb in rbs)
            {
                rb.isKinematic = true;
                rb.useGravity = false;
            }



            // get clean name to display
            string actualName = DisplayModel_SpawnedList[0].name;
            // Cuts off the last parenthesised suffix, for example "Sword(Clone)" becomes "Sword".
            // The > 0 test keeps a name that starts with '(' whole.
            if (actualName.LastIndexOf('(') > 0)
            {
                actualName = actualName.Substring(0, actualName.LastIndexOf('('));
            }

            displayItemType = DisplayItemType.MODEL;
            ModelNameText.text = MC_Names.Pretty(actualName.Trim());
            DisplayModel_SetupCamAndScript();
            return true;
        }

        /// <summary>
        /// Unlike RefreshDisplay, this matches the exact HOME_ modes, ignores the results of the
        /// display calls, leaves REFRESHFAIL alone and does not stop a running test.
        /// </summary>
        public void StartDisplay()
        {
            if (MCCreator._instance.WelcomeOver)
            {
                MCCreator._instance.WelcomeScreen.SetActive(false);
                MCCreator._instance.MainScreen.SetActive(true);
            }
            this.ClearDisplay();

            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_UNITS)
            {
                Display_Unit();
            }
            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_FACTIONS)
            {
                Display_Fac();
            }
            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_WEAPONS)
            {
                Display_Model(AssetType.WEAPON);
            }
            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_PROPS)
            {
                Display_Model(AssetType.PROP);
            }
            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_PROJECTILES)
            {
                Display_Model(AssetType.PROJECTILE);
            }
        }

        public void Init()
        {
            // The image and name text are found by their paths under the creator canvas.
            DisplayImage = MCCreator._instance.CreatorCanvas.transform.Find("UnitCreator/Inner/ImageDisplay").gameObject;
            ModelCam = MCCreator._instance.SceneCam;
            SpawnPoint = MCCreator._instance.SpawnPoint;

            ModelNameText = MCCreator._instance.CreatorCanvas.transform.Find("UnitCreator/Inner/AssetName").gameObject.GetComponent<Text>();
            ModelNameText.text = "No Asset Loaded";

            // start up
            DisplayModel_SpawnedList = new List<GameObject>();
            DisplayImage.SetActive(false);

            // Adds the camera controller that all the framing and view methods use. Until this
            // runs, those methods do nothing, except DisplayModel_SetupCamAndScript, which calls
            // camLerper directly.
            camLerper = this.ModelCam.AddComponent<CamLerper>();
        }

		/// <summary>
		/// The last asset passed through DisplayModel_SetupCamAndScript. Framing the same asset
		/// again is detected through it and does not snap.
		/// </summary>
		private object lastFramedAsset;
	}
}
