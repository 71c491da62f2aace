/*
 * Edits a TABS UnitBlueprint for the unit editor. InitFields builds the tree of UI groups whose
 * parameter names drive DataFromAsset (read) and DataToAsset (write). Both methods first send
 * names prefixed "MCE2:", "MCUE:" or "MCU:" to other classes, then match exact names, then fall
 * back to a chain of substring tests. Sub-assets are swapped through ReplaceAsset, list rows
 * through UpdateList, and the non-public Riders field through reflection. PruneMissingProps runs
 * before cloning and before each read, so index-based prop access only meets GameObjects that
 * still carry a PropItem. The parallel m_props and m_propData arrays are kept aligned by index.
 */
using UnityEngine;
using GarneNo.Database;
using GarneNo.Fields;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Modifiers;
using Landfall.TABS.AI.Components.Tags;
using GarneNo.Helpers;

namespace GarneNo.Assets
{
/// <summary>
/// Holds no per-unit state: every method works on the blueprint passed in and on the MC_*
/// singletons it calls.
/// </summary>
public class MC_AssetHandler_Unit
{
    /// <summary>
    /// The single shared instance used by callers. The class has no instance fields, so this
    /// instance carries no state of its own.
    /// </summary>
    public static readonly MC_AssetHandler_Unit _instance = new MC_AssetHandler_Unit();

    // Strip props/clothes whose PropItem component went missing so the unit can be
    // saved, cloned and edited. Returns true if anything was removed.
    public static bool PruneMissingProps(UnitBlueprint bp)
    {
        // A null blueprint or a null prop array leaves nothing to prune, so the method returns
        // false and m_propData stays untouched.
        if (bp == null || bp.m_props == null) return false;

        // The first pass only detects a missing prop. When nothing is missing, both arrays keep
        // their existing references and nothing is allocated.
        GameObject[] props = bp.m_props;
        bool anyMissing = false;
        for (int i = 0; i < props.Length; i++)
        {
            if (Missing(props[i])) { anyMissing = true; break; }
        }
        if (!anyMissing) return false;

        // A null m_propData is treated as empty. After a prune, m_propData is therefore a new
        // array, possibly empty, and never null.
        PropItemData[] data = bp.m_propData ?? new PropItemData[0];
        var keptProps = new System.Collections.Generic.List<GameObject>();
        var keptData = new System.Collections.Generic.List<PropItemData>();
        int removed = 0;
        for (int i = 0; i < props.Length; i++)
        {
            if (Missing(props[i])) { removed++; continue; }   // dropping props[i] drops its PropItemData at the same index
            keptProps.Add(props[i]);
            // Data is kept only where an entry exists at that index. Example: 4 props with
            // props[1] missing and 3 data entries gives kept props [0,2,3] and kept data [0,2],
            // because props[3] has no data entry.
            if (i < data.Length) keptData.Add(data[i]);
        }
        // keep any trailing PropItemData entries that have no matching GameObject
        for (int i = props.Length; i < data.Length; i++) keptData.Add(data[i]);

        // Both fields get new arrays from ToArray, so any caller still holding the old arrays sees
        // the unpruned contents.
        bp.m_props = keptProps.ToArray();
        bp.m_propData = keptData.ToArray();

        // By this point the arrays are already replaced. A failure while reading the name must not
        // stop the warning, so the name falls back to "?".
        string name = "?";
        try { name = bp.name; } catch (System.Exception) { }
        Debug.LogWarning("UC++ : unit '" + name + "' had " + removed + " missing clothing / prop item(s); " +
                         "removed them so it can be saved, cloned and edited.");
        return true;
    }

    // a prop slot is "missing" when the GameObject fell through (UnityEngine.Object null) or has lost its PropItem component
    private static bool Missing(GameObject prop)
    {
        // Uses UnityEngine.Object equality, so a destroyed GameObject also counts as null.
        // GetComponent checks only the prop's own GameObject, not its children.
        return prop == null || prop.GetComponent<PropItem>() == null;
    }


