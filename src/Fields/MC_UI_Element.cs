/*
 * Defines three tree-node kinds for the editor UI: a collapsible group, a list that rebuilds its
 * rows from asset data by cloning a template element, and a search field. Group and list share one
 * open/close pattern. Toggle flips IsOpen, pushes visibility to the children, then forces the
 * shared content panel to re-lay-out at once. SetVisible cascades down the tree, and Redraw
 * reparents each child's field object under the owner's content area, so the GameObject hierarchy
 * mirrors ChildList. GetClone produces fresh copies, which lists use as rows.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo.Fields
{
	public class MC_UIGroup : MC_UIElement
	{
		public bool IsOpen = true;

		public MC_UIGroup(string paramName, string displayName, bool affectsParent = false, bool headVisible = true) : base(UI_ElementType.GROUP, paramName, displayName, UI_FieldType.TOGGLE, affectsParent)
		{
			FieldItem = new MC_UIField(UI_FieldType.TOGGLE, this, headVisible, true);
		}

		public override void Toggle()
		{
			IsOpen = !IsOpen;
			FieldItem.Toggle(IsOpen);
			foreach (MC_UIElement child in ChildList)
				child.SetVisible(IsOpen);
			// Rebuilds immediately so the panel's sizes reflect the newly shown or hidden children
			// in this same frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(MCCreator._instance.ContentPanel.GetComponent<RectTransform>());
		}

		public override void SetVisible(bool visible)
		{
			FieldItem.fieldObject.SetActive(visible);
			// && binds tighter than ||. If visible but closed with a visible head, neither branch
			// runs, and the children keep the hidden state that Toggle gave them.
			if (visible && IsOpen || (visible && !FieldItem.HeadVisible))
			{
				foreach (MC_UIElement child in ChildList)
					child.SetVisible(true);
			}
			else if (!visible)
			{
				foreach (MC_UIElement child in ChildList)
					child.SetVisible(false);
			}
		}

		public override void Redraw()
		{
			foreach (MC_UIElement child in ChildList)
			{
				child.FieldItem.fieldObject.transform.SetParent(FieldItem.GroupFieldContent);
				child.Redraw();
				// A closed group keeps its redrawn children inactive.
				child.FieldItem.fieldObject.SetActive(IsOpen);
			}
		}

		public override MC_UIElement GetClone()
		{
			// Children are cloned recursively, so the copy shares no elements with this group.
			MC_UIGroup clone = new MC_UIGroup(ParamName, DisplayName, AffectsParent, FieldItem.HeadVisible) {ListIndex = ListIndex};
			clone.IsOpen = IsOpen;
			foreach (MC_UIElement child in ChildList)
				clone.ChildList.Add(child.GetClone());

			return clone;
		}
	}

	public class MC_UIList : MC_UIElement
	{
		public UI_ElementType ListType;

		public MC_UIElement ListItem;
		public MC_UIField ListAddItem;
		public bool ListAddable;
		public bool IsOpen = true;

		private int ListCount;

		public MC_UIList(string paramName, string displayName, MC_UIElement listItem, bool isAddable = true, bool affectsParent = false, bool headVisible = true) : base(UI_ElementType.LIST, paramName, displayName, UI_FieldType.TOGGLE, affectsParent)
		{
			ListItem = listItem;
			// Flags the template as affecting its parent. Group and list clones pass this flag on
			// to every row built from it.
			ListItem.AffectsParent = true;
			ListType = listItem.ElementType;
			ListAddable = isAddable;
			FieldItem = new MC_UIField(UI_FieldType.TOGGLE, this, headVisible, true);
			if (ListAddable)
			{
				// The add-row control lives inside the list's content area and stays hidden until
				// Toggle, SetVisible or Redraw shows it.
				ListAddItem = new MC_UIField(UI_FieldType.FACTION_ADDUNIT, this, true, true);
				ListAddItem.UpdateField(ListItem.DisplayName);
				ListAddItem.fieldObject.transform.SetParent(FieldItem.GroupFieldContent);
				ListAddItem.fieldObject.SetActive(false);
			}
		}

		public override void Toggle()
		{
			IsOpen = !IsOpen;
			FieldItem.Toggle(IsOpen);
			foreach (MC_UIElement child in ChildList)
				child.SetVisible(IsOpen);
			if (ListAddable) ListAddItem.fieldObject.SetActive(IsOpen);
			LayoutRebuilder.ForceRebuildLayoutImmediate(MCCreator._instance.ContentPanel.GetComponent<RectTransform>());
		}

		public override void SetVisible(bool visible)
		{
			FieldItem.fieldObject.SetActive(visible);
			if (visible && IsOpen || (visible && !FieldItem.HeadVisible))
			{
				foreach (MC_UIElement child in ChildList)
					child.SetVisible(true);
				// Rows are shown first, and the add control only exists when the list is addable.
				if (!ListAddable) return;
				ListAddItem.fieldObject.SetActive(true);
			}
			else if (!visible)
			{
				foreach (MC_UIElement child in ChildList)
					child.SetVisible(false);
				if (ListAddable) ListAddItem.fieldObject.SetActive(false);
			}
		}

		public override void Redraw()
		{
			// Existing rows are destroyed rather than reused, so each Redraw starts from the
			// template.
			foreach (MC_UIElement t in ChildList)
				t.Destroy();
			ChildList.Clear();

			var fetch = DataFromAsset();
			// A null count becomes -1, so the loop below builds no rows. A count of 3 builds rows
			// with ListIndex 0, 1 and 2.
			ListCount = (fetch == null) ? -1 : (int)fetch;
			for (var i = 0; i < ListCount; i++)
			{
				MC_UIElement clone = ListItem.GetClone();
				clone.ListIndex = i;
				// Nested lists pass down the parent's list index if one is set; otherwise they
				// pass their own.
				clone.ParentListIndex = (ParentListIndex != -1) ? ParentListIndex : ListIndex;
				clone.ParentElement = this;
				clone.FieldItem.fieldObject.SetActive(true);

				if (clone.ElementType == UI_ElementType.LIST)
				{
					((MC_UIList)clone).ListItem.ListIndex = ListIndex;
				}
				else if (clone.ChildList != null)
				{
					// Each child of a group-style row records the row's index and owner and moves
					// under the row's content area.
					for (var j = 0; j < clone.ChildList.Count; j++)
					{
						clone.ChildList[j].ParentListIndex = clone.ListIndex;
						clone.ChildList[j].ParentElement = clone;
						clone.ChildList[j].FieldItem.fieldObject.transform.SetParent(clone.FieldItem.GroupFieldContent);
						clone.ChildList[j].FieldItem.fieldObject.SetActive(true);
					}
				}

				ChildList.Add(clone);
			}

			// Rows are attached and redrawn only after all are built, and their shown state
			// follows IsOpen.
			foreach (MC_UIElement child in ChildList)
				{
					child.FieldItem.fieldObject.transform.SetParent(FieldItem.GroupFieldContent);
					child.Redraw();
					child.FieldItem.fieldObject.SetActive(IsOpen);
				}

			if (!ListAddable) return;
			ListAddItem.fieldObject.SetActive(IsOpen);
			// Keeps the add control below the freshly added rows.
			ListAddItem.fieldObject.transform.SetAsLastSibling();
		}


		public override MC_UIElement GetClone()
		{
			// Only the template and settings are copied; rows are regenerated by Redraw.
			return new MC_UIList(ParamName, DisplayName, ListItem.GetClone(), ListAddable, AffectsParent, FieldItem.HeadVisible) { IsOpen = IsOpen};
		}
	}

	public class MC_UIFinder : MC_UIElement
	{
		public AssetType assetType;

		/// <summary>
		/// The search field has no names and a hidden head, so it shows only its input.
		/// </summary>
		public MC_UIFinder(AssetType Type) : base(UI_ElementType.DATA, "", "", UI_FieldType.SEARCHFIELD, false)
		{
			assetType = Type;
			FieldItem = new MC_UIField(UI_FieldType.SEARCHFIELD, this, false, false);
		}

		public override void SetVisible(bool visible)
		{
			FieldItem.fieldObject.SetActive(visible);
		}

		public override void Redraw()
		{
		}

		public override MC_UIElement GetClone()
		{
			return new MC_UIFinder(assetType) { ListIndex = ListIndex};
		}
	}
}
