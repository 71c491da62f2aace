/*
 * A collapsible list element that builds one row per entry by cloning a template element. Redraw
 * reads the entry count from the asset data, destroys the old rows, clones the template for each
 * index, sets list indexes and parents, then moves the rows under the list's content area and
 * redraws them. An optional add-row field is kept after the rows. Toggle and SetVisible show or
 * hide the rows and the add field according to IsOpen and whether the header is visible.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo.Fields
{
    public class MC_UIList : MC_UIElement
    {
        public UI_ElementType ListType;
        public MC_UIElement ListItem;
        public MC_UIField ListAddItem;
        public bool ListAddable;
        /// <summary>
        /// Row count from the last Redraw; -1 when the asset data is null, which makes the build
        /// loop run zero times.
        /// </summary>
        int ListCount;

        public bool IsOpen = true;

        public MC_UIList(string paramName, string displayName, MC_UIElement listItem, bool isAddable = true, bool affectsParent = false, bool headVisible = true) : base(UI_ElementType.LIST, paramName, displayName, UI_FieldType.TOGGLE, affectsParent)
        {
            ListItem = listItem;
            // Set on the template, from which every row is cloned.
            ListItem.AffectsParent = true;
            ListType = listItem.ElementType;
            ListAddable = isAddable;


            FieldItem = new MC_UIField(UI_FieldType.TOGGLE, this, headVisible, true);

            if (ListAddable)
            {
                // The add field starts hidden inside the list's content area; Toggle, SetVisible
                // and Redraw show it only while the list is open.
                ListAddItem = new MC_UIField(UI_FieldType.FACTION_ADDUNIT, this, true, true);
                ListAddItem.UpdateField(ListItem.DisplayName);
                ListAddItem.fieldObject.transform.SetParent(FieldItem.GroupFieldContent);
                ListAddItem.fieldObject.SetActive(false);
            }
        }
        public override void Toggle()
        {
            this.IsOpen = !this.IsOpen;
            FieldItem.Toggle(IsOpen);

            foreach (MC_UIElement element in this.ChildList)
            {
                element.SetVisible(this.IsOpen);
            }
            if (ListAddable)
                this.ListAddItem.fieldObject.SetActive(IsOpen);

            LayoutRebuilder.ForceRebuildLayoutImmediate(MCCreator._instance.ContentPanel.GetComponent<UnityEngine.RectTransform>());
        }

        public override void SetVisible(bool visible)
        {
            FieldItem.fieldObject.SetActive(visible);
            // Rows show when the list is open or its header is hidden; a visible but closed list
            // shows only its header and leaves its children as they are.
            if ((visible && this.IsOpen) || (visible && !this.FieldItem.HeadVisible))
            {
                foreach (MC_UIElement element in this.ChildList)
                    element.SetVisible(true);

                if (ListAddable)
                    this.ListAddItem.fieldObject.SetActive(true);
            }
            else if (visible) { /* Don't activate any children objects */ }
            else
            {
                foreach (MC_UIElement element in this.ChildList)
                    element.SetVisible(false);

                if (ListAddable)
                    this.ListAddItem.fieldObject.SetActive(false);
            }
        }
        public override void Redraw()
        {
            // Each redraw rebuilds the rows from scratch, so the old rows are destroyed and the
            // list emptied before the count is read.
            foreach (MC_UIElement child in ChildList)
            {
                child.Destroy();
            }

            ChildList.Clear();

            object _dataFromAsset = this.DataFromAsset();
            // The asset value is cast to int, so DataFromAsset must return a boxed int or null;
            // for example, 3 yields rows with ListIndex 0, 1 and 2.
            ListCount = (_dataFromAsset == null) ? -1 : (int)_dataFromAsset;

            for (int i = 0; i < ListCount; i++)
            {
                MC_UIElement group = ListItem.GetClone();
                group.ListIndex = i;
                // Rows keep the outermost index: if this list has ParentListIndex 2, each row gets
                // 2; if it has -1, each row gets this list's ListIndex.
                group.ParentListIndex = (ParentListIndex != -1) ? ParentListIndex : ListIndex;
                group.ParentElement = this;
                group.FieldItem.fieldObject.SetActive(true);
                // A nested list row passes this list's ListIndex to its own template, while other
                // rows attach their children directly.
                if (group.ElementType == UI_ElementType.LIST)
                {
                    //Update Nested List
                    ((MC_UIList)group).ListItem.ListIndex = this.ListIndex;
                }
                else if (group.ChildList != null)
                {
                    for (int j = 0; j < group.ChildList.Count; j++)
                    {
                        // Each child points at this row's index and object, and its field moves
                        // into the row's content area so it renders inside the row.
                        group.ChildList[j].ParentListIndex = group.ListIndex;
                        group.ChildList[j].ParentElement = group;
                        group.ChildList[j].FieldItem.fieldObject.transform.SetParent(group.FieldItem.GroupFieldContent);
                        group.ChildList[j].FieldItem.fieldObject.SetActive(true);
                    }
                }
                ChildList.Add(group);

                
            }
            // Reparenting, redrawing and activating run in a second pass once all rows exist; rows
            // are active only while the list is open.
            foreach (MC_UIElement element in this.ChildList)
            {
                element.FieldItem.fieldObject.transform.SetParent(this.FieldItem.GroupFieldContent);
                element.Redraw();
                element.FieldItem.fieldObject.SetActive(IsOpen);
            }
            if (ListAddable)
            {
                this.ListAddItem.fieldObject.SetActive(IsOpen);
                // Moves the add field after the newly parented rows so it stays at the bottom.
                ListAddItem.fieldObject.transform.SetAsLastSibling();
            }
        }

        public override void Destroy()
        {
            // The template is destroyed separately because it is not in ChildList.
            base.Destroy();
            if (this.ListItem != null)
                this.ListItem.Destroy();
        }

        public override MC_UIElement GetClone()
        {
            // The clone gets a fresh copy of the template and keeps IsOpen, but has no rows; they
            // are built on its next Redraw.
            return new MC_UIList(ParamName, DisplayName, ListItem.GetClone(), ListAddable, AffectsParent, FieldItem.HeadVisible) { IsOpen = IsOpen };
        }
    }
}