    /// <summary>
    /// Replaces UnitBase, both weapons and every prop on bp, in place, with the objects returned by
    /// CloneItemGameObject, and returns the same bp. Pruning first means each prop reaching the
    /// loop has a PropItem, so prop.name in the debug log reads from a live object.
    /// </summary>
    public UnitBlueprint CloneAllSubAssets(UnitBlueprint bp)
    {
        // never clone a unit that still references props with no PropItem component left
        PruneMissingProps(bp);

        if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler_Unit.CloneAllSubAssets - UnitBase..");}
        // Each slot is cloned only when set. The returned object is cast to GameObject and stored
        // back on the blueprint.
        if (bp.UnitBase != null) bp.UnitBase = (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject(bp.UnitBase, AssetType.UNITBASE);
        
        if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler_Unit.CloneAllSubAssets - LeftWeapon..");}
        if (bp.LeftWeapon != null) bp.LeftWeapon = (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject(bp.LeftWeapon, AssetType.WEAPON);
        
        if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler_Unit.CloneAllSubAssets - RightWeapon..");}
        if (bp.RightWeapon != null) bp.RightWeapon = (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject(bp.RightWeapon, AssetType.WEAPON);

        if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler_Unit.CloneAllSubAssets - PROPS..");}
        // m_propData is not touched here. The clones replace the props index for index, so
        // existing PropItemData stays aligned with its prop.
        if (bp.m_props != null && bp.m_props.Length > 0)
        {
            var newProps = new System.Collections.Generic.List<GameObject>();
            foreach (var prop in bp.m_props)
            {
                if (MCCreatorController._instance.DebugMode) { Debug.Log("MC_AssetHandler_Unit.CloneAllSubAssets - Prop: " + prop.name); }
                newProps.Add((GameObject)MC_DatabaseMaster._instance.CloneItemGameObject(prop, AssetType.PROP));
            }
            bp.m_props = newProps.ToArray();
        }

        if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler_Unit.CloneAllSubAssets DONE.");}
        return bp;
    }

    /// <summary>
    /// Looks up the unit by its ID and calls DestroyItem for its base, its weapons and each prop.
    /// The blueprint's fields are not reassigned here, so they keep pointing at whatever
    /// DestroyItem leaves behind.
    /// </summary>
    public void DestroyAllSubAssets(DatabaseID oldAssetID)
    {
        // The cast assumes the ID resolves to a UnitBlueprint in the UNIT table.
        UnitBlueprint unitAsset = (UnitBlueprint)MC_DatabaseMaster._instance.GetItemByGUID(oldAssetID, AssetType.UNIT);

        if (unitAsset.UnitBase != null) MC_DatabaseMaster._instance.DestroyItem(unitAsset.UnitBase, AssetType.UNITBASE);
        if (unitAsset.LeftWeapon != null) MC_DatabaseMaster._instance.DestroyItem(unitAsset.LeftWeapon, AssetType.WEAPON);
        if (unitAsset.RightWeapon != null) MC_DatabaseMaster._instance.DestroyItem(unitAsset.RightWeapon, AssetType.WEAPON);
        if (unitAsset.m_props != null) 
        {
            foreach (var prop in unitAsset.m_props)
            {
                MC_DatabaseMaster._instance.DestroyItem(prop, AssetType.PROP);
            }
        }
    }

    /// <summary>
    /// Builds the EDIT UNIT field tree. In each AddData call the second argument is the parameter
    /// name later passed to DataFromAsset and DataToAsset, and the third is the label. A suffix
    /// after ":" selects the target object, as in "PositionOffset:LeftWeapon". The extras classes
    /// append their own rows at the points where they are called, so the order of calls sets the
    /// row order.
    /// </summary>
    public MC_UIGroup InitFields()
    {
        if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler_Unit.InitFields START..");} 

        // unitAsset is used only for the debug log below; the fields themselves are read later
        // through DataFromAsset.
        UnitBlueprint unitAsset = (UnitBlueprint)MC_FieldMaster._instance.FieldHolderList[ModeType.EDIT_UNIT].AssetItem;
        if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler_Unit.InitFields unitAsset = " + unitAsset);}

        MC_UIGroup rootGroup = new MC_UIGroup("ROOT", "EDIT UNIT", false, false);
        
        MC_UIGroup unitMainGroup = rootGroup.AddGroup("Unit Main", "Unit Main", true, true);
        unitMainGroup.AddData(UI_FieldType.SPACER, "", "", AssetType.UNIT);
        unitMainGroup.AddData(UI_FieldType.EDITTEXT, "Name", "Unit Name");
        unitMainGroup.AddData(UI_FieldType.SPRITE, "SpriteIcon", "Icon");
        MC_UnitEditorExtras.AddIconFields(unitMainGroup);
        unitMainGroup.AddData(UI_FieldType.FLOAT, "sizeMultiplier", "Unit Size");
        unitMainGroup.AddData(UI_FieldType.FLOAT, "minSizeRandom", "Unit MinRandomSize");
        unitMainGroup.AddData(UI_FieldType.FLOAT, "maxSizeRandom", "Unit MaxRandomSize");
        unitMainGroup.AddData(UI_FieldType.FLOAT, "massMultiplier", "Unit Weight");
        unitMainGroup.AddData(UI_FieldType.FLOAT, "health", "Unit Health");
        MC_UnitEditorExtras.AddMainFields(unitMainGroup);

        MC_UIGroup unitBaseGroup = rootGroup.AddGroup("UnitBase", "Unit Base");
        // The "UnitBase" row is written through ReplaceAsset, which may also add or clear weapons
        // depending on the handlers found on the new base.
        unitBaseGroup.AddData(UI_FieldType.LISTITEM, "UnitBase", "Unit Base", AssetType.UNITBASE, true, false);
        MC_Ed2Fields.AddBaseRows(unitBaseGroup);
        // For a list named "Materials:UnitBase", DataFromAsset returns the slot count. Each
        // "Material:UnitBase" row is then read and written with listIndex as the material slot.
        unitBaseGroup.AddList("Materials:UnitBase", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "Material:UnitBase", "Material", false, AssetType.MATERIAL, true));

        MC_UIGroup unitEyeGroup = rootGroup.AddGroup("GooglyEyes", "Googly Eyes");
        MC_Ed2Fields.AddEyeRows(unitEyeGroup);
        unitEyeGroup.AddData(UI_FieldType.VECTOR3, "EyeOffset", "Eyes Offset");
        unitEyeGroup.AddData(UI_FieldType.VECTOR3, "EyeSize", "Eyes Sizing");
        unitEyeGroup.AddList("Materials:GooglyEyes", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "Material:GooglyEyes", "Material", false, AssetType.MATERIAL, true));

        MC_UIGroup unitChubbinessGroup = rootGroup.AddGroup("Chubbyness", "Chubbyness");
        // In DataFromAsset these map to DataHandler transforms: Head→head, Chest→torso, Hips→hip,
        // UpperLeg→legLeft, LowerLeg→footLeft, UpperArm→leftArm, ForeArm→leftHand. Reads use the
        // left side only, while writes set both sides and the matching UnitRig bones.
        unitChubbinessGroup.AddData(UI_FieldType.VECTOR3, "BodySize:Head", "Head");
        unitChubbinessGroup.AddData(UI_FieldType.VECTOR3, "BodySize:Chest", "Chest");
        unitChubbinessGroup.AddData(UI_FieldType.VECTOR3, "BodySize:Hips", "Hips");
        unitChubbinessGroup.AddData(UI_FieldType.VECTOR3, "BodySize:UpperLeg", "UpperLeg");
        unitChubbinessGroup.AddData(UI_FieldType.VECTOR3, "BodySize:LowerLeg", "LowerLeg");
        unitChubbinessGroup.AddData(UI_FieldType.VECTOR3, "BodySize:UpperArm", "UpperArm");
        unitChubbinessGroup.AddData(UI_FieldType.VECTOR3, "BodySize:ForeArm", "ForeArm");

        MC_UIGroup unitCombatGroup = rootGroup.AddGroup("Combat Main", "Combat Main", true, true);
        // None of the names in this group matches a case or substring test in DataFromAsset or
        // DataToAsset here. For them those methods return "ParamNotFound" and false.
        unitCombatGroup.AddData(UI_FieldType.BOOL, "holdinigWithTwoHands", "Hold With Two Hands");
        unitCombatGroup.AddData(UI_FieldType.FLOAT, "weaponSeparation", "Hands Distance Apart");
        unitCombatGroup.AddData(UI_FieldType.FLOAT, "_attackSpeedMultiplier", "AttackSpeedMultiplier");
        unitCombatGroup.AddData(UI_FieldType.FLOAT, "_damageMultiplaier", "DamageMultiplier");
        // The option order in this string matches indices 0–3 in GetTargetingComponent and
        // SetTargetingComponent. Reordering one without the others changes which targeting class
        // an index selects.
        unitCombatGroup.AddData(UI_FieldType.DROPDOWN, "TargetingComponent",
                            "TargetingComponent:EnemyLeastWeightTargeting/FindNearestFriendTargeting/FriendlyHighestPriceTargeting/FriendlyLeastHealthTargeting",
                            AssetType.UNIT, false, true);
        
        // Weapon groups are nested inside the combat group. Their ":LeftWeapon" and ":RightWeapon"
        // suffixes route reads and writes to the matching blueprint slot.
        MC_UIGroup unitLWeaponGroup = unitCombatGroup.AddGroup("LeftWeapon", "Left Weapon");
        unitLWeaponGroup.AddData(UI_FieldType.LISTITEM, "LeftWeapon", "Left Weapon", AssetType.WEAPON, true);
        unitLWeaponGroup.AddData(UI_FieldType.VECTOR3, "PositionOffset:LeftWeapon", "PositionOffset");
        unitLWeaponGroup.AddData(UI_FieldType.VECTOR3, "Rotation:LeftWeapon", "Rotation");
        unitLWeaponGroup.AddData(UI_FieldType.VECTOR3, "Scale:LeftWeapon", "Scale");

        MC_UIGroup unitRWeaponGroup = unitCombatGroup.AddGroup("RightWeapon", "Right Weapon");
        unitRWeaponGroup.AddData(UI_FieldType.LISTITEM, "RightWeapon", "Right Weapon", AssetType.WEAPON, true);
        unitRWeaponGroup.AddData(UI_FieldType.VECTOR3, "PositionOffset:RightWeapon", "PositionOffset");
        unitRWeaponGroup.AddData(UI_FieldType.VECTOR3, "Rotation:RightWeapon", "Rotation");
        unitRWeaponGroup.AddData(UI_FieldType.VECTOR3, "Scale:RightWeapon", "Scale");

        // Called after the base weapon rows are added, so rows from these helpers appear after
        // PositionOffset, Rotation and Scale.
        MC_UnitEditorExtras.AddWeaponFields(unitCombatGroup, unitLWeaponGroup, unitRWeaponGroup);
        MC_Ed2Fields.AddWeaponRows(unitLWeaponGroup, unitRWeaponGroup);

        MC_UIGroup unitMoveGroup = rootGroup.AddGroup("Unit Movement", "Unit Movement");
        // Reads true only when the first movement component is exactly KeepRangedDistance. Writing
        // replaces the whole MovementComponents list with one component.
        unitMoveGroup.AddData(UI_FieldType.BOOL, "IsRangedUnit", "IsRangedUnit");
        // DataToAsset sends this name to SetMovementSpeed, which also changes animation and step
        // multipliers. No read case matches it here.
        unitMoveGroup.AddData(UI_FieldType.FLOAT, "movementSpeedMuiltiplier", "MovementSpeedMultiplier");
        unitMoveGroup.AddData(UI_FieldType.FLOAT,"balanceMultiplier", "BalanceMultiplier");
        unitMoveGroup.AddData(UI_FieldType.FLOAT,"balanceForceMultiplier", "BalanceForceMultiplier");
        unitMoveGroup.AddData(UI_FieldType.FLOAT,"ArmLimitMultiplier", "ArmLimitMultiplier");
        unitMoveGroup.AddData(UI_FieldType.FLOAT,"neckLimitMultiplier", "NeckLimitMultiplier");
        unitMoveGroup.AddData(UI_FieldType.FLOAT,"dragMultiplier", "DragMultiplier");
        unitMoveGroup.AddData(UI_FieldType.FLOAT,"turnSpeed", "TurnSpeed");
        MC_UnitPowerStore.AddMovementGroups(unitMoveGroup);

        //UNIT CLOTHES/PROPS
        MC_UIGroup unitPropGroup = new MC_UIGroup("Prop", "Add Prop", false, false);
        unitPropGroup.AddData(UI_FieldType.LISTITEM, "Prop", "Item", AssetType.PROP, true);
        unitPropGroup.AddData(UI_FieldType.VECTOR3, "PositionOffset:Prop", "PositionOffset");
        unitPropGroup.AddData(UI_FieldType.VECTOR3, "Rotation:Prop", "Rotation");
        unitPropGroup.AddData(UI_FieldType.VECTOR3, "Scale:Prop", "Scale");
        MC_UnitEditorExtras.AddPropFields(unitPropGroup);
        MC_Ed2Fields.AddPropRows(unitPropGroup);
        unitPropGroup.AddList("Materials:Prop", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "Material:Prop", "Material", false, AssetType.MATERIAL, true));

        // The row count is m_props.Length, or 0 when the array is null.
        rootGroup.AddList("Props", "Clothes & Props", unitPropGroup, true, false, true);

        //Unit Combat Moves
        rootGroup.AddList("CombatMoves", "Special Items", new MC_UIData(UI_FieldType.LISTITEM, "CombatMove", "Add Special", false, AssetType.COMBATMOVE, true), true, true, true);

        MC_UIGroup unitSoundGroup = rootGroup.AddGroup("Unit Sounds", "Unit Sounds");
        // These sound names are not matched by the read or write code in this class.
        unitSoundGroup.AddData(UI_FieldType.SOUND, "vocalRef", "vocalRef", AssetType.UNIT, true);
        unitSoundGroup.AddData(UI_FieldType.SOUND, "deathRef", "deathRef", AssetType.UNIT, true);
        MC_UnitEditorExtras.AddSoundFields(unitSoundGroup);

        // Template for each rider row. Every ":Rider" parameter resolves to the MountPos at
        // parentListIndex among the UnitBase's children.
        MC_UIGroup unitRiderGroup = new MC_UIGroup("Rider", "Add Rider", false, false);
        unitRiderGroup.AddData(UI_FieldType.LISTITEM, "Rider", "Rider", AssetType.UNIT, true);
        unitRiderGroup.AddData(UI_FieldType.VECTOR3, "PositionOffset:Rider", "PositionOffset");
        unitRiderGroup.AddData(UI_FieldType.VECTOR3, "Rotation:Rider", "Rotation");
        
        unitRiderGroup.AddData(UI_FieldType.BOOL, "neverLetGo:Rider", "NeverLetGo");
        unitRiderGroup.AddData(UI_FieldType.FLOAT, "letGoAngle:Rider", "LetGoAngle");
        unitRiderGroup.AddData(UI_FieldType.FLOAT, "jointStrength:Rider", "JointPositionSpringStrength");
        unitRiderGroup.AddData(UI_FieldType.FLOAT, "angularJointStrength:Rider", "JointAngleSpringStrength");
        unitRiderGroup.AddData(UI_FieldType.FLOAT, "angles:Rider", "JointAngleLimit");
        unitRiderGroup.AddData(UI_FieldType.FLOAT, "breakForce:Rider", "JointBreakForce");
        unitRiderGroup.AddData(UI_FieldType.FLOAT, "dropMountWithinRange:Rider", "DropMountWithinTargetRange");
        unitRiderGroup.AddData(UI_FieldType.FLOAT, "upwardsDropForce:Rider", "UpwardsDropForce(Mount)");
        unitRiderGroup.AddData(UI_FieldType.FLOAT, "forwardDropForce:Rider", "ForwardsDropForce(Mount)");
        unitRiderGroup.AddData(UI_FieldType.FLOAT, "upwardDismountForce:Rider", "UpwardDismountForce(Rider)");
        unitRiderGroup.AddData(UI_FieldType.FLOAT, "forwardDismountForce:Rider", "ForwardDismountForce(Rider)");

        // The row count comes from the non-public Riders field through GetRiderCount, which is 0
        // when the field is null.
        rootGroup.AddList("Riders", "Riders", unitRiderGroup, true, true, true);
        MC_UnitPowerStore.AddGroups(rootGroup);
        return rootGroup;
    }

