/*
 * Edits unit blueprints for a unit editor: InitFields builds the tree of UI groups and field keys,
 * DataFromAsset reads the current value for a key, and DataToAsset writes an edited value back.
 * Both dispatch on the key string and on list indices. A suffix after a colon (such as ":Prop",
 * ":Rider" or ":LeftWeapon") selects which sub-object the value belongs to. The unit base, weapons
 * and props are cloned through the database master so each blueprint owns its own copies, and
 * ReplaceAsset, UpdateList and DestroyAllSubAssets destroy those copies when they are swapped out.
 * Riders sit in a private field reached by reflection, and each rider index is paired with the
 * MountPos of the same index under the unit base.
 */
using GarneNo.Assets;
using GarneNo.Database;
using GarneNo.Fields;
using System;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Tags;
using Landfall.TABS.AI.Components.Modifiers;
using System.Reflection;

namespace GarneNo.Assets
{
    /// <summary>
    /// Holds no state of its own; every method works only on the UnitBlueprint it is given or
    /// fetches from the database and field masters, so calls can come in any order once a blueprint
    /// exists.
    /// </summary>
    public class MC_AssetHandler_Unit
    {
        /// <summary>
        /// Shared instance, created when the type is first initialized.
        /// </summary>
        public static readonly MC_AssetHandler_Unit _instance = new MC_AssetHandler_Unit();

        /// <summary>
        /// Replaces the unit base, both weapons and every prop on the blueprint with fresh clones
        /// made by the database master, so edits to this blueprint never reach the objects it was
        /// copied from. The blueprint is changed in place and the same reference is returned.
        /// Combat moves and riders are not cloned, so they still point at the same objects as
        /// before. Each sub-asset is cloned under its own AssetType, which must match the type
        /// DestroyAllSubAssets later uses to destroy it.
        /// </summary>
        public UnitBlueprint CloneAllSubAssets(UnitBlueprint bp)
        {
            if (MCCreatorController._instance.DebugMode) UnityEngine.Debug.Log("CLONING UNIT SUBASSET - UnitBase..");
            // A null base is left null rather than cloned; the weapons below follow the same rule.
            if (bp.UnitBase != null) bp.UnitBase = (UnityEngine.GameObject)MC_DatabaseMaster._instance.CloneItemGameObject(bp.UnitBase, AssetType.UNITBASE);
            if (MCCreatorController._instance.DebugMode) UnityEngine.Debug.Log("CLONING UNIT SUBASSET - LeftWeapon..");
            if (bp.LeftWeapon != null) bp.LeftWeapon = MC_DatabaseMaster._instance.CloneItemGameObject(bp.LeftWeapon, AssetType.WEAPON);
            if (MCCreatorController._instance.DebugMode) UnityEngine.Debug.Log("CLONING UNIT SUBASSET - RightWeapon..");
            if (bp.RightWeapon != null) bp.RightWeapon = MC_DatabaseMaster._instance.CloneItemGameObject(bp.RightWeapon, AssetType.WEAPON);

            if (MCCreatorController._instance.DebugMode) UnityEngine.Debug.Log("CLONING UNIT SUBASSET PROPS..");
            // A null or empty prop array is left as it is, so a unit without props keeps a null
            // array rather than gaining an empty one.
            if (bp.m_props != null && bp.m_props.Length != 0)
            {
                // A new array is built instead of overwriting elements, and it keeps the same
                // length and order as the old one, so prop index i still lines up with m_propData
                // entry i.
                List<UnityEngine.GameObject> newList = new List<UnityEngine.GameObject>();
                foreach (UnityEngine.GameObject go in bp.m_props)
                {
                    if (MCCreatorController._instance.DebugMode) UnityEngine.Debug.Log("CLONING UNIT SUBASSET - Prop: " + go.name);
                    newList.Add(MC_DatabaseMaster._instance.CloneItemGameObject(go, AssetType.PROP));
                }
                bp.m_props = newList.ToArray();
            }                
            if (MCCreatorController._instance.DebugMode) UnityEngine.Debug.Log("CLONING UNIT SUBASSETS DONE.");
            
            return bp;
        }

        /// <summary>
        /// Looks the blueprint up by its database ID and destroys the same set of sub-assets that
        /// CloneAllSubAssets clones: unit base, left and right weapon, and every prop. Combat moves
        /// and riders are left alone. The blueprint's own references are not cleared, so it must
        /// not be used afterwards as if its sub-assets still existed.
        /// </summary>
        public void DestroyAllSubAssets(DatabaseID oldAssetID)
        {
            UnitBlueprint unitBlueprint = (UnitBlueprint)MC_DatabaseMaster._instance.GetItemByGUID(oldAssetID, AssetType.UNIT);
            if (unitBlueprint.UnitBase != null) MC_DatabaseMaster._instance.DestroyItem(unitBlueprint.UnitBase, AssetType.UNITBASE);
            if (unitBlueprint.LeftWeapon != null) MC_DatabaseMaster._instance.DestroyItem(unitBlueprint.LeftWeapon, AssetType.WEAPON);
            if (unitBlueprint.RightWeapon != null) MC_DatabaseMaster._instance.DestroyItem(unitBlueprint.RightWeapon, AssetType.WEAPON);
            // Null entries inside the prop array are still passed to DestroyItem; only a null
            // array is skipped.
            if(unitBlueprint.m_props != null) for (int i = 0; i < unitBlueprint.m_props.Length; i++) MC_DatabaseMaster._instance.DestroyItem(unitBlueprint.m_props[i], AssetType.PROP);
        }

        public MC_UIGroup InitFields()
        {
            UnitBlueprint unit = (UnitBlueprint)MC_FieldMaster._instance.FieldHolderList[ModeType.EDIT_UNIT].AssetItem;

            // Root of the editor tree. Every key registered below must have a matching branch in
            // DataFromAsset and DataToAsset, or reads fall through to the "ParamNotFound" sentinel
            // and writes return false.
            MC_UIGroup ROOT = new MC_UIGroup("ROOT", "EDIT UNIT", false, false);

            #region Unit Main
            // Several keys here (sizeMultiplier, health and so on) have no branch in DataFromAsset
            // or DataToAsset, so those two methods return "ParamNotFound" and false for them.
            MC_UIGroup unitMain = ROOT.AddGroup("Unit Main", "Unit Main");
            unitMain.AddData(UI_FieldType.SPACER, "", "", AssetType.UNIT);
            unitMain.AddData(UI_FieldType.EDITTEXT, "Name", "Unit Name", AssetType.UNIT);
            unitMain.AddData(UI_FieldType.SPRITE, "SpriteIcon", "Icon", AssetType.UNIT);
            unitMain.AddData(UI_FieldType.FLOAT, "sizeMultiplier", "Unit Size", AssetType.UNIT);
            unitMain.AddData(UI_FieldType.FLOAT, "minSizeRandom", "Unit MinRandomSize", AssetType.UNIT);
            unitMain.AddData(UI_FieldType.FLOAT, "maxSizeRandom", "Unit MaxRandomSize", AssetType.UNIT);
            unitMain.AddData(UI_FieldType.FLOAT, "massMultiplier", "Unit Weight", AssetType.UNIT);
            unitMain.AddData(UI_FieldType.FLOAT, "health", "Unit Health", AssetType.UNIT);
            #endregion

            #region Unit Base
            MC_UIGroup unitBase = ROOT.AddGroup("UnitBase", "Unit Base", false);
            // The LISTITEM value for the unit base is a database ID. DataFromAsset returns the ID
            // of the current base, and writing it goes through ReplaceAsset, which can also add or
            // clear the weapons.
            unitBase.AddData(UI_FieldType.LISTITEM, "UnitBase", "Unit Base", AssetType.UNITBASE, true, false);
            // The list is sized by the "Materials:UnitBase" key, which returns a material count.
            // Each entry uses "Material:UnitBase", and its listIndex is the material slot.
            unitBase.AddList("Materials:UnitBase", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "Material:UnitBase", "Material", false, AssetType.MATERIAL, true));
            #endregion

