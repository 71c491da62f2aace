/*
 * Builds the Unit Creator's faction editing form and moves values by parameter name between its
 * fields and a Faction asset. InitFields declares the fields, DataFromAsset reads each named value
 * for display, and DataToAsset writes edited values back, sending unit row edits through
 * UpdateList. Colour writes go through SetFactionColor, which forces full opacity and prefers a
 * near-matching entry from the game's faction colour palette. The private sort flag and the
 * blueprint cost cache are reached by reflection. While auto-sort is on, unit edits re-sort the
 * list by cost, and manual moves turn it off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DM;
using Landfall.TABS;
using GarneNo.Database;
using GarneNo.Fields;
using UnityEngine;

// Handles the Faction asset type in the Unit Creator.
namespace GarneNo.Assets
{
	internal class MC_AssetHandler_Faction
	{
		public static readonly MC_AssetHandler_Faction _instance = new MC_AssetHandler_Faction();

		/// <summary>
		/// Both reflected fields are looked up once; GetField yields null when no such field
		/// exists, so every use below checks for null first.
		/// </summary>
		private const BindingFlags AnyField = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private static readonly FieldInfo SortByCostField = typeof(Faction).GetField("m_sortByCost", AnyField);
		private static readonly FieldInfo CostCachedField = typeof(UnitBlueprint).GetField("calculatedCost", AnyField);

		// ------------------------------------------------------------------ fields UI

		public MC_UIGroup InitFields()
		{
			MC_UIGroup moduleGroup = new MC_UIGroup("ROOT", "EDIT FACTION", false, true);
			moduleGroup.AddData(UI_FieldType.SPACER, "", "",	AssetType.UNIT, false, true);
			moduleGroup.AddData(UI_FieldType.EDITTEXT, "Name",	"Faction Name",	AssetType.UNIT, false, true);
			moduleGroup.AddData(UI_FieldType.SPRITE, "SpriteIcon",	"Icon",	AssetType.UNIT, false, true);
			moduleGroup.AddData(UI_FieldType.BOOL, "m_displayFaction", "Display Faction",	AssetType.UNIT, false, true);
			moduleGroup.AddData(UI_FieldType.INT, "index",	"Index",	AssetType.UNIT, false, true);
			moduleGroup.AddData(UI_FieldType.BOOL, "m_hasFactionColor",	"Custom faction colour", AssetType.UNIT, true, true);
			moduleGroup.AddData(UI_FieldType.FACTION_COLOR, "m_FactionColor", "Faction colour",	AssetType.UNIT, false, true);
			moduleGroup.AddData(UI_FieldType.SPACER, "", "",	AssetType.UNIT, false, true);
			moduleGroup.AddData(UI_FieldType.BOOL, "m_autoSortByCost", "Auto-sort by cost",	AssetType.UNIT, true, true);
			moduleGroup.AddData(UI_FieldType.FACTION_SORT, "SortByCost",	"Sort by cost",	AssetType.UNIT, false, true);
			// Each row of this list is a FACTION_UNIT field named "Unit"; its position reaches the
			// handlers below as listIndex.
			moduleGroup.AddList("Units", "Units", new MC_UIData(UI_FieldType.FACTION_UNIT, "Unit", "Units", false, AssetType.UNIT, true), true, true, false);
			return moduleGroup;
		}

		// ------------------------------------------------------------------ asset -> UI

		public object DataFromAsset(string paramName, Faction faction, int listIndex, int parentListIndex)
		{
			switch (paramName)
			{
				case "Name":
					return MC_DatabaseMaster._instance.GetDisplayNameFromItem(faction, AssetType.FACTION);
				case "SpriteIcon":
					return faction.Entity.SpriteIcon;
				case "index":
					return faction.index;
				case "m_displayFaction":
					return faction.m_displayFaction;
				case "m_hasFactionColor":
					// An alpha of 0.01 or below counts as "no custom colour", the same threshold
					// HasColour and SetFactionColor use.
					return faction.m_FactionColor.a > 0.01f;
				case "m_FactionColor":
					return faction.m_FactionColor;
				case "m_autoSortByCost":
					return GetAutoSort(faction);
				case "SortByCost":
					// The label names the direction the next Faction_SortByCost click will use;
					// with auto-sort on, that is always cheapest first.
					return (!GetAutoSort(faction) && NextSortIsDescending(faction)) ? MC_Lang.T("Sort by cost (most expensive first)") : MC_Lang.T("Sort by cost (cheapest first)");
				case "Units":
					// The list field receives the row count here, not the units themselves.
					return faction.Units.Length;
				case "Unit":
					return faction.Units[listIndex].Entity.GUID;
			}

			// Unknown names return this string rather than null.
			return "ParamNotFound";
		}

		// ------------------------------------------------------------------ UI -> asset

		public bool DataToAsset(string paramName, Faction faction, object value, int listIndex, int parentListIndex)
		{
			switch (paramName)
			{
				case "Name":
					MC_DatabaseMaster._instance.SetItemName(faction, (string)value, AssetType.FACTION);
					break;
				case "SpriteIcon":
					// A null value clears the icon; otherwise the value is a DatabaseID looked up
					// among icons.
					faction.Entity.SpriteIcon = value == null ? null : (Sprite)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.ICON);
					break;
				case "index":
					faction.index = (int)value;
					break;
				case "m_displayFaction":
					faction.m_displayFaction = (bool)value;
					break;
				case "m_autoSortByCost":
					SetAutoSort(faction, (bool)value);
					break;
				case "m_hasFactionColor":
					// Switching the colour on keeps an existing usable colour or falls back to
					// DefaultColor; switching it off stores Color.clear.
					SetFactionColor(faction, (bool)value ? (HasColour(faction) ? faction.m_FactionColor : DefaultColor()) : Color.clear);
					break;
				case "m_FactionColor":
					SetFactionColor(faction, (Color)value);
					break;
				case "Unit":
					// For a single row, listIndex is the row being replaced or cleared.
					UpdateList(paramName, faction, value, listIndex);
					break;
				case "Units":
					UpdateList(paramName, faction, value, faction.Units.Length);
					break;
				default:
					// False tells the caller this name was not handled.
					return false;
			}

			return true;
		}

		// ------------------------------------------------------------------ Unit list buttons

		public void Faction_RemoveUnit(MC_UIData dataField)
		{
			int index = dataField.ListIndex;
			Faction faction = (Faction)MCCreatorController._instance.ActiveAsset;
			// The array is copied into a list to remove the row, then written back as a new array.
			List<UnitBlueprint> units = new List<UnitBlueprint>(faction.Units);
			units.RemoveAt(index);
			faction.Units = units.ToArray();
		}

		// Unit cost. Only force a re-price for auto (weighted)
		// pricing, never over a deliberate cost override. GetUnitCost() caches in its
		// getter, so a change to the parts would otherwise not be seen until recalculated.
		public static uint UnitCost(UnitBlueprint unit, bool recalculate = false)
		{
			if (unit == null)
			{
				return 0;
			}

			try
			{
				// Clearing the cached flag makes the next GetUnitCost call compute the cost again;
				// without the reflected field, the cached value is read as is.
				if (recalculate && CostCachedField != null && !unit.useCustomCost && unit.forceCost == 0)
				{
					CostCachedField.SetValue(unit, false);
				}

				return unit.GetUnitCost(true);
			}
			catch (Exception)
			{
				// Any failure reads as a cost of zero, so such units sort as the cheapest.
				return 0;
			}
		}

		// -- Faction colour helpers.

		// The faction's colour, or clear when there is no faction.
		public static Color GetFactionColor(Faction faction)
		{
			if (faction == null)
			{
				return Color.clear;
			}

			return faction.m_FactionColor;
		}

		// Whether the faction has a usable custom colour.
		public static bool HasColour(Faction faction)
		{
			return faction != null && faction.m_FactionColor.a > 0.01f;
		}

		// Whether two colours match closely, ignoring alpha.
		public static bool SameColour(Color a, Color b)
		{
			// A tolerance of 0.004 is about one step of an 8-bit channel (1/255 ≈ 0.0039).
			return Mathf.Abs(a.r - b.r) < 0.004f && Mathf.Abs(a.g - b.g) < 0.004f && Mathf.Abs(a.b - b.b) < 0.004f;
		}

		// Hex string for a colour, ignoring alpha.
		public static string Hex(Color c)
		{
			// Converting to Color32 gives 0 to 255 per channel, so (1, 0, 0) becomes "#FF0000".
			Color32 c32 = c;
			return "#" + c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2");
		}

		public static Color DefaultColor()
		{
			try
			{
				// Use the first entry of the custom faction colour database
				CustomFactionColorDatabase.CustomFactionColor[] palette = DM.ContentDatabase.Instance().GetCustomFactionColorDatabase().CustomFacionColors;
				// A null or empty palette, or any exception while reading it, falls through to the
				// fixed fallback colour.
				if (palette != null && palette.Length > 0)
				{
					Color c0 = palette[0].m_Color;
					// Alpha is forced to 1 so HasColour treats the result as a set colour.
					c0.a = 1f;
					return c0;
				}
			}
			catch (Exception)
			{
			}

			// bronze/gold, fallback
			return new Color(0.83f, 0.69f, 0.22f, 1f);
		}

		// Sets, or clears it with a fully transparent colour.
		public static void SetFactionColor(Faction faction, Color colour)
		{
			if (faction == null)
			{
				return;
			}

			// Near-transparent input clears the colour outright, so the palette is never searched
			// for it.
			if (colour.a <= 0.01f)
			{
				faction.m_FactionColor = Color.clear;
				return;
			}

			colour.a = 1f;

			// prefer the stock game palette entry when it is a near match
			CustomFactionColorDatabase.CustomFactionColor match = null;
			try
			{
				CustomFactionColorDatabase.CustomFactionColor[] palette = ContentDatabase.Instance().GetCustomFactionColorDatabase().CustomFacionColors;
				// The loop stops at the first palette entry within SameColour's tolerance.
				for (int i = 0; palette != null && i < palette.Length && match == null; i++)
				{
					if (SameColour(palette[i].m_Color, colour))
					{
						match = palette[i];
					}
				}
			}
			catch (Exception)
			{
			}

			// not a stock palette entry, so make a new one for this colour
			try
			{
				if (match == null)
				{
					// With no stock match, a palette entry is built from the colour itself.
					match = new CustomFactionColorDatabase.CustomFactionColor();
					match.m_Color = colour;
				}

				faction.CustomFactionColor = match;
			}
			catch (Exception)
			{
			}

			// m_FactionColor is set even if the palette steps above threw.
			faction.m_FactionColor = colour;
		}

		// -- Auto-sort (Faction.m_sortByCost), field not property

		public static bool GetAutoSort(Faction faction)
		{
			// Reads false when the faction is null or the field was not found.
			return faction != null && SortByCostField != null && (bool)SortByCostField.GetValue(faction);
		}

		// Turns auto-sort on or off without disturbing the unit order.
		public static void SetAutoSortFlag(Faction faction, bool on)
		{
			if (faction != null && SortByCostField != null)
			{
				SortByCostField.SetValue(faction, on);
			}
		}

		// Turn auto-sort on or off, sorting when switching it on.
		public void SetAutoSort(Faction faction, bool on)
		{
			SetAutoSortFlag(faction, on);
			if (on)
			{
				// Turning auto-sort on sorts cheapest first; turning it off leaves the current
				// order.
				SortByCost(faction, false);
			}
		}

		// Whether one click would sort descending: already ascending, or unsorted (already descending goes back ascending).
		public bool NextSortIsDescending(Faction faction)
		{
			UnitBlueprint[] units = faction.Units;
			// Fewer than two units read as "not descending", so the label shows cheapest first.
			if (units == null || units.Length < 2)
			{
				return false;
			}

			// Any decrease returns false, and at least one strict increase is needed: costs 100,
			// 100, 200 give true, 100, 100 gives false, and 200, 100 gives false.
			bool ascending = false;
			for (int i = 1; i < units.Length; i++)
			{
				uint prev = UnitCost(units[i - 1]);
				uint cur = UnitCost(units[i]);
				if (cur < prev)
				{
					return false;
				}

				ascending |= cur > prev;
			}

			return ascending;
		}

		public void SortByCost(Faction faction, bool descending)
		{
			UnitBlueprint[] units = faction.Units;
			if (units == null || units.Length < 2)
			{
				return;
			}

			// price every unit once up front so the sort compares cached costs, and
			// so a part change since the last read is reflected rather than stale.
			List<KeyValuePair<UnitBlueprint, uint>> priced = new List<KeyValuePair<UnitBlueprint, uint>>();
			foreach (UnitBlueprint unit in units)
			{
				// Costs are recomputed here, whereas NextSortIsDescending reads them without
				// recalculation.
				priced.Add(new KeyValuePair<UnitBlueprint, uint>(unit, UnitCost(unit, true)));
			}

			// OrderBy and OrderByDescending are stable, so units of equal cost keep their relative
			// order.
			IEnumerable<KeyValuePair<UnitBlueprint, uint>> sorted = descending
				? priced.OrderByDescending(p => p.Value)
				: priced.OrderBy(p => p.Value);

			faction.Units = sorted.Select(p => p.Key).ToArray();
		}

		public void Faction_SortByCost()
		{
			Faction faction = (Faction)MCCreatorController._instance.ActiveAsset;
			// With auto-sort on, a click sorts cheapest first; otherwise it toggles between the
			// two directions.
			SortByCost(faction, !GetAutoSort(faction) && NextSortIsDescending(faction));
		}

		public void Faction_MoveUp(MC_UIData dataField)
		{
			int index = dataField.ListIndex;
			if (index > 0)
			{
				Faction fac = (Faction)MC_FieldMaster._instance.GetActiveFieldHolder().AssetItem;
				List<UnitBlueprint> units = new List<UnitBlueprint>(fac.Units);
				int num = index - 1;
				// The swap reads both values from the untouched original array, so no temporary
				// variable is needed.
				units[num] = fac.Units[index];
				units[index] = fac.Units[num];
				fac.Units = units.ToArray();
				// A manual reorder turns auto-sort off, so later edits do not re-sort the chosen
				// order away.
				SetAutoSortFlag(fac, false);
			}
		}

		public void Faction_MoveDown(MC_UIData dataField)
		{
			int index = dataField.ListIndex;
			Faction fac = (Faction)MC_FieldMaster._instance.GetActiveFieldHolder().AssetItem;
			// Moving down from the last row does nothing.
			if (index < fac.Units.Length - 1)
			{
				List<UnitBlueprint> units = new List<UnitBlueprint>(fac.Units);
				int num = index + 1;
				units[num] = fac.Units[index];
				units[index] = fac.Units[num];
				fac.Units = units.ToArray();
				SetAutoSortFlag(fac, false);
			}
		}

		private void UpdateList(string paramName, Faction fac, object value, int listIndex)
		{
			if (paramName != "Unit")
			{
				return;
			}

			List<UnitBlueprint> blueprints = new List<UnitBlueprint>(fac.Units);
			if (value == null)
			{
				// A null value removes the row at listIndex.
				blueprints.RemoveAt(listIndex);
			}
			else
			{
				UnitBlueprint blueprint = (UnitBlueprint)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.UNIT);
				// An index at or past the end appends a new unit instead of replacing one.
				if (listIndex < blueprints.Count)
				{
					blueprints[listIndex] = blueprint;
				}
				else
				{
					blueprints.Add(blueprint);
				}
			}

			fac.Units = blueprints.ToArray();
			// After each change, the list is re-sorted cheapest first while auto-sort is on.
			if (GetAutoSort(fac))
			{
				SortByCost(fac, false);
			}
		}
	}
}