    /// <summary>
    /// Returns the editor value for paramName. The order is: prune props, prefix dispatch,
    /// exact-name switch, then substring tests in fixed order (BodySize, Eye, :Rider, Materials:,
    /// Material:, PositionOffset, Scale, Rotation). The order matters because names overlap:
    /// "PositionOffset:Rider" would reach the offset branch if ":Rider" were not tested first.
    /// Returns "ParamNotFound" when no branch matches, and null when a branch matches but none of
    /// its inner cases returns.
    /// </summary>
    public object DataFromAsset(string paramName, UnitBlueprint unit, int listIndex, int parentListIndex)
    {
        // Runs on every read, so reading can shrink m_props and m_propData. Later parentListIndex
        // lookups then index the pruned arrays.
        PruneMissingProps(unit);

        if (paramName.StartsWith("MCE2:"))
        {
            return MC_Ed2Fields.Read(paramName, unit, listIndex, parentListIndex);
        }

        if (paramName.StartsWith("MCUE:"))
        {
            return MC_UnitEditorExtras.DataFromAsset(paramName, unit, listIndex, parentListIndex);
        }

        if (paramName.StartsWith("MCU:"))
        {
            return MC_UnitPowerStore.DataFromAsset(paramName, unit);
        }

        switch(paramName)
        {
            case "Name": return MC_DatabaseMaster._instance.GetDisplayNameFromItem(unit, AssetType.UNIT);
            case "SpriteIcon": return unit.Entity.SpriteIcon;
            // A default DatabaseID is returned for an empty slot; otherwise the item's GUID is
            // looked up by its type.
            case "UnitBase": return unit.UnitBase == null ? new DatabaseID() : MC_DatabaseMaster._instance.GetItemGUID(unit.UnitBase, AssetType.UNITBASE);
            case "TargetingComponent": return GetTargetingComponent(unit);
            case "RightWeapon": return unit.RightWeapon == null ? new DatabaseID() : MC_DatabaseMaster._instance.GetItemGUID(unit.RightWeapon, AssetType.WEAPON);
            case "LeftWeapon": return unit.LeftWeapon == null ? new DatabaseID() : MC_DatabaseMaster._instance.GetItemGUID(unit.LeftWeapon, AssetType.WEAPON);
            case "Props": return unit.m_props != null ? unit.m_props.Length : 0;
            
            // Indexed by parentListIndex because the item row sits inside the per-prop group. The
            // index must be below m_props.Length.
            case "Prop": return unit.m_props[parentListIndex] == null ? new DatabaseID() : MC_DatabaseMaster._instance.GetItemGUID(unit.m_props[parentListIndex], AssetType.PROP);

            // Only the first movement component is inspected, and an exact type match is required,
            // so a subclass of KeepRangedDistance reads false.
            case "IsRangedUnit": return unit.MovementComponents[0].GetType() == typeof(KeepRangedDistance);
            // A null objectsToSpawnAsChildren counts as zero combat moves.
            case "CombatMoves": return unit.objectsToSpawnAsChildren != null ? unit.objectsToSpawnAsChildren.Length : 0;
            case "CombatMove": return unit.objectsToSpawnAsChildren[listIndex] == null ? new DatabaseID() : MC_DatabaseMaster._instance.GetItemGUID(unit.objectsToSpawnAsChildren[listIndex], AssetType.COMBATMOVE);
            case "Riders": return GetRiderCount(unit);
            // GetRider runs twice, once for the null test and once for the GUID lookup, each
            // through reflection.
            case "Rider": return GetRider(unit, parentListIndex) == null ? new DatabaseID() : MC_DatabaseMaster._instance.GetItemGUID(GetRider(unit, parentListIndex), AssetType.UNIT);
            case "Mount": return unit.Mount == null ? new DatabaseID() : MC_DatabaseMaster._instance.GetItemGUID(unit.Mount, AssetType.UNITBASE);
        }
        if (paramName.Contains("BodySize:"))
        {
          // Uses the first DataHandler under the base. Each branch returns Vector3.zero when its
          // transform is unset.
          DataHandler unitBase = unit.UnitBase.GetComponentInChildren<DataHandler>();
          if (paramName.Contains(":Head")) return unitBase.head == null ? Vector3.zero : unitBase.head.localScale;
          if (paramName.Contains(":Chest")) return unitBase.torso == null ? Vector3.zero : unitBase.torso.localScale;
          if (paramName.Contains(":Hips")) return unitBase.hip == null ? Vector3.zero : unitBase.hip.transform.localScale;
          if (paramName.Contains(":UpperLeg")) return unitBase.legLeft == null ? Vector3.zero : unitBase.legLeft.localScale;
          if (paramName.Contains(":LowerLeg")) return unitBase.footLeft == null ? Vector3.zero : unitBase.footLeft.localScale;
          if (paramName.Contains(":UpperArm")) return unitBase.leftArm == null ? Vector3.zero : unitBase.leftArm.localScale;
          if (paramName.Contains(":ForeArm")) return unitBase.leftHand == null ? Vector3.zero : unitBase.leftHand.localScale;
        }
        else if (paramName == "EyeOffset")
        {
            // A missing EyeSpawner gives null through "?.", and then Vector3.zero. Only the first
            // child of eyeObject is read, while the write side sets every child.
            var eyeSpawner = unit.UnitBase.GetComponentInChildren<EyeSpawner>()?.eyeObject.transform.GetChild(0);
            return eyeSpawner == null ? Vector3.zero : eyeSpawner.localPosition;
        }
        else if (paramName == "EyeSize")
        {
            var eyeSpawner = unit.UnitBase.GetComponentInChildren<EyeSpawner>()?.eyeObject.transform.GetChild(0);
            // Same lookup as EyeOffset, but an absent eye reads as Vector3.one, so an empty size
            // field shows unit scale.
            return eyeSpawner == null ? Vector3.one : eyeSpawner.localScale;
        }
        else if (paramName.Contains(":Rider"))
        {
            // Rider slots are matched to MountPos components by their order in
            // GetComponentsInChildren. This is the same order SetRiders relies on when it adds
            // copies.
            MountPos riderPos = unit.UnitBase.GetComponentsInChildren<MountPos>()[parentListIndex];
            if (paramName.Contains("PositionOffset")) return riderPos.transform.localPosition;
            // Rotation is returned as Euler angles derived from localRotation, so the values can
            // differ from those that were written while giving the same orientation.
            if (paramName.Contains("Rotation")) return riderPos.transform.localRotation.eulerAngles;
            if (paramName.Contains("neverLetGo")) return riderPos.neverLetGo;
            if (paramName.Contains("letGoAngle")) return riderPos.letGoAngle;
            if (paramName.Contains("jointStrength")) return riderPos.jointStrength;
            if (paramName.Contains("angularJointStrength")) return riderPos.angularJointStrength;
            if (paramName.Contains("angles")) return riderPos.angles;
            if (paramName.Contains("breakForce")) return riderPos.breakForce;
            if (paramName.Contains("dropMountWithinRange")) return riderPos.dropMountWithinRange;
            if (paramName.Contains("upwardsDropForce")) return riderPos.upwardsDropForce;
            if (paramName.Contains("forwardDropForce")) return riderPos.forwardDropForce;
            if (paramName.Contains("upwardDismountForce")) return riderPos.upwardDismountForce;
            if (paramName.Contains("forwardDismountForce")) return riderPos.forwardDismountForce;
        }
        //MATERIALS
        else if (paramName.Contains("Materials:"))
        {
            // Each target returns the slot count reported by MC_AssetHandler for that object and
            // its asset type.
            if (paramName.Contains(":LeftWeapon")) return MC_AssetHandler._instance.GetMaterialCount(unit.LeftWeapon, AssetType.WEAPON);
            if (paramName.Contains(":RightWeapon")) return MC_AssetHandler._instance.GetMaterialCount(unit.RightWeapon, AssetType.WEAPON);
            if (paramName.Contains(":Prop")) return MC_AssetHandler._instance.GetMaterialCount(unit.m_props[parentListIndex], AssetType.PROP);
            if (paramName.Contains(":UnitBase")) return MC_AssetHandler._instance.GetMaterialCount(unit.UnitBase, AssetType.UNITBASE);
            // A unit base with no EyeSpawner reports 0 eye materials.
            if (paramName.Contains(":GooglyEyes")) return unit.UnitBase.GetComponentInChildren<EyeSpawner>() == null ? 0 : MC_AssetHandler._instance.GetMaterialCount(unit.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject, AssetType.GOOGLYEYES);
        }
        else if (paramName.Contains("Material:"))
        {
            if (paramName.Contains(":LeftWeapon")) return MC_AssetHandler._instance.GetMaterial(unit.LeftWeapon, AssetType.WEAPON, listIndex);
            if (paramName.Contains(":RightWeapon")) return MC_AssetHandler._instance.GetMaterial(unit.RightWeapon, AssetType.WEAPON, listIndex);
            if (paramName.Contains(":Prop")) return MC_AssetHandler._instance.GetMaterial(unit.m_props[parentListIndex], AssetType.PROP, listIndex);
            if (paramName.Contains(":UnitBase")) return MC_AssetHandler._instance.GetMaterial(unit.UnitBase, AssetType.UNITBASE, listIndex);
            // A unit base with no EyeSpawner reads as a null material.
            if (paramName.Contains(":GooglyEyes")) return unit.UnitBase.GetComponentInChildren<EyeSpawner>() == null ? null : MC_AssetHandler._instance.GetMaterial(unit.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject, AssetType.GOOGLYEYES, listIndex);
        }
        //ASSET POSITIONING VALUES
        else if (paramName.Contains("PositionOffset"))
        {
            // asset stays null when the named weapon slot is empty. The method then reaches the
            // final "return null".
            GameObject asset = null;
            //WEAPONS
            if (paramName.Contains("Weapon"))
            {
                if (paramName.Contains(":LeftWeapon") && unit.LeftWeapon != null) asset = unit.LeftWeapon;
                else if (paramName.Contains(":RightWeapon") && unit.RightWeapon != null) asset = unit.RightWeapon;
                // A weapon's offset is read from its Holdable's holdableData.relativePosition, not
                // from the transform. A weapon with no Holdable falls through to null.
                if (asset != null && asset.GetComponentInChildren<Holdable>() != null) return asset.GetComponentInChildren<Holdable>().holdableData.relativePosition;
            }
            //PROPS
            else if (paramName.Contains(":Prop"))
            {
                // "Length - 1 >= parentListIndex" is the same test as parentListIndex < Length.
                // Example: with 2 data entries, index 2 reads Vector3.zero.
                if (unit.m_propData != null && unit.m_propData.Length - 1 >= parentListIndex) return unit.m_propData[parentListIndex].m_positionOffset;
                else return Vector3.zero;
            }
        }
        //SCALE
        else if (paramName.Contains("Scale"))
        {
            //WEAPONS
            if (paramName.Contains(":LeftWeapon") && unit.LeftWeapon != null) return unit.LeftWeapon.transform.localScale;
            else if (paramName.Contains(":RightWeapon") && unit.RightWeapon != null) return unit.RightWeapon.transform.localScale;
            //PROPS
            else if (paramName.Contains(":Prop"))
            {
                // A prop with no data entry reads a scale of Vector3.one.
                if (unit.m_propData != null && unit.m_propData.Length - 1 >= parentListIndex) return unit.m_propData[parentListIndex].m_scale;
                else return Vector3.one;
            }
        }
        //ROTATION
        else if (paramName.Contains("Rotation"))
        {
            //WEAPONS
            if (paramName.Contains(":LeftWeapon") && unit.LeftWeapon != null) return unit.LeftWeapon.transform.localEulerAngles;
            else if (paramName.Contains(":RightWeapon") && unit.RightWeapon != null) return unit.RightWeapon.transform.localEulerAngles;
            //PROPS
            else if (paramName.Contains(":Prop"))
            {
                // A prop's rotation lives on an MC_SetRot component. The first read adds one,
                // seeded from the prop's localEulerAngles, so this read changes the prop.
                var prop = unit.m_props[parentListIndex];
                var setRot = prop.GetComponent<MC_SetRot>();
                if (setRot == null) 
                {
                    setRot = prop.AddComponent<MC_SetRot>();
                    setRot.Rotation = prop.transform.localEulerAngles;
                }
                return setRot.Rotation;
            }
        }
        else
        {
            // Reached only when none of the substring branches matched.
            return "ParamNotFound";
        }