            #region Googly Eyes
            MC_UIGroup googlyEyes = ROOT.AddGroup("GooglyEyes", "Googly Eyes", false);
            // Eye offset and size are read from the first child of the EyeSpawner's eye object,
            // but written to every child, so all the eyes share one value after an edit.
            googlyEyes.AddData(UI_FieldType.VECTOR3, "EyeOffset", "Eyes Offset", AssetType.UNIT);
            googlyEyes.AddData(UI_FieldType.VECTOR3, "EyeSize", "Eyes Sizing", AssetType.UNIT);
            googlyEyes.AddList("Materials:GooglyEyes", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "Material:GooglyEyes", "Material", false, AssetType.MATERIAL, true));
            #endregion

            #region Chubbyness
            MC_UIGroup chubby = ROOT.AddGroup("Chubbyness", "Chubbyness", false);
            // Each BodySize key is read from the left-side part in DataHandler and written to both
            // sides in DataHandler and UnitRig. The suffix after the colon picks the body part.
            chubby.AddData(UI_FieldType.VECTOR3, "BodySize:Head", "Head", AssetType.UNIT);
            chubby.AddData(UI_FieldType.VECTOR3, "BodySize:Chest", "Chest", AssetType.UNIT);
            chubby.AddData(UI_FieldType.VECTOR3, "BodySize:Hips", "Hips", AssetType.UNIT);
            chubby.AddData(UI_FieldType.VECTOR3, "BodySize:UpperLeg", "UpperLeg", AssetType.UNIT);
            chubby.AddData(UI_FieldType.VECTOR3, "BodySize:LowerLeg", "LowerLeg", AssetType.UNIT);
            chubby.AddData(UI_FieldType.VECTOR3, "BodySize:UpperArm", "UpperArm", AssetType.UNIT);
            chubby.AddData(UI_FieldType.VECTOR3, "BodySize:ForeArm", "ForeArm", AssetType.UNIT);
            #endregion

            #region Combat Main
            MC_UIGroup combatMain = ROOT.AddGroup("Combat Main", "Combat Main");
            // Key kept exactly as spelled, because the field is matched by this string.
            combatMain.AddData(UI_FieldType.BOOL, "holdinigWithTwoHands", "Hold With Two Hands", AssetType.UNIT);

            combatMain.AddData(UI_FieldType.FLOAT, "weaponSeparation", "Hands Distance Apart", AssetType.UNIT);
            combatMain.AddData(UI_FieldType.FLOAT, "_attackSpeedMultiplier", "AttackSpeedMultiplier", AssetType.UNIT);
            combatMain.AddData(UI_FieldType.FLOAT, "_damageMultiplaier", "DamageMultiplier", AssetType.UNIT);
            // The four names after the colon are in the same order as the indices
            // GetTargetingComponent returns and SetTargetingComponent accepts, so reordering them
            // means changing both methods together.
            combatMain.AddData(UI_FieldType.DROPDOWN, "TargetingComponent", "TargetingComponent:EnemyLeastWeightTargeting/FindNearestFriendTargeting/FriendlyHighestPriceTargeting/FriendlyLeastHealthTargeting", AssetType.UNIT);

            #region Left Weapon
            // Nested under Combat Main. The ":LeftWeapon" suffix on these keys routes reads and
            // writes to the left weapon object, and the right weapon group below mirrors it with
            // ":RightWeapon".
            MC_UIGroup leftWeapon = combatMain.AddGroup("LeftWeapon", "Left Weapon", false);
            // Changing the weapon goes through ReplaceAsset, whose behavior depends on whether the
            // current unit base has a HoldingHandler or a MultipleWeaponHandler.
            leftWeapon.AddData(UI_FieldType.LISTITEM, "LeftWeapon", "Left Weapon", AssetType.WEAPON, true);
            leftWeapon.AddData(UI_FieldType.VECTOR3, "PositionOffset:LeftWeapon", "PositionOffset", AssetType.UNIT);
            leftWeapon.AddData(UI_FieldType.VECTOR3, "Rotation:LeftWeapon", "Rotation", AssetType.UNIT);
            leftWeapon.AddData(UI_FieldType.VECTOR3, "Scale:LeftWeapon", "Scale", AssetType.UNIT);
            #endregion

            #region Right Weapon
            MC_UIGroup rightWeapon = combatMain.AddGroup("RightWeapon", "Right Weapon", false);
            rightWeapon.AddData(UI_FieldType.LISTITEM, "RightWeapon", "Right Weapon", AssetType.WEAPON, true);
            rightWeapon.AddData(UI_FieldType.VECTOR3, "PositionOffset:RightWeapon", "PositionOffset", AssetType.UNIT);
            rightWeapon.AddData(UI_FieldType.VECTOR3, "Rotation:RightWeapon", "Rotation", AssetType.UNIT);
            rightWeapon.AddData(UI_FieldType.VECTOR3, "Scale:RightWeapon", "Scale", AssetType.UNIT);
            #endregion
            #endregion

            #region Unit Movement
            MC_UIGroup unitMovement = ROOT.AddGroup("Unit Movement", "Unit Movement", false);
            // Reflects only the type of the first movement component; writing it replaces the
            // whole MovementComponents list with a single entry.
            unitMovement.AddData(UI_FieldType.BOOL, "IsRangedUnit", "IsRangedUnit", AssetType.UNIT);

            // Writing this also derives animationMultiplier and stepMultiplier in
            // SetMovementSpeed, but no DataFromAsset branch reads it back.
            unitMovement.AddData(UI_FieldType.FLOAT, "movementSpeedMuiltiplier", "MovementSpeedMultiplier", AssetType.UNIT);
            unitMovement.AddData(UI_FieldType.FLOAT, "balanceMultiplier", "BalanceMultiplier", AssetType.UNIT);
            unitMovement.AddData(UI_FieldType.FLOAT, "balanceForceMultiplier", "BalanceForceMultiplier", AssetType.UNIT);
            unitMovement.AddData(UI_FieldType.FLOAT, "ArmLimitMultiplier", "ArmLimitMultiplier", AssetType.UNIT);
            unitMovement.AddData(UI_FieldType.FLOAT, "neckLimitMultiplier", "NeckLimitMultiplier", AssetType.UNIT);
            unitMovement.AddData(UI_FieldType.FLOAT, "dragMultiplier", "DragMultiplier", AssetType.UNIT);
            unitMovement.AddData(UI_FieldType.FLOAT, "turnSpeed", "TurnSpeed", AssetType.UNIT);
            #endregion

            #region Props

