/*
 * Connects the faction editor to Faction objects. InitFields lays out the parameter names the
 * editor shows, and DataFromAsset and DataToAsset map those same names onto faction fields, so a
 * name added to one must also be handled in the others. Unit rows are read by index and written
 * through UpdateList, while the remove and move actions rebuild the Units array.
 */
using Landfall.TABS;
using System.Collections.Generic;
using GarneNo.Fields;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo.Assets
{
    internal class MC_AssetHandler_Faction
    {
        public static readonly MC_AssetHandler_Faction _instance = new MC_AssetHandler_Faction();

        public MC_UIGroup InitFields()
        {
            MC_UIGroup fg = new MC_UIGroup("ROOT", "EDIT FACTION", false, true);
            fg.AddData(UI_FieldType.SPACER, "", "", AssetType.UNIT, false, true);
            fg.AddData(UI_FieldType.EDITTEXT, "Name", "Faction Name", AssetType.UNIT, false, true);
            fg.AddData(UI_FieldType.SPRITE, "SpriteIcon", "Icon", AssetType.UNIT, false, true);
            fg.AddData(UI_FieldType.BOOL, "m_displayFaction", "Display Faction", AssetType.UNIT, false, true);
            fg.AddData(UI_FieldType.INT, "index", "Index", AssetType.UNIT, false, true);
            fg.AddData(UI_FieldType.SPACER, "", "", AssetType.UNIT, false, true);
            // The list entry "Units" reports its length through DataFromAsset, and each row is a
            // "Unit" field addressed by its ListIndex.
            fg.AddList("Units", "Units", new MC_UIData(UI_FieldType.FACTION_UNIT, "Unit", "Units", false, AssetType.UNIT, true), true, true, false);

            return fg;
        }

        /// <summary>
        /// Unknown names return the sentinel "ParamNotFound", which makes the generic handler fall
        /// back to its own lookup. "Units" gives the count and "Unit" gives the GUID at listIndex.
        /// </summary>
        public object DataFromAsset(string paramName, Faction faction, int listIndex, int parentListIndex)
        {
            if (paramName == "Name") return Database.MC_DatabaseMaster._instance.GetDisplayNameFromItem(faction, AssetType.FACTION);
            if (paramName == "SpriteIcon") return faction.Entity.SpriteIcon;
            if (paramName == "index") return faction.index;
            if (paramName == "m_displayFaction") return faction.m_displayFaction;
            if (paramName == "Units") return faction.Units.Length;
            if (paramName == "Unit") return faction.Units[listIndex].Entity.GUID;

            return "ParamNotFound";
        }

        /// <summary>
        /// Returns true when the name was handled. A null SpriteIcon clears the icon; any other
        /// value is a DatabaseID resolved to an icon sprite.
        /// </summary>
        public bool DataToAsset(string paramName, Faction faction, object value, int listIndex, int parentListIndex)
        {
            if (paramName == "Name") Database.MC_DatabaseMaster._instance.SetItemName(faction, (string)value, AssetType.FACTION);
            else if (paramName == "SpriteIcon") faction.Entity.SpriteIcon = value == null ? null : (Sprite)Database.MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.ICON);
            else if (paramName == "index") faction.index = (int)value;
            else if (paramName == "m_displayFaction") faction.m_displayFaction = (bool)value;
            else if (paramName == "Unit") UpdateList(paramName, faction, value, listIndex);
            else if (paramName == "Units") UpdateList(paramName, faction, value, faction.Units.Length);
            else return false;
            return true;
        }

        /// <summary>
        /// Removes the row at the field's list index from the Units array of the creator's active
        /// asset.
        /// </summary>
        public void Faction_RemoveUnit(MC_UIData dataField)
        {
            int index = dataField.ListIndex;
            Faction faction = (Faction)MCCreatorController._instance.ActiveAsset;

            // Remove Unit At Index
            List<UnitBlueprint> unitList = new List<UnitBlueprint>(faction.Units);
            unitList.RemoveAt(index);
            faction.Units = unitList.ToArray();
        }

        /// <summary>
        /// Swaps a row with the one above it; for example, index 2 trades places with index 1. The
        /// first row is left alone.
        /// </summary>
        public void Faction_MoveUp(MC_UIData dataField)
        {
            int index = dataField.ListIndex;

            if (index > 0)
            {
                Faction faction = (Faction)MC_FieldMaster._instance.GetActiveFieldHolder().AssetItem;
                List<UnitBlueprint> envList = new List<UnitBlueprint>(faction.Units);
                envList[index - 1] = faction.Units[index];
                envList[index] = faction.Units[index - 1];
                faction.Units = envList.ToArray();
            }
        }

        /// <summary>
        /// Swaps a row with the one below it; the last row, at index Length - 1, cannot move down.
        /// </summary>
        public void Faction_MoveDown(MC_UIData dataField)
        {
            int index = dataField.ListIndex;
            Faction faction = (Faction)MC_FieldMaster._instance.GetActiveFieldHolder().AssetItem;
            if (index < faction.Units.Length - 1)
            {
                List<UnitBlueprint> envList = new List<UnitBlueprint>(faction.Units);
                envList[index + 1] = faction.Units[index];
                envList[index] = faction.Units[index + 1];
                faction.Units = envList.ToArray();
            }
        }

        /// <summary>
        /// For "Unit", null removes the row at listIndex. Otherwise the unit is looked up by ID and
        /// replaces that row, or is appended when listIndex is at or past the end; for example,
        /// listIndex 3 on three units adds a fourth.
        /// </summary>
        void UpdateList(string paramName, Faction fac, object value, int listIndex)
        {
            if (paramName == "Unit")
            {
                List<UnitBlueprint> units = new List<UnitBlueprint>(fac.Units);
                if (value == null)
                    units.RemoveAt(listIndex);
                else
                { 
                    UnitBlueprint unit = (UnitBlueprint)Database.MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.UNIT);
                    if (listIndex < units.Count)
                        units[listIndex] = unit;
                    else
                        units.Add(unit);
                }
                fac.Units = units.ToArray();
            }
        }
    }
}