        // Reached when a branch matched but no inner case returned, for example a weapon position
        // with no weapon set.
        return null;
    }

    /// <summary>
    /// Writes value into the unit and returns false only when no branch matches the name. Branches
    /// that match but change nothing still return true. Unboxing needs the exact boxed type:
    /// Vector3 for offsets, rotations and sizes, float for numbers, bool for flags, int for the
    /// dropdown. Unlike the read side, this method does not prune props first.
    /// </summary>
    public bool DataToAsset(string paramName, UnitBlueprint unit, object value, int listIndex, int parentListIndex)
    {
        if (paramName.StartsWith("MCE2:"))
        {
            return MC_Ed2Fields.Write(paramName, unit, value, listIndex, parentListIndex);
        }

        if (paramName.StartsWith("MCUE:"))
        {
            return MC_UnitEditorExtras.DataToAsset(paramName, unit, value, listIndex, parentListIndex);
        }

        if (paramName.StartsWith("MCU:"))
        {
            return MC_UnitPowerStore.DataToAsset(paramName, unit, value);
        }

        // Logged only after prefix dispatch, so writes handled by the extras classes do not appear
        // here.
        if (MCCreatorController._instance.DebugMode) {Debug.Log("+MC_AssetHandler_Unit.DataToAsset - " + paramName + " - " + value + " - " + listIndex + " - " + parentListIndex);}
        switch(paramName)
        {
            case "Name": MC_DatabaseMaster._instance.SetItemName(unit, (string)value, AssetType.UNIT); break;
            // A null value clears the icon; otherwise the DatabaseID is resolved in the ICON
            // table.
            case "SpriteIcon": unit.Entity.SpriteIcon = value == null ? null : (Sprite)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.ICON); break;
            case "UnitBase": ReplaceAsset(paramName, unit, value); break;
            // Values outside 0–3 leave TargetingComponent unchanged, because SetTargetingComponent
            // has no default case.
            case "TargetingComponent": SetTargetingComponent(unit, (int)value); break;
            case "RightWeapon": ReplaceAsset(paramName, unit, value); break;
            case "LeftWeapon": ReplaceAsset(paramName, unit, value); break;
            
            // Prop and Rider rows pass parentListIndex and CombatMove passes listIndex, matching
            // how the read side indexes each list.
            case "Prop": UpdateList(paramName, unit, value, parentListIndex); break;
            
            case "IsRangedUnit": SetRangedUnit(unit, value); break;
            case "movementSpeedMuiltiplier": SetMovementSpeed(unit, value); break;
            case "CombatMove": UpdateList(paramName, unit, value, listIndex); break;
            case "Rider": UpdateList(paramName, unit, value, parentListIndex); break;
            case "Mount": unit.Mount = value == null ? null : (UnitBlueprint)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.UNIT); break;
            // Both eye cases share one body. A missing base, EyeSpawner or eyeObject, or a value
            // that is not a Vector3, skips the write but still returns true.
            case "EyeOffset":
            case "EyeSize":
                EyeSpawner eyeSpawner = unit.UnitBase == null ? null : unit.UnitBase.GetComponentInChildren<EyeSpawner>();
                if (eyeSpawner == null || eyeSpawner.eyeObject == null || !(value is Vector3)) break;
                Vector3 value2 = (Vector3)value;
                // Size is forced positive with a 0.01 floor per axis. Example: (-2, 0, 0.5)
                // becomes (2, 0.01, 0.5).
                if (paramName == "EyeSize") value2 = new Vector3(Mathf.Max(0.01f, Mathf.Abs(value2.x)),Mathf.Max(0.01f, Mathf.Abs(value2.y)),Mathf.Max(0.01f, Mathf.Abs(value2.z)));
                // Applies to every direct child of eyeObject, while reads look only at child 0.
                foreach (Transform eyeTransform in eyeSpawner.eyeObject.transform)
                {
                    if (paramName == "EyeSize") eyeTransform.localScale = value2;
                    else eyeTransform.localPosition = value2;
                }
            break;
            default:
                if (paramName.Contains(":Rider"))
                {
                    // Uses the same index-to-MountPos mapping as the read side.
                    MountPos riderPos = unit.UnitBase.GetComponentsInChildren<MountPos>()[parentListIndex];
                    if (paramName.Contains("PositionOffset")) riderPos.transform.localPosition = (Vector3)value;
                    else if (paramName.Contains("Rotation")) { Quaternion rot = unit.UnitBase.GetComponentsInChildren<MountPos>()[parentListIndex].transform.localRotation; rot.eulerAngles = (Vector3)value; unit.UnitBase.GetComponentsInChildren<MountPos>()[parentListIndex].transform.localRotation = rot; }
                    else if (paramName.Contains("neverLetGo")) riderPos.neverLetGo = (bool)value;
                    else if (paramName.Contains("letGoAngle")) riderPos.letGoAngle = (float)value;
                    else if (paramName.Contains("jointStrength")) riderPos.jointStrength = (float)value;
                    else if (paramName.Contains("angularJointStrength")) riderPos.angularJointStrength = (float)value;
                    else if (paramName.Contains("angles")) riderPos.angles = (float)value;
                    else if (paramName.Contains("breakForce")) riderPos.breakForce = (float)value;
                    else if (paramName.Contains("dropMountWithinRange")) riderPos.dropMountWithinRange = (float)value;
                    else if (paramName.Contains("upwardsDropForce")) riderPos.upwardsDropForce = (float)value;
                    else if (paramName.Contains("forwardDropForce")) riderPos.forwardDropForce = (float)value;
                    else if (paramName.Contains("upwardDismountForce")) riderPos.upwardDismountForce = (float)value;
                    else if (paramName.Contains("forwardDismountForce")) riderPos.forwardDismountForce = (float)value;
                }
                //BODY SIZES
                else if (paramName.Contains("BodySize:"))
                {
                    // Both a DataHandler and a UnitRig must exist under the base. Otherwise no
                    // size changes, and the method still returns true.
                    DataHandler dataHandler = unit.UnitBase.GetComponentInChildren<DataHandler>();
                    UnitRig unitRig = unit.UnitBase.GetComponentInChildren<UnitRig>();
                    if (dataHandler != null && unitRig != null)
                    {
                        if (paramName.Contains(":Head") && dataHandler.head != null)
                        {
                            dataHandler.head.localScale = (Vector3)value;
                            // The rig's head is scaled through its parent transform, while the
                            // other parts scale the rig bone itself.
                            unitRig.m_head.parent.localScale = (Vector3)value;
                        }
                        if (paramName.Contains(":Chest") && dataHandler.torso != null)
                        {
                            dataHandler.torso.localScale = (Vector3)value;
                            unitRig.m_torso.localScale = (Vector3)value;
                        }
                        if (paramName.Contains(":Hips") && dataHandler.hip != null)
                        {
                            dataHandler.hip.transform.localScale = (Vector3)value;
                            unitRig.m_waist.transform.localScale = (Vector3)value;
                        }
                        if (paramName.Contains(":UpperLeg") && dataHandler.legLeft != null)
                        {
                            // Both sides get the same scale. Only the left DataHandler transform
                            // is checked before writing.
                            dataHandler.legLeft.localScale = (Vector3)value;
                            dataHandler.legRight.localScale = (Vector3)value;
                            unitRig.m_legLeft.localScale = (Vector3)value;
                            unitRig.m_legRight.localScale = (Vector3)value;
                        }
                        if (paramName.Contains(":LowerLeg") && dataHandler.footLeft != null)
                        {
                            dataHandler.footLeft.localScale = (Vector3)value;
                            dataHandler.footRight.localScale = (Vector3)value;
                            unitRig.m_footLeft.localScale = (Vector3)value;
                            unitRig.m_footRight.localScale = (Vector3)value;
                        }
                        if (paramName.Contains(":UpperArm") && dataHandler.leftArm != null)
                        {
                            dataHandler.leftArm.localScale = (Vector3)value;
                            dataHandler.rightArm.localScale = (Vector3)value;
                            unitRig.m_armLeft.localScale = (Vector3)value;
                            unitRig.m_armRight.localScale = (Vector3)value;
                        }
                        if (paramName.Contains(":ForeArm") && dataHandler.leftHand != null)
                        {
                            dataHandler.leftHand.localScale = (Vector3)value;
                            dataHandler.rightHand.localScale = (Vector3)value;
                            unitRig.m_wristLeft.localScale = (Vector3)value;
                            unitRig.m_wristRight.localScale = (Vector3)value;
                        }
                    }
                }
                //MATERIALS
                else if (paramName.Contains("Material:"))
                {
                    // listIndex is the material slot, and parentListIndex picks the prop when the
                    // target is ":Prop".
                    if (paramName.Contains(":LeftWeapon")) MC_AssetHandler._instance.SetMaterial(unit.LeftWeapon, AssetType.WEAPON, listIndex, (Material)value);
                    else if (paramName.Contains(":RightWeapon")) MC_AssetHandler._instance.SetMaterial(unit.RightWeapon, AssetType.WEAPON, listIndex, (Material)value);
                    else if (paramName.Contains(":Prop")) MC_AssetHandler._instance.SetMaterial(unit.m_props[parentListIndex], AssetType.PROP, listIndex, (Material)value);
                    else if (paramName.Contains(":UnitBase")) MC_AssetHandler._instance.SetMaterial(unit.UnitBase, AssetType.UNITBASE, listIndex, (Material)value);
                    else if (paramName.Contains(":GooglyEyes") && unit.UnitBase.GetComponentInChildren<EyeSpawner>() != null) MC_AssetHandler._instance.SetMaterial(unit.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject, AssetType.GOOGLYEYES, listIndex, (Material)value);
                }
                //POSITION
                else if (paramName.Contains("PositionOffset"))
                {
                    //WEAPONS
                    if (paramName.Contains(":LeftWeapon")) MC_AssetHandler_Weapon._instance.SetWeaponRelPos(unit.LeftWeapon, (Vector3)value);
                    else if (paramName.Contains(":RightWeapon")) MC_AssetHandler_Weapon._instance.SetWeaponRelPos(unit.RightWeapon, (Vector3)value);
                    else if (paramName.Contains(":Prop"))
                    {
                        // A prop with no data entry gets a fresh one, as the read side reads it.
                        PropItemData propData = (unit.m_propData != null && parentListIndex < unit.m_propData.Length) ? unit.m_propData[parentListIndex] : new PropItemData();
                        propData.m_positionOffset = (Vector3)value;
                        // The helper's returned array replaces m_propData, so a null or too-short
                        // array still ends up holding this entry.
                        unit.m_propData = unit.m_propData._UpdateOrAppendArray(parentListIndex, propData);
                    }
                }
                //SCALE
                else if (paramName.Contains("Scale"))
                {
                    //WEAPONS
                    if (paramName.Contains(":LeftWeapon")) MC_AssetHandler_Weapon._instance.SetWeaponScale(unit.LeftWeapon, (Vector3)value);
                    else if (paramName.Contains(":RightWeapon")) MC_AssetHandler_Weapon._instance.SetWeaponScale(unit.RightWeapon, (Vector3)value);
                    else if (paramName.Contains(":Prop"))
                    {
                        // Mirrors the offset write: it reuses the existing entry or creates a
                        // fresh one, so only m_scale changes.
                        PropItemData propData = (unit.m_propData != null && parentListIndex < unit.m_propData.Length) ? unit.m_propData[parentListIndex] : new PropItemData();
                        propData.m_scale = (Vector3)value;
                        unit.m_propData = unit.m_propData._UpdateOrAppendArray(parentListIndex, propData);
                    }
                }
                //ROTATION
                else if (paramName.Contains("Rotation"))
                {
                    //WEAPONS
                    if (paramName.Contains(":LeftWeapon")) MC_AssetHandler_Weapon._instance.SetWeaponRotation(unit.LeftWeapon, (Vector3)value);
                    else if (paramName.Contains(":RightWeapon")) MC_AssetHandler_Weapon._instance.SetWeaponRotation(unit.RightWeapon, (Vector3)value);
                    else if (paramName.Contains(":Prop"))
                    {
                        // Indexes m_props directly with parentListIndex. The rotation is stored on
                        // MC_SetRot, and the prop's transform is not changed here.
                        var prop = unit.m_props[parentListIndex];
                        var setRot = prop.GetComponent<MC_SetRot>();
                        if (setRot == null) 
                        {
                            setRot = prop.AddComponent<MC_SetRot>();
                        }
                        setRot.Rotation = (Vector3)value;
                    }
                }
                else
                {
                    // The only false result: the name matched none of the branches.
                    return false;
                }
            break;
        }
        // Every matched name returns true here, even when its branch changed nothing.
        return true;
    }

    /// <summary>
    /// Replaces the unit base or a weapon for a DatabaseID, or clears the slot when id is null. For
    /// the base, the old one is destroyed first, the chosen template's handlers decide the weapons,
    /// and the template is cloned last.
    /// </summary>
    private void ReplaceAsset(string paramName, UnitBlueprint unit, object id)
    {
        //UNIT BASE
        if (paramName == "UnitBase")
        {
            if (unit.UnitBase != null) MC_DatabaseMaster._instance.DestroyItem(unit.UnitBase, AssetType.UNITBASE);
            if (id == null)
            {
                unit.UnitBase = null;
                return;
            }
            GameObject item = (GameObject)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)id, AssetType.UNITBASE);
            // The handlers are checked on the database template before it is cloned. Example: a
            // base with neither handler clears both weapon fields without destroying them here.
            bool hasHoldingHandler = item.GetComponentInChildren<HoldingHandler>() != null;
            bool hasMultipleWeaponHandler = item.GetComponentInChildren<MultipleWeaponHandler>() != null;

            if (!hasHoldingHandler && !hasMultipleWeaponHandler)
            {
                unit.LeftWeapon = null;
                unit.RightWeapon = null;
            }
            
            //NEW UNITBASE REQUIRES 2 WEAPONS
            if (hasMultipleWeaponHandler)        
            {
                var defaultWeapon = MC_DatabaseMaster._instance.GetItemByIndex(0, AssetType.WEAPON);
                // Example: Left null and Right set gives Left a clone of Right. When both are
                // null, Left becomes a clone of database weapon 0 and Right then becomes a clone
                // of that new Left.
                if (unit.LeftWeapon == null) unit.LeftWeapon = unit.RightWeapon != null ? (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject(unit.RightWeapon, AssetType.WEAPON) : (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject(defaultWeapon, AssetType.WEAPON);
                if (unit.RightWeapon == null) unit.RightWeapon = unit.LeftWeapon != null ? (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject(unit.LeftWeapon, AssetType.WEAPON) : (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject(defaultWeapon, AssetType.WEAPON);
            }

            // The new base is cloned after the weapon decisions, so the weapon rules depend only
            // on the template's handlers.
            unit.UnitBase = (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject(item, AssetType.UNITBASE);
        }
        //UPDATE WEAPON(S)
        else if (paramName == "RightWeapon" || paramName == "LeftWeapon")
        {
            // Weapon handling depends on the handlers of the current, already cloned base. A base
            // with neither handler leaves both weapons unchanged.
            bool hasHoldingHandler = unit.UnitBase.GetComponentInChildren<HoldingHandler>() != null;
            bool hasMultipleWeaponHandler = unit.UnitBase.GetComponentInChildren<MultipleWeaponHandler>() != null;

            //SINGLE WEAPON HANDLER
            if (hasHoldingHandler)      
            {
                if (paramName == "LeftWeapon")
                {
                    if (unit.LeftWeapon != null) MC_DatabaseMaster._instance.DestroyItem(unit.LeftWeapon, AssetType.WEAPON);
                    // With a HoldingHandler a null id clears the slot. Otherwise the item is
                    // cloned straight from its DatabaseID.
                    unit.LeftWeapon = id == null ? null : (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID)id, AssetType.WEAPON);
                }
                else
                {
                    if (unit.RightWeapon != null) MC_DatabaseMaster._instance.DestroyItem(unit.RightWeapon, AssetType.WEAPON);
                    unit.RightWeapon = id == null ? null : (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID)id, AssetType.WEAPON);
                }
            }
            //MULTIWEAPON HANDLER
            else if (hasMultipleWeaponHandler)    
            {
                //do nothing without an id
                if (id == null) return;

                if (paramName == "LeftWeapon")
                {
                    if (unit.LeftWeapon != null) MC_DatabaseMaster._instance.DestroyItem(unit.LeftWeapon, AssetType.WEAPON);
                    unit.LeftWeapon = (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID)id, AssetType.WEAPON);
                }
                else
                {
                    if (unit.RightWeapon != null) MC_DatabaseMaster._instance.DestroyItem(unit.RightWeapon, AssetType.WEAPON);
                    unit.RightWeapon = (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID)id, AssetType.WEAPON);
                }
            }
        }
    }

    /// <summary>
    /// Copies the relevant blueprint array into a list, removes, replaces or appends the entry at
    /// listIndex, and writes a new array back. A null value means remove.
    /// </summary>
    private void UpdateList(string paramName, UnitBlueprint unit, object value, int listIndex)
    {
        //PROPS
        if (paramName.Contains("Prop"))
        {
            bool isNull = value == null;
            // A null m_props or m_propData counts as no props, as the read side counts it.
            var propsArray = new System.Collections.Generic.List<GameObject>(unit.m_props ?? new GameObject[0]);
            var propDataArray = new System.Collections.Generic.List<PropItemData>(unit.m_propData ?? new PropItemData[0]);
            
            //repair state if we had an entry
            if (isNull)
            {
                // The data entry is removed only when both lists have the same length; otherwise
                // m_propData is left as it is. The prop is destroyed after it leaves the list.
                GameObject objectToRemove = propsArray[listIndex];
                if (propDataArray.Count == propsArray.Count) propDataArray.RemoveAt(listIndex);
                propsArray.RemoveAt(listIndex);
                MC_DatabaseMaster._instance.DestroyItem(objectToRemove, AssetType.PROP);
            }
            //update/append state
            else
            {
                var newObject = (GameObject)MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID)value, AssetType.PROP);
                PropItemData propData = new PropItemData();
                // The hand is picked from the clone's name, case-insensitive, with "left" checked
                // first. A name containing both words gets LeftHand. Each replace or append starts
                // from a fresh PropItemData, so any earlier offset or scale at that index is
                // discarded.
                if (newObject.name.ToLowerInvariant().Contains("left")) propData.m_equip = UnitRig.EquipType.LeftHand;
                else if (newObject.name.ToLowerInvariant().Contains("right")) propData.m_equip = UnitRig.EquipType.RightHand;
                else propData.m_equip = UnitRig.EquipType.None;         //CLOTHES COME IN LAYERS
  
                //UPDATE
                if (listIndex < propsArray.Count) 
                {
                    // The old GameObject is destroyed before newObject takes its slot.
                    var c = propsArray[listIndex];  //get the old GameObject
                    MC_DatabaseMaster._instance.DestroyItem(c, AssetType.PROP);
                }
                // When listIndex is past the end, blank entries pad the data list first. Example:
                // 1 entry and listIndex 3 adds blanks at 1 and 2, then propData at 3.
                if (listIndex < propDataArray.Count) propDataArray[listIndex] = propData;
                //APPEND
                else
                {
                    while (propDataArray.Count < listIndex) propDataArray.Add(new PropItemData());
                    propDataArray.Add(propData);
                }
                
                // Unlike the data list, the prop list is not padded. An index past the end appends
                // at Count.
                if (listIndex < propsArray.Count) propsArray[listIndex] = newObject;
                else propsArray.Add(newObject);
            }

            unit.m_props = propsArray.ToArray();
            unit.m_propData = propDataArray.ToArray();
        }
        //UNIT COMBAT MOVES
        else if (paramName == "CombatMove")
        {
            // Combat moves are stored as the looked-up database objects, not clones. Removed
            // entries are dropped from the array without DestroyItem.
            var cmArray = new System.Collections.Generic.List<GameObject>(unit.objectsToSpawnAsChildren ?? new GameObject[0]);

            //ITEM REMOVED
            if (value == null) cmArray.RemoveAt(listIndex);
            else
            {
                //UPDATE
                GameObject item = (GameObject)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.COMBATMOVE);
                if (listIndex < cmArray.Count) { cmArray[listIndex] = item; } 
                //APPEND
                else { cmArray.Add(item); }
            }

            unit.objectsToSpawnAsChildren = cmArray.ToArray();
        }
        
        //UNIT RIDERS
        else if (paramName == "Rider")
        {
            // Riders are shared units looked up by GUID, not cloned. A null Riders array counts as
            // none.
            var riderArray = new System.Collections.Generic.List<UnitBlueprint>(GetRiders(unit) ?? new UnitBlueprint[0]);
            //ITEM REMOVED
            if (value == null) riderArray.RemoveAt(listIndex);
            else
            {
                // A rider is the shared UnitBlueprint from the database. It is neither cloned nor
                // destroyed when replaced.
                UnitBlueprint riderUnit = (UnitBlueprint)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.UNIT);
                //UPDATE
                if (listIndex < riderArray.Count) { riderArray[listIndex] = riderUnit; } 
                //APPEND
                else { riderArray.Add(riderUnit); }
            }
            // SetRiders also makes sure enough MountPos slots exist under the base for the new
            // count.
            SetRiders(unit, riderArray.ToArray());
        }
    }

    /// <summary>
    /// Example: value 2 gives Lerp(2, 1, 0.8) = 1.2, so animationMultiplier is 1.2 and
    /// stepMultiplier is about 0.833. Value 0.5 gives 0.9 and about 1.111.
    /// </summary>
    private void SetMovementSpeed(UnitBlueprint unit, object value)
    {
        unit.movementSpeedMuiltiplier = (float)value;
        unit.animationMultiplier = Mathf.Lerp(((float)value), 1f, 0.8f);
        unit.stepMultiplier = 1f / Mathf.Lerp(((float)value), 1f, 0.8f);
    }

    private void SetRangedUnit(UnitBlueprint unit, object value)
    {
        // Any existing movement components are discarded. The list holds exactly one component
        // afterwards, which is what IsRangedUnit reads back.
        if ((bool)value == true) unit.MovementComponents = new System.Collections.Generic.List<Landfall.TABS.AI.Components.Modifiers.IMovementComponent>(){new KeepRangedDistance()};
        else unit.MovementComponents = new System.Collections.Generic.List<Landfall.TABS.AI.Components.Modifiers.IMovementComponent>(){new KeepPreferredDistance()};
    }
	
	/// <summary>
	/// Returns the local position of the index-th MountPos in GetComponentsInChildren order. The
	/// index must be within that array.
	/// </summary>
	public Vector3 GetRiderOffset(UnitBlueprint unit, int index)
	{
		MountPos riderPos = new System.Collections.Generic.List<MountPos>(unit.UnitBase.GetComponentsInChildren<MountPos>())[index];
        return riderPos.transform.localPosition;
	}
    
    /// <summary>
    /// Reads the non-public instance field "Riders" through reflection. The result can be null when
    /// the blueprint has no riders set.
    /// </summary>
    public UnitBlueprint[] GetRiders(UnitBlueprint unit)
    {
        return (UnitBlueprint[])typeof(UnitBlueprint).GetField("Riders", 
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance).GetValue(unit);
    }

    /// <summary>
    /// When there are more riders than MountPos slots, copies of the first MountPos are made under
    /// the same parent at the same world position. Example: 1 slot and 3 riders gives 2 copies.
    /// Surplus slots are never removed, and growing needs at least one existing MountPos.
    /// </summary>
    public void SetRiders(UnitBlueprint unit, UnitBlueprint[] riders)
    {
        var riderPositions = new System.Collections.Generic.List<MountPos>(unit.UnitBase.GetComponentsInChildren<MountPos>());
        if (riderPositions.Count < riders.Length)
        {
            int offsetCount = riders.Length - riderPositions.Count;

            for (int i = 0; i < offsetCount; i++)
            {
                var newObject = Object.Instantiate(riderPositions[0].gameObject, riderPositions[0].transform.parent);
                newObject.transform.position = riderPositions[0].transform.position;
            }
        }

        typeof(UnitBlueprint).GetField("Riders", 
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance).SetValue(unit, riders);
    }
    
    /// <summary>
    /// Reads the Riders field through reflection and returns the entry at index, which must lie
    /// within the array.
    /// </summary>
    public UnitBlueprint GetRider(UnitBlueprint unit, int index)
    {
        var riders = (UnitBlueprint[])typeof(UnitBlueprint).GetField("Riders", 
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance).GetValue(unit);

        return riders[index];
    }

    /// <summary>
    /// A null Riders field counts as zero riders, which matches how UpdateList treats it.
    /// </summary>
    public int GetRiderCount(UnitBlueprint unit)
    {
        var riders = (UnitBlueprint[])typeof(UnitBlueprint).GetField("Riders", 
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance).GetValue(unit);

        if (riders == null)
        {
            return 0;
        }
        return riders.Length;
    }

    /// <summary>
    /// IsAssignableFrom makes a subclass map to its base class's index, and the checks run in this
    /// order. A type that matches none of them reads as 0, the same as EnemyLeastWeightTargeting.
    /// </summary>
    public int GetTargetingComponent(UnitBlueprint unit)
    {
        var tc = unit.TargetingComponent;

        if (typeof(EnemyLeastWeightTargeting).IsAssignableFrom(tc.GetType())) return 0;
        else if (typeof(FindNearestFriendTargeting).IsAssignableFrom(tc.GetType())) return 1;
        else if (typeof(FriendlyHighestPriceTargeting).IsAssignableFrom(tc.GetType())) return 2;
        else if (typeof(FriendlyLeastHealthTargeting).IsAssignableFrom(tc.GetType())) return 3;
        return 0;
    }

    /// <summary>
    /// Each call installs a new, default-constructed targeting instance, dropping any settings on
    /// the previous one.
    /// </summary>
    public void SetTargetingComponent(UnitBlueprint unit, int value)
    {
        switch(value)
        {
            case 0: unit.TargetingComponent = new EnemyLeastWeightTargeting(); break;
            case 1: unit.TargetingComponent = new FindNearestFriendTargeting(); break;
            case 2: unit.TargetingComponent = new FriendlyHighestPriceTargeting(); break;
            case 3: unit.TargetingComponent = new FriendlyLeastHealthTargeting(); break;
        }
    }

}
}