            // Template group repeated for each entry of the Props list built below. It is not
            // added with AddGroup, so its fields appear only inside list entries. Fields inside it
            // receive the entry number as parentListIndex, and the prop's material list uses
            // listIndex for the material slot.
            MC_UIGroup propObjects = new MC_UIGroup("Prop", "Add Prop", false, false);
            propObjects.AddData(UI_FieldType.LISTITEM, "Prop", "Item", AssetType.PROP, true);
            // Prop offset and scale are stored in m_propData at the prop's index, not on the prop
            // object. Prop rotation is stored on an MC_SetRot component attached to the prop.
            propObjects.AddData(UI_FieldType.VECTOR3, "PositionOffset:Prop", "PositionOffset", AssetType.UNIT);
            propObjects.AddData(UI_FieldType.VECTOR3, "Rotation:Prop", "Rotation", AssetType.UNIT);
            propObjects.AddData(UI_FieldType.VECTOR3, "Scale:Prop", "Scale", AssetType.UNIT);
            propObjects.AddList("Materials:Prop", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "Material:Prop","Material",false, AssetType.MATERIAL, true));
            // The "Props" key returns the prop count that sizes this list, and "Prop" returns the
            // ID of the prop at the entry's index.
            ROOT.AddList("Props", "Clothes & Props", propObjects, true, false, true);
            #endregion

            #region CombatMoves
            
            // A list of single LISTITEM entries rather than groups, so "CombatMove" is resolved
            // with listIndex, while props and riders use parentListIndex.
            ROOT.AddList("CombatMoves", "Special Items", new MC_UIData(UI_FieldType.LISTITEM, "CombatMove", "Add Special", false, AssetType.COMBATMOVE, true), true, true, true);
            
            #endregion

            #region Unit Sounds

            MC_UIGroup unitSound = ROOT.AddGroup("Unit Sounds", "Unit Sounds", false);
            // These SOUND keys have no branch in DataFromAsset or DataToAsset.
            unitSound.AddData(UI_FieldType.SOUND, "vocalRef", "vocalRef", AssetType.UNIT, true);
            unitSound.AddData(UI_FieldType.SOUND, "deathRef", "deathRef", AssetType.UNIT, true);

            #endregion

            #region Riders
            // Template group for each rider entry. Except for the Rider item itself, every key
            // ends in ":Rider" and reads or writes the MountPos at the same index under the unit
            // base, so a rider list entry needs a MountPos at that index.
            MC_UIGroup riders = new MC_UIGroup("Rider", "Add Rider", false, false);
            riders.AddData(UI_FieldType.LISTITEM, "Rider", "Rider", AssetType.UNIT, true);
            riders.AddData(UI_FieldType.VECTOR3, "PositionOffset:Rider", "PositionOffset", AssetType.UNIT);
            riders.AddData(UI_FieldType.VECTOR3, "Rotation:Rider", "Rotation", AssetType.UNIT);
            riders.AddData(UI_FieldType.BOOL, "neverLetGo:Rider", "NeverLetGo", AssetType.UNIT);
            riders.AddData(UI_FieldType.FLOAT, "letGoAngle:Rider", "LetGoAngle", AssetType.UNIT);
            riders.AddData(UI_FieldType.FLOAT, "jointStrength:Rider", "JointPositionSpringStrength", AssetType.UNIT);
            riders.AddData(UI_FieldType.FLOAT, "angularJointStrength:Rider", "JointAngleSpringStrength", AssetType.UNIT);
            riders.AddData(UI_FieldType.FLOAT, "angles:Rider", "JointAngleLimit", AssetType.UNIT);
            riders.AddData(UI_FieldType.FLOAT, "breakForce:Rider", "JointBreakForce", AssetType.UNIT);
            riders.AddData(UI_FieldType.FLOAT, "dropMountWithinRange:Rider", "DropMountWithinTargetRange", AssetType.UNIT);
            riders.AddData(UI_FieldType.FLOAT, "upwardsDropForce:Rider", "UpwardsDropForce(Mount)", AssetType.UNIT);
            riders.AddData(UI_FieldType.FLOAT, "forwardDropForce:Rider", "ForwardsDropForce(Mount)", AssetType.UNIT);
            riders.AddData(UI_FieldType.FLOAT, "upwardDismountForce:Rider", "UpwardDismountForce(Rider)", AssetType.UNIT);
            riders.AddData(UI_FieldType.FLOAT, "forwardDismountForce:Rider", "ForwardDismountForce(Rider)", AssetType.UNIT);
            // "Riders" returns the count from the private Riders field, and changing a "Rider"
            // item goes through UpdateList and SetRiders, which add MountPos objects when there
            // are more riders than mount positions.
            ROOT.AddList("Riders", "Riders", riders, true, true, true);
            #endregion


            return ROOT;
        }

        /// <summary>
        /// Returns the current value for one editor key. Exact key names are checked first, then
        /// substring checks in a fixed order: BodySize, eyes, rider, material count, single
        /// material, position offset, scale, rotation. The order matters because keys such as
        /// "PositionOffset:Rider" also contain "PositionOffset"; the rider block must win. A
        /// matched prefix with an unknown suffix returns null, and a wholly unknown key returns the
        /// string "ParamNotFound". parentListIndex is the entry index in prop and rider lists;
        /// listIndex is the combat move or material slot.
        /// </summary>
        public object DataFromAsset(string paramName, UnitBlueprint unit, int listIndex, int parentListIndex)
        {
            if (paramName == "Name") return MC_DatabaseMaster._instance.GetDisplayNameFromItem(unit, AssetType.UNIT); 
            // Reading returns the Sprite itself, while DataToAsset expects a DatabaseID for the
            // same key.
            if (paramName == "SpriteIcon") return unit.Entity.SpriteIcon;
            // Asset references are reported as database GUIDs, not as objects. With no asset the
            // result is default, which boxes as null for this object return type.
            if (paramName == "UnitBase") return ((unit.UnitBase != null) ? MC_DatabaseMaster._instance.GetItemGUID(unit.UnitBase, AssetType.UNITBASE) : default);
            if (paramName == "TargetingComponent") return GetTargetingComponent(unit);


            if (paramName == "RightWeapon") return ((unit.RightWeapon != null) ? MC_DatabaseMaster._instance.GetItemGUID(unit.RightWeapon, AssetType.WEAPON) : default);
            if (paramName == "LeftWeapon") return ((unit.LeftWeapon != null) ? MC_DatabaseMaster._instance.GetItemGUID(unit.LeftWeapon, AssetType.WEAPON) : default);


            // Count used to size the Props list; a null array counts as zero.
            if (paramName == "Props") return (unit.m_props != null)  ? unit.m_props.Length : 0;
            // Indexes m_props with the entry's parentListIndex, so that index must be below the
            // count just returned for "Props".
            if (paramName == "Prop") return (unit.m_props[parentListIndex] != null) ? MC_DatabaseMaster._instance.GetItemGUID(unit.m_props[parentListIndex], AssetType.PROP) : default;

            // True only when the first movement component is exactly KeepRangedDistance; a
            // subclass or any other type reads as false.
            if (paramName == "IsRangedUnit") return (unit.MovementComponents[0].GetType() == typeof(KeepRangedDistance));

            // Combat moves are the blueprint's objectsToSpawnAsChildren array; a null array counts
            // as zero.
            if (paramName == "CombatMoves") return (unit.objectsToSpawnAsChildren != null) ? unit.objectsToSpawnAsChildren.Length : 0;
            if (paramName == "CombatMove") return (unit.objectsToSpawnAsChildren[listIndex] != null) ? MC_DatabaseMaster._instance.GetItemGUID(unit.objectsToSpawnAsChildren[listIndex], AssetType.COMBATMOVE) : default;

            if (paramName == "Riders") return GetRiderCount(unit);
            // Rider entries are unit blueprints, so their GUIDs are looked up under
            // AssetType.UNIT.
            if (paramName == "Rider") return (GetRider(unit, parentListIndex) != null) ? MC_DatabaseMaster._instance.GetItemGUID(GetRider(unit, parentListIndex), AssetType.UNIT) : default;
            // Mount is reported under AssetType.UNITBASE, while DataToAsset sets it from an
            // AssetType.UNIT lookup.
            if (paramName == "Mount") return (unit.Mount != null) ? MC_DatabaseMaster._instance.GetItemGUID(unit.Mount, AssetType.UNITBASE) : default;
            
            if (paramName.Contains("BodySize:"))
            {   
                
                // Only the left-side parts are read; DataToAsset writes the same value to both
                // sides, so the left value stands for the pair. A missing part reads as
                // Vector3.zero.
                DataHandler dataHandler = unit.UnitBase.GetComponentInChildren<DataHandler>();
                if (paramName.Contains(":Head")) return (dataHandler.head == null) ? UnityEngine.Vector3.zero : dataHandler.head.localScale;
                if (paramName.Contains(":Chest")) return (dataHandler.torso == null) ? UnityEngine.Vector3.zero : dataHandler.torso.localScale;
                // hip is read through its transform, unlike the other parts.
                if (paramName.Contains(":Hips")) return (dataHandler.hip == null) ? UnityEngine.Vector3.zero : dataHandler.hip.transform.localScale;
                if (paramName.Contains(":UpperLeg")) return (dataHandler.legLeft == null) ? UnityEngine.Vector3.zero : dataHandler.legLeft.localScale;
                if (paramName.Contains(":LowerLeg")) return (dataHandler.footLeft == null) ? UnityEngine.Vector3.zero : dataHandler.footLeft.localScale;
                if (paramName.Contains(":UpperArm")) return (dataHandler.leftArm == null) ? UnityEngine.Vector3.zero : dataHandler.leftArm.localScale;
                if (paramName.Contains(":ForeArm")) return (dataHandler.leftHand == null) ? UnityEngine.Vector3.zero : dataHandler.leftHand.localScale;
                return null;
            }

            // EyeSpawner is looked up twice: once to test for it and once to read from it. Without
            // one, offset reads as zero and size as Vector3.one.
            if (paramName == "EyeOffset") return (unit.UnitBase.GetComponentInChildren<EyeSpawner>() != null) ? unit.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject.transform.GetChild(0).localPosition : UnityEngine.Vector3.zero;
            if (paramName == "EyeSize") return (unit.UnitBase.GetComponentInChildren<EyeSpawner>() != null) ? unit.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject.transform.GetChild(0).localScale : UnityEngine.Vector3.one;

            if (paramName.Contains(":Rider"))
            {
                // Mount positions are matched to riders purely by their order in
                // GetComponentsInChildren, so rider entry i edits the i-th MountPos found under
                // the unit base.
                List<MountPos> mounPojos = new List<MountPos>(unit.UnitBase.GetComponentsInChildren<MountPos>());
                MountPos mp = mounPojos[parentListIndex];
                if (paramName.Contains("PositionOffset")) return mp.transform.localPosition;
                if (paramName.Contains("Rotation")) return mp.transform.localRotation.eulerAngles;
                // These suffix checks are case-sensitive, so "jointStrength" does not match
                // "angularJointStrength" and each key reaches only its own field.
                if (paramName.Contains("neverLetGo")) return mp.neverLetGo;
                if (paramName.Contains("letGoAngle")) return mp.letGoAngle;
                if (paramName.Contains("jointStrength")) return mp.jointStrength;
                if (paramName.Contains("angularJointStrength")) return mp.angularJointStrength;
                if (paramName.Contains("angles")) return mp.angles;
                if (paramName.Contains("breakForce")) return mp.breakForce;
                if (paramName.Contains("dropMountWithinRange")) return mp.dropMountWithinRange;
                if (paramName.Contains("upwardsDropForce")) return mp.upwardsDropForce;
                if (paramName.Contains("forwardDropForce")) return mp.forwardDropForce;
                if (paramName.Contains("upwardDismountForce")) return mp.upwardDismountForce;
                if (paramName.Contains("forwardDismountForce")) return mp.forwardDismountForce;
                return null;
            }

            // Material counts size the material lists. For props the prop is chosen by
            // parentListIndex. Googly eyes count as zero when the base has no EyeSpawner.
            if (paramName.Contains("Materials:"))
            {
                if (paramName.Contains(":LeftWeapon")) return MC_AssetHandler._instance.GetMaterialCount(unit.LeftWeapon, AssetType.WEAPON);
                if (paramName.Contains(":RightWeapon")) return MC_AssetHandler._instance.GetMaterialCount(unit.RightWeapon, AssetType.WEAPON);
                if (paramName.Contains(":Prop")) return MC_AssetHandler._instance.GetMaterialCount(unit.m_props[parentListIndex], AssetType.PROP);
                if (paramName.Contains(":UnitBase")) return MC_AssetHandler._instance.GetMaterialCount(unit.UnitBase, AssetType.UNITBASE);
                if (paramName.Contains(":GooglyEyes")) return (unit.UnitBase.GetComponentInChildren<EyeSpawner>() == null) ? 0 : MC_AssetHandler._instance.GetMaterialCount(unit.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject, AssetType.GOOGLYEYES);
                return null;
            }
            // Reached only when "Materials:" did not match. listIndex picks the material slot on
            // the chosen object.
            if (paramName.Contains("Material:"))
            {
                if (paramName.Contains(":LeftWeapon")) return MC_AssetHandler._instance.GetMaterial(unit.LeftWeapon, AssetType.WEAPON, listIndex);
                if (paramName.Contains(":RightWeapon")) return MC_AssetHandler._instance.GetMaterial(unit.RightWeapon, AssetType.WEAPON, listIndex);
                if (paramName.Contains(":Prop")) return MC_AssetHandler._instance.GetMaterial(unit.m_props[parentListIndex], AssetType.PROP, listIndex);
                if (paramName.Contains(":UnitBase")) return MC_AssetHandler._instance.GetMaterial(unit.UnitBase, AssetType.UNITBASE, listIndex);
                if (paramName.Contains(":GooglyEyes")) return (unit.UnitBase.GetComponentInChildren<EyeSpawner>() == null) ? default : MC_AssetHandler._instance.GetMaterial(unit.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject, AssetType.GOOGLYEYES, listIndex);
                return null;
            }


            // Weapon offsets come from the Holdable's holdableData.relativePosition, not from the
            // transform, and a weapon without a Holdable falls through to null. Prop offsets come
            // from m_propData.
            if (paramName.Contains("PositionOffset")) 
            {
                UnityEngine.GameObject asset = null;
                if (paramName.Contains("Weapon")) 
                {
                    
                    if (paramName.Contains(":LeftWeapon")  && unit.LeftWeapon != null) asset = unit.LeftWeapon; else if (paramName.Contains(":RightWeapon") && unit.RightWeapon != null) asset = unit.RightWeapon;
                    if (asset != null && asset.GetComponentInChildren<Holdable>() != null) return asset.GetComponentInChildren<Holdable>().holdableData.relativePosition;

                }
                if (paramName.Contains(":Prop"))
                {
                    // The index check is the same as parentListIndex < Length. A prop with no data
                    // entry yet reads as a zero offset, matching the defaults a new PropItemData
                    // starts with before DataToAsset fills it.
                    if (unit.m_propData != null && (unit.m_propData.Length - 1) >= parentListIndex) return unit.m_propData[parentListIndex].m_positionOffset; else return UnityEngine.Vector3.zero;
                }
                return null;
            }
            if (paramName.Contains("Scale"))
            {
                if (paramName.Contains(":LeftWeapon") && unit.LeftWeapon != null) return unit.LeftWeapon.transform.localScale;
                if (paramName.Contains(":RightWeapon") && unit.RightWeapon != null) return unit.RightWeapon.transform.localScale;
                if (paramName.Contains(":Prop"))
                {
                    // A prop with no data entry reads as unit scale, Vector3.one.
                    if (unit.m_propData != null && (unit.m_propData.Length - 1) >= parentListIndex) return unit.m_propData[parentListIndex].m_scale; else return UnityEngine.Vector3.one;
                }
                return null;
            }

            if (paramName.Contains("Rotation"))
            {
                // Weapon rotation is read from the weapon's own transform, while writing goes
                // through MC_AssetHandler_Weapon.SetWeaponRotation.
                if (paramName.Contains(":LeftWeapon") && unit.LeftWeapon != null) return unit.LeftWeapon.transform.localEulerAngles;
                if (paramName.Contains(":RightWeapon") && unit.RightWeapon != null) return unit.RightWeapon.transform.localEulerAngles;

                if (paramName.Contains(":Prop"))
                {
                    // Reading a prop's rotation can modify the prop: the first read adds an
                    // MC_SetRot seeded with the prop's current local Euler angles, so later reads
                    // and writes go through that component.
                    UnityEngine.GameObject prop = unit.m_props[parentListIndex];
                    Helpers.MC_SetRot setRot = prop.GetComponent<Helpers.MC_SetRot>();
                    if (setRot == null)
                    {
                        setRot = prop.AddComponent<Helpers.MC_SetRot>();
                        setRot.Rotation = unit.m_props[parentListIndex].transform.localEulerAngles;
                    }
                    return setRot.Rotation;
                }
                return null;
            }


            // Sentinel for keys with no branch here, kept distinct from null, which means a known
            // prefix with an unknown suffix.
            return "ParamNotFound";
        }

        /// <summary>
        /// Writes one editor value into the blueprint, using the same keys and index meanings as
        /// DataFromAsset. Returns true when any branch handled the key, even if an inner suffix
        /// matched nothing, and false only for an unknown key. Values are unboxed with direct
        /// casts, so a float key needs a boxed float and a vector key a boxed Vector3; a boxed
        /// double or int throws InvalidCastException. Asset keys expect a DatabaseID or null, and
        /// null clears or removes the item.
        /// </summary>
        public bool DataToAsset(string paramName, UnitBlueprint unit, object value, int listIndex, int parentListIndex)
        {
            // Names go through the database master rather than a field on the blueprint.
            if (paramName == "Name") MC_DatabaseMaster._instance.SetItemName(unit, (string)value, AssetType.UNIT);
            else if (paramName == "SpriteIcon") unit.Entity.SpriteIcon = (value == null) ? null : (UnityEngine.Sprite)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.ICON);

            else if (paramName == "UnitBase") ReplaceAsset(paramName, unit, value);
            else if (paramName == "TargetingComponent") SetTargetingComponent(unit, (int)value);

            else if (paramName == "RightWeapon") ReplaceAsset(paramName, unit, value);
            else if (paramName == "LeftWeapon") ReplaceAsset(paramName, unit, value);

            else if (paramName == "Prop") UpdateList(paramName, unit, value, parentListIndex);
            else if (paramName == "IsRangedUnit") SetRangedUnit(unit, value);

            else if (paramName == "movementSpeedMuiltiplier") SetMovementSpeed(unit, value);
            else if (paramName == "CombatMove") UpdateList(paramName, unit, value, listIndex);
            else if (paramName == "Rider") UpdateList(paramName, unit, value, parentListIndex);

            else if (paramName == "Mount") unit.Mount = (value == null) ? null : (UnitBlueprint)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.UNIT);
            else if (paramName == "EyeOffset") 
            {
                // Every child of the eye object gets the same offset; this needs an EyeSpawner
                // under the base, unlike the read path, which checks for one.
                foreach (UnityEngine.Transform o in unit.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject.transform) o.localPosition = (UnityEngine.Vector3)value;
            }
            else if (paramName == "EyeSize") 
            {
                foreach (UnityEngine.Transform o in unit.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject.transform) o.localScale = (UnityEngine.Vector3)value;
            }

            else if (paramName.Contains(":Rider"))
            {
                // Same ordering rule as the read path: parentListIndex picks the MountPos by its
                // position in GetComponentsInChildren.
                List<MountPos> mounPojos = new List<MountPos>(unit.UnitBase.GetComponentsInChildren<MountPos>());
                MountPos mp = mounPojos[parentListIndex];
                if (paramName.Contains("PositionOffset")) mp.transform.localPosition = (UnityEngine.Vector3)value;
                else if (paramName.Contains("Rotation")) 
                {
                    // Quaternion is a value type, so its Euler angles are edited on a copy and the
                    // copy is written back to localRotation; changing only the copy would leave
                    // the transform unchanged.
                    UnityEngine.Quaternion newQuat = unit.UnitBase.GetComponentsInChildren<MountPos>()[parentListIndex].transform.localRotation;
                    newQuat.eulerAngles = (UnityEngine.Vector3)value;
                    unit.UnitBase.GetComponentsInChildren<MountPos>()[parentListIndex].transform.localRotation = newQuat;
                }
                else if (paramName.Contains("neverLetGo")) mp.neverLetGo = (bool)value;
                else if (paramName.Contains("letGoAngle")) mp.letGoAngle = (float)value;
                else if (paramName.Contains("jointStrength")) mp.jointStrength = (float)value;
                else if (paramName.Contains("angularJointStrength")) mp.angularJointStrength = (float)value;
                else if (paramName.Contains("angles")) mp.angles = (float)value;
                else if (paramName.Contains("breakForce")) mp.breakForce = (float)value;
                else if (paramName.Contains("dropMountWithinRange")) mp.dropMountWithinRange = (float)value;
                else if (paramName.Contains("upwardsDropForce")) mp.upwardsDropForce = (float)value;
                else if (paramName.Contains("forwardDropForce")) mp.forwardDropForce = (float)value;
                else if (paramName.Contains("upwardDismountForce")) mp.upwardDismountForce = (float)value;
                else if (paramName.Contains("forwardDismountForce")) mp.forwardDismountForce = (float)value;
            }


            else if (paramName.Contains("BodySize:"))
            {
                // Both DataHandler and UnitRig must exist, or the edit is silently ignored. Each
                // part is scaled in both places, and paired limbs get the same value on left and
                // right. Only the left DataHandler part is null-checked before both sides are
                // written.
                DataHandler dataHandler = unit.UnitBase.GetComponentInChildren<DataHandler>();
                UnitRig unitRig = unit.UnitBase.GetComponentInChildren<UnitRig>();
                if (dataHandler != null && unitRig != null)
                {
                    if (paramName.Contains(":Head"))
                    {
                        if (dataHandler.head != null)
                        {
                            dataHandler.head.localScale = (UnityEngine.Vector3)value;
                            // The head scale goes to the parent of the rig's head transform rather
                            // than to m_head itself.
                            unitRig.m_head.parent.localScale = (UnityEngine.Vector3)value;
                        } 
                    }
                    if (paramName.Contains(":Chest"))
                    {
                        if (dataHandler.torso != null)
                        {
                            dataHandler.torso.localScale = (UnityEngine.Vector3)value;
                            unitRig.m_torso.localScale = (UnityEngine.Vector3)value;
                        }
                            
                    }
                    if (paramName.Contains(":Hips"))
                    {
                        if (dataHandler.hip != null)
                        {
                            dataHandler.hip.transform.localScale = (UnityEngine.Vector3)value;
                            unitRig.m_waist.transform.localScale = (UnityEngine.Vector3)value;
                        }
                            
                    }
                    if (paramName.Contains(":UpperLeg"))
                    {
                        if (dataHandler.legLeft != null)
                        {
                            dataHandler.legLeft.localScale = (UnityEngine.Vector3)value;
                            dataHandler.legRight.localScale = (UnityEngine.Vector3)value;
                            
                            unitRig.m_legLeft.localScale = (UnityEngine.Vector3)value;
                            unitRig.m_legRight.localScale = (UnityEngine.Vector3)value;
                        }
                            
                    }
                    if (paramName.Contains(":LowerLeg"))
                    {
                        if (dataHandler.footLeft != null)
                        {
                            dataHandler.footLeft.localScale = (UnityEngine.Vector3)value;
                            dataHandler.footRight.localScale = (UnityEngine.Vector3)value;

                            unitRig.m_footLeft.localScale = (UnityEngine.Vector3)value;
                            unitRig.m_footRight.localScale = (UnityEngine.Vector3)value;
                        }
                            
                    }
                    if (paramName.Contains(":UpperArm"))
                    {
                        if (dataHandler.leftArm != null)
                        {
                            dataHandler.leftArm.localScale = (UnityEngine.Vector3)value;
                            dataHandler.rightArm.localScale = (UnityEngine.Vector3)value;

                            unitRig.m_armLeft.localScale = (UnityEngine.Vector3)value;
                            unitRig.m_armRight.localScale = (UnityEngine.Vector3)value;
                        }
                    }
                    if (paramName.Contains(":ForeArm"))
                    {
                        if (dataHandler.leftHand != null)
                        {
                            dataHandler.leftHand.localScale = (UnityEngine.Vector3)value;
                            dataHandler.rightHand.localScale = (UnityEngine.Vector3)value;

                            unitRig.m_wristLeft.localScale = (UnityEngine.Vector3)value;
                            unitRig.m_wristRight.localScale = (UnityEngine.Vector3)value;
                        }
                    }
                }
            }   
            else if (paramName.Contains("Material:"))
            {
                // Same object selection as the read path. The value is the material's DatabaseID,
                // and listIndex is the material slot. Googly eyes are skipped when the base has no
                // EyeSpawner.
                if (paramName.Contains(":LeftWeapon")) MC_AssetHandler._instance.SetMaterial(unit.LeftWeapon, AssetType.WEAPON, listIndex, (DatabaseID)value);
                else if (paramName.Contains(":RightWeapon")) MC_AssetHandler._instance.SetMaterial(unit.RightWeapon, AssetType.WEAPON, listIndex, (DatabaseID)value);
                else if (paramName.Contains(":Prop")) MC_AssetHandler._instance.SetMaterial(unit.m_props[parentListIndex], AssetType.PROP, listIndex, (DatabaseID)value);
                else if (paramName.Contains(":UnitBase")) MC_AssetHandler._instance.SetMaterial(unit.UnitBase, AssetType.UNITBASE, listIndex, (DatabaseID)value);
                else if (paramName.Contains(":GooglyEyes") && unit.UnitBase.GetComponentInChildren<EyeSpawner>() != null) MC_AssetHandler._instance.SetMaterial(unit.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject, AssetType.GOOGLYEYES, listIndex, (DatabaseID)value);
            }

            else if (paramName.Contains("PositionOffset"))
            {
                // Weapon offsets are delegated to MC_AssetHandler_Weapon, matching the
                // Holdable-based read.
                if (paramName.Contains(":LeftWeapon")) MC_AssetHandler_Weapon._instance.SetWeaponRelPos(unit.LeftWeapon, (UnityEngine.Vector3)value);
                else if (paramName.Contains(":RightWeapon")) MC_AssetHandler_Weapon._instance.SetWeaponRelPos(unit.RightWeapon, (UnityEngine.Vector3)value);
                else if (paramName.Contains(":Prop"))
                {
                    // Starts from the existing data entry when there is one, otherwise from a new
                    // PropItemData. Example: with m_propData null and parentListIndex 0, a fresh
                    // entry holding only the new offset is passed to _UpdateOrAppendArray and the
                    // result is stored back into m_propData.
                    PropItemData tempPropData = (unit.m_propData != null && parentListIndex < unit.m_propData.Length) ? unit.m_propData[parentListIndex] : new PropItemData();
                    tempPropData.m_positionOffset = (UnityEngine.Vector3)value;
                    unit.m_propData = Helpers.MC_HelperFunctions._UpdateOrAppendArray(unit.m_propData, parentListIndex, tempPropData);
                }
            }
            else if (paramName.Contains("Scale"))
            {
                if (paramName.Contains(":LeftWeapon")) MC_AssetHandler_Weapon._instance.SetWeaponScale(unit.LeftWeapon, (UnityEngine.Vector3)value);
                else if (paramName.Contains(":RightWeapon")) MC_AssetHandler_Weapon._instance.SetWeaponScale(unit.RightWeapon, (UnityEngine.Vector3)value);
                else if (paramName.Contains(":Prop"))
                {
                    // Same pattern as the offset branch, so offset and scale edits to one prop
                    // land in the same data entry.
                    PropItemData tempPropData = (unit.m_propData != null && parentListIndex < unit.m_propData.Length) ? unit.m_propData[parentListIndex] : new PropItemData();
                    tempPropData.m_scale = (UnityEngine.Vector3)value; 
                    unit.m_propData = Helpers.MC_HelperFunctions._UpdateOrAppendArray(unit.m_propData, parentListIndex, tempPropData);
                }
            }
            else if (paramName.Contains("Rotation")) 
            {
                if (paramName.Contains(":LeftWeapon")) MC_AssetHandler_Weapon._instance.SetWeaponRotation(unit.LeftWeapon, (UnityEngine.Vector3)value);
                else if (paramName.Contains(":RightWeapon")) MC_AssetHandler_Weapon._instance.SetWeaponRotation(unit.RightWeapon, (UnityEngine.Vector3)value);
                else if (paramName.Contains(":Prop")) 
                {
                    // Prop rotation is stored on MC_SetRot, not applied to the transform here. The
                    // component is added on first use, and both branches end with Rotation set to
                    // the new value.
                    UnityEngine.GameObject prop = unit.m_props[parentListIndex];
                    Helpers.MC_SetRot setRot = prop.GetComponent<Helpers.MC_SetRot>();
                    if (setRot == null)
                    {
                        setRot = prop.AddComponent<Helpers.MC_SetRot>();
                        setRot.Rotation = (UnityEngine.Vector3)value;
                    }
                    else
                    {
                        setRot.Rotation = (UnityEngine.Vector3)value;
                    }                        
                }
            }
            else return false;
            return true;
        }

        
        /// <summary>
        /// Swaps the unit base or one weapon for a clone of the database item with the given ID; a
        /// null id means clear. The old clone is destroyed first so the blueprint never holds two
        /// copies. What a weapon change does depends on which weapon handler the current base has.
        /// </summary>
        void ReplaceAsset(string paramName, UnitBlueprint unit, object id)
        {
            if (paramName == "UnitBase") 
            {
                // The old base is destroyed before the new one is looked up, so clearing with a
                // null id still removes the old clone.
                if (unit.UnitBase != null) MC_DatabaseMaster._instance.DestroyItem(unit.UnitBase, AssetType.UNITBASE);
                if(id == null) unit.UnitBase = null; else
                {
                    UnityEngine.GameObject newBase = (UnityEngine.GameObject)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)id, AssetType.UNITBASE);
                    // The handler types are read from the database original, before it is cloned,
                    // to decide what the new base does with the weapons.
                    bool isHolderType_Normal = newBase.GetComponentInChildren<HoldingHandler>() != null;
                    bool isHolderType_Multiple = newBase.GetComponentInChildren<MultipleWeaponHandler>() != null;

                    // A base with neither handler drops both weapon references.
                    if (!isHolderType_Normal && !isHolderType_Multiple)
                    {
                        unit.LeftWeapon = null;
                        unit.RightWeapon = null;
                    }

                    // A base with a MultipleWeaponHandler gets both hands filled. Example: left
                    // null and right a sword gives a left clone of the sword; both null gives a
                    // clone of database weapon 0 on the left and a clone of that new left weapon
                    // on the right.
                    if (isHolderType_Multiple)
                    {
                        object singleWeapon = MC_DatabaseMaster._instance.GetItemByIndex(0, AssetType.WEAPON);
                        if (unit.LeftWeapon == null) unit.LeftWeapon = (unit.RightWeapon != null) ? MC_DatabaseMaster._instance.CloneItemGameObject(unit.RightWeapon, AssetType.WEAPON) : MC_DatabaseMaster._instance.CloneItemGameObject(singleWeapon, AssetType.WEAPON);
                        if (unit.RightWeapon == null) unit.RightWeapon = (unit.LeftWeapon != null) ? MC_DatabaseMaster._instance.CloneItemGameObject(unit.LeftWeapon, AssetType.WEAPON) : MC_DatabaseMaster._instance.CloneItemGameObject(singleWeapon, AssetType.WEAPON);

                    }
                    // The unit gets its own clone of the chosen base, not the database original.
                    unit.UnitBase = MC_DatabaseMaster._instance.CloneItemGameObject(newBase, AssetType.UNITBASE);
                }
            }
            else if (paramName == "RightWeapon")
            {
                // Reads the handlers from the current base, so a unit base must be set before a
                // weapon can change.
                bool isHolderType_Normal = unit.UnitBase.GetComponentInChildren<HoldingHandler>() != null;
                bool isHolderType_Multiple = unit.UnitBase.GetComponentInChildren<MultipleWeaponHandler>() != null;

                // With a normal holder a null id clears the weapon; with a multiple-weapon holder
                // a null id is ignored and the weapon stays, so such a base keeps both weapons. A
                // base with neither handler ignores the change.
                if (isHolderType_Normal)
                {
                    if (unit.RightWeapon != null) MC_DatabaseMaster._instance.DestroyItem(unit.RightWeapon, AssetType.WEAPON);
                    unit.RightWeapon = (id == null) ? null : MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID)id, AssetType.WEAPON);
                } else 
                if (isHolderType_Multiple)
                {
                    if (id == null) return;
                    if (unit.RightWeapon != null) MC_DatabaseMaster._instance.DestroyItem(unit.RightWeapon, AssetType.WEAPON);
                    unit.RightWeapon = (id == null) ? null : MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID)id, AssetType.WEAPON);
                }

            }
            else if (paramName == "LeftWeapon")
            {
                // Same rules as the right weapon: a normal holder can clear, a multiple holder
                // only replaces, and a base with neither handler ignores the change.
                bool isHolderType_Normal = unit.UnitBase.GetComponentInChildren<HoldingHandler>() != null;
                bool isHolderType_Multiple = unit.UnitBase.GetComponentInChildren<MultipleWeaponHandler>() != null;

                if (isHolderType_Normal)
                {
                    if (unit.LeftWeapon != null) MC_DatabaseMaster._instance.DestroyItem(unit.LeftWeapon, AssetType.WEAPON);
                    unit.LeftWeapon = (id == null) ? null : MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID)id, AssetType.WEAPON);
                }
                else
                if (isHolderType_Multiple && id != null)
                {
                    if (unit.LeftWeapon != null) MC_DatabaseMaster._instance.DestroyItem(unit.LeftWeapon, AssetType.WEAPON);
                    unit.LeftWeapon = (id == null) ? null : MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID)id, AssetType.WEAPON);
                }
            }
        }

        /// <summary>
        /// Sets or removes one entry of the prop, combat move or rider list. A null value removes
        /// the entry at listIndex; otherwise the entry is replaced when listIndex is inside the
        /// list and appended when it is not. Each branch copies the array into a List, edits it,
        /// and writes a new array back, treating a null array as empty.
        /// </summary>
        void UpdateList(string paramName, UnitBlueprint unit, object value, int listIndex)
        {
            #region Props
            // Props keep two parallel arrays, m_props and m_propData, which must stay
            // index-aligned so offsets and scales follow the right prop.
            if (paramName.Contains("Prop"))
            {
                List<UnityEngine.GameObject> unitProps = new List<UnityEngine.GameObject>(unit.m_props ?? new UnityEngine.GameObject[0]);
                List<PropItemData> unitPropDatas = new List<PropItemData>(unit.m_propData ?? new PropItemData[0]);

                if (value == null)
                {
                    UnityEngine.GameObject go = unitProps[listIndex];
                    // Prop data is removed only when both arrays have the same length, keeping the
                    // remaining entries aligned with their props.
                    if (unitPropDatas.Count == unitProps.Count) unitPropDatas.RemoveAt(listIndex);
                    unitProps.RemoveAt(listIndex);
                    // Props are clones owned by this unit, so the removed one is destroyed after
                    // it leaves the list.
                    MC_DatabaseMaster._instance.DestroyItem(go, AssetType.PROP);
                }
                else
                {

                    UnityEngine.GameObject go = MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID)value, AssetType.PROP);
                    PropItemData tempData = new PropItemData();
                    // The equip slot is guessed from the clone's name, case-insensitively, with
                    // "left" checked before "right". Example: "Shield_Left" gives LeftHand, and a
                    // name containing both words also gives LeftHand.
                    if (go.name.ToLower().Contains("left")) tempData.m_equip = UnitRig.EquipType.LeftHand;
                    else
                    if (go.name.ToLower().Contains("right")) tempData.m_equip = UnitRig.EquipType.RightHand;
                    else tempData.m_equip = UnitRig.EquipType.None;

                    // Replacing a prop resets its data to the new PropItemData, so any stored
                    // offset and scale for that slot are dropped. The replaced clone is destroyed
                    // after its slot has been overwritten.
                    if (listIndex < unitPropDatas.Count)
                    {
                        UnityEngine.GameObject replaced = unitProps[listIndex];
                        unitPropDatas[listIndex] = tempData;
                        MC_DatabaseMaster._instance.DestroyItem(replaced, AssetType.PROP);
                    }
                    else unitPropDatas.Add(tempData);

                    if (listIndex < unitProps.Count) unitProps[listIndex] = go; else unitProps.Add(go);
                    
                }
                unit.m_props = unitProps.ToArray();
                unit.m_propData = unitPropDatas.ToArray();
            }
            #endregion

            #region CombatMoves
            else if (paramName == "CombatMove")
            {
                List<UnityEngine.GameObject> combatMoves = new List<UnityEngine.GameObject>(unit.objectsToSpawnAsChildren ?? new UnityEngine.GameObject[0]);
                if (value == null) combatMoves.RemoveAt(listIndex);
                else
                {
                    // Combat moves are referenced straight from the database, not cloned, so
                    // nothing is destroyed on removal or replacement.
                    UnityEngine.GameObject go = (UnityEngine.GameObject)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.COMBATMOVE);
                    if (listIndex < combatMoves.Count) combatMoves[listIndex] = go; else combatMoves.Add(go);
                }
                unit.objectsToSpawnAsChildren = combatMoves.ToArray();
            }
            #endregion

            #region Riders
            else if (paramName == "Rider")
            {
                // Rider blueprints are also referenced rather than cloned. SetRiders then makes
                // sure there is a MountPos for each one.
                List<UnitBlueprint> riders = new List<UnitBlueprint>(GetRiders(unit) ?? new UnitBlueprint[0]);
                if (value == null) riders.RemoveAt(listIndex);
                else
                {
                    UnitBlueprint ub = (UnitBlueprint)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.UNIT);
                    if (listIndex < riders.Count) riders[listIndex] = ub; else riders.Add(ub);
                }
                SetRiders(unit, riders.ToArray());
            }
            #endregion
        }

        /// <summary>
        /// Sets the speed and derives the animation and step multipliers from it.
        /// </summary>
        void SetMovementSpeed(UnitBlueprint unit, object value)
        {
            unit.movementSpeedMuiltiplier = (float)value;
            // Mathf.Lerp(value, 1, 0.8) equals 0.2 * value + 0.8. Example: speed 2 gives an
            // animation multiplier of 1.2 and a step multiplier of 1 / 1.2, about 0.83, while
            // speed 1 leaves both at 1.
            unit.animationMultiplier = UnityEngine.Mathf.Lerp((float)value, 1f, 0.8f);
            unit.stepMultiplier = 1f / UnityEngine.Mathf.Lerp((float)value, 1f, 0.8f);
        }

        /// <summary>
        /// Replaces all movement components with a single one; DataFromAsset reads the ranged flag
        /// back from the type of that first entry.
        /// </summary>
        void SetRangedUnit(UnitBlueprint unit, object value)
        {
            if ((bool)value) unit.MovementComponents = new List<Landfall.TABS.AI.Components.Modifiers.IMovementComponent> { (Landfall.TABS.AI.Components.Modifiers.IMovementComponent)default(KeepRangedDistance) };
            else unit.MovementComponents = new List<Landfall.TABS.AI.Components.Modifiers.IMovementComponent> { (Landfall.TABS.AI.Components.Modifiers.IMovementComponent)default(KeepPreferredDistance) };
        }

        #region Riders
        /// <summary>
        /// Local position of the MountPos with the given index, under the same ordering as the
        /// rider read and write paths.
        /// </summary>
        public UnityEngine.Vector3 GetRiderOffset(UnitBlueprint unit, int index) => new List<MountPos>(unit.UnitBase.GetComponentsInChildren<MountPos>())[index].transform.localPosition;

        /// <summary>
        /// Riders is a non-public instance field on UnitBlueprint, so it is read and written by
        /// reflection by name; renaming that field breaks every rider method here.
        /// </summary>
        public UnitBlueprint[] GetRiders(UnitBlueprint unit) => (UnitBlueprint[])typeof(UnitBlueprint).GetField("Riders", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(unit);        
        public void SetRiders(UnitBlueprint unit, UnitBlueprint[] riders)
        {
            // FIRST 
            List<MountPos> mountPojos = new List<MountPos>(unit.UnitBase.GetComponentsInChildren<MountPos>());
            // Adds mount positions so every rider index has one. Each new one is a copy of the
            // first MountPos, under the same parent and at its world position. Example: 1 mount
            // position and 3 riders gives 2 copies. Extra mount positions are never removed, and
            // at least one MountPos must exist when more are needed.
            if (mountPojos.Count < riders.Length)
            {
                int newMounts = riders.Length - mountPojos.Count;
                for (int i = 0; i < newMounts; i++)
                {
                    UnityEngine.GameObject newMP = UnityEngine.GameObject.Instantiate(mountPojos[0].gameObject, mountPojos[0].transform.parent);
                    newMP.transform.position = mountPojos[0].transform.position;
                }
                    
            }

            // LAST
            typeof(UnitBlueprint).GetField("Riders", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(unit, riders);
        }

        /// <summary>
        /// Throws if the index is outside the array, and cannot be used while the field is null;
        /// callers check GetRiderCount first.
        /// </summary>
        public UnitBlueprint GetRider(UnitBlueprint unit, int index) => ((UnitBlueprint[])typeof(UnitBlueprint).GetField("Riders", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(unit))[index];
        /// <summary>
        /// A null Riders field counts as zero, so units that never had riders read as an empty
        /// list.
        /// </summary>
        public int GetRiderCount(UnitBlueprint unit)
        {
            if (typeof(UnitBlueprint).GetField("Riders", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(unit) == null) return 0;
            return ((UnitBlueprint[])typeof(UnitBlueprint).GetField("Riders", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(unit)).Length;
        }

        #endregion

        #region Targeting Component
        /// <summary>
        /// Returns the Dropdown ListIndex for Targeting Component for the unit.
        /// EnemyLeastWeightTargeting = 0
        /// FindNearestFriendTargeting = 1
        /// FriendlyHighestPriceTargeting = 2
        /// FriendlyLeastHealthTargeting = 3 
        /// Default = 0
        /// 
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public int GetTargetingComponent(UnitBlueprint unit)
        {
            // Checks run in order with IsAssignableFrom, so a subclass gets its base type's index.
            // A type matching none of the four falls back to 0, the same index as
            // EnemyLeastWeightTargeting.
            ITargetingComponent targetComponent = unit.TargetingComponent;
            if (typeof(EnemyLeastWeightTargeting).IsAssignableFrom(targetComponent.GetType())) return 0;
            if (typeof(FindNearestFriendTargeting).IsAssignableFrom(targetComponent.GetType())) return 1;
            if (typeof(FriendlyHighestPriceTargeting).IsAssignableFrom(targetComponent.GetType())) return 2;
            if (typeof(FriendlyLeastHealthTargeting).IsAssignableFrom(targetComponent.GetType())) return 3;
            return 0;
        }
        /// <summary>
        /// Sets the value of the unit's Targeting Component based on the ListIndex received from the Dropdown.
        /// EnemyLeastWeightTargeting = 0
        /// FindNearestFriendTargeting = 1
        /// FriendlyHighestPriceTargeting = 2
        /// FriendlyLeastHealthTargeting = 3 
        /// 
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="value"></param>
        public void SetTargetingComponent(UnitBlueprint unit, int value)
        {
            // Each call creates a new targeting component. Values outside 0 to 3 leave the current
            // component unchanged.
            switch (value)
            {
                case 0: unit.TargetingComponent = new EnemyLeastWeightTargeting(); break;
                case 1: unit.TargetingComponent = new FindNearestFriendTargeting(); break;
                case 2: unit.TargetingComponent = new FriendlyHighestPriceTargeting(); break;
                case 3: unit.TargetingComponent = new FriendlyLeastHealthTargeting(); break;
                default: break;
            }
        }
        #endregion
    }
}
