/*
 * Represents one node in a tree of editor UI elements, each holding its children, its parent and
 * the on-screen field item that draws it. The Add methods build typed children, append them to
 * ChildList and link them back to this node, so a whole panel is built by chaining calls from a
 * root. Values move between a node and the edited asset through the asset handler singleton, which
 * is addressed by ParamName together with the two list indices. Writes also go to gizmo tracking
 * and undo, then trigger a model refresh unless refreshing is held off.
 */
using GarneNo.Assets;
using UnityEngine;

namespace GarneNo.Fields
{
    public class MC_UIElement
    {
        public UI_ElementType ElementType;
        public bool AffectsParent;

        public string ParamName;
        public string DisplayName;
        public UI_FieldType ParamType;

        /// <summary>
        /// Both indices default to -1 and are passed unchanged to the asset handler alongside
        /// ParamName, so they must be set before any read or write that depends on list position.
        /// </summary>
        public int ListIndex = -1;
        public int ParentListIndex = -1;

        public delegate void UI_FieldUpdateEvent(object newValue);

        //-----------------------------------------------------------------------------------

        public MC_UIElement(UI_ElementType type, string paramName, string displayName, UI_FieldType paramType, bool affectsParent)
        {
            ElementType = type;
            ParamName = paramName;
            DisplayName = displayName;
            ParamType = paramType;
            AffectsParent = affectsParent;

            ChildList = new System.Collections.Generic.List<MC_UIElement>();
        }

        //-----------------------------------------------------------------------------------

        public System.Collections.Generic.List<MC_UIElement> ChildList;
        public MC_UIElement ParentElement;
        public MC_UIField FieldItem;
        
        /// <summary>
        /// StartOpen is not passed to the group constructor. It is applied afterwards to both
        /// IsOpen and the field item's Toggle so the stored state and the drawn state agree.
        /// </summary>
        public MC_UIGroup AddGroup(string paramName, string displayName, bool StartOpen = true, bool HeadVisible = true)
        {
            ChildList.Add(new MC_UIGroup(paramName, displayName, false, HeadVisible));
            ((ChildList[ChildList.Count-1] as MC_UIGroup)).ParentElement = this;
            ((ChildList[ChildList.Count - 1] as MC_UIGroup)).IsOpen = StartOpen;
            ((ChildList[ChildList.Count - 1] as MC_UIGroup)).FieldItem.Toggle(StartOpen);
            return (ChildList[ChildList.Count - 1] as MC_UIGroup);
        }

        //-----------------------------------------------------------------------------------

        public MC_UIList AddList(string paramName, string displayName, MC_UIElement listItem, bool IsAddable = true, bool StartOpen = true, bool HeadVisible = true)
        {
            ChildList.Add(new MC_UIList(paramName, displayName, listItem, IsAddable, false, HeadVisible));
            ((ChildList[ChildList.Count-1] as MC_UIList)).ParentElement = this;
            ((ChildList[ChildList.Count - 1] as MC_UIList)).IsOpen = StartOpen;
            ((ChildList[ChildList.Count - 1] as MC_UIList)).FieldItem.Toggle(StartOpen);
            return (ChildList[ChildList.Count - 1] as MC_UIList);
        }

        //-----------------------------------------------------------------------------------

        public MC_UIData AddData(UI_FieldType paramType, string paramName, string displayName, AssetType assetType = AssetType.UNIT, bool affectsParent = false, bool deletable = true)
        {
            // Data leaves get no open state and only have their parent link set.
            ChildList.Add(new MC_UIData(paramType, paramName, displayName, affectsParent, assetType, deletable));
            ((ChildList[ChildList.Count-1] as MC_UIData)).ParentElement = this;
            return (ChildList[ChildList.Count - 1] as MC_UIData);
        }

        //-----------------------------------------------------------------------------------

        public MC_UIData AddFinder(AssetType assetType)
        {
            ChildList.Add(new MC_UIFinder(assetType));
            ((ChildList[ChildList.Count-1] as MC_UIFinder)).ParentElement = this;
            return (ChildList[ChildList.Count - 1] as MC_UIData);
        }

        //-----------------------------------------------------------------------------------

        public object DataFromAsset()
        {
            return MC_AssetHandler._instance.DataFromAsset(ParamName, ListIndex, ParentListIndex);
        }

        //-----------------------------------------------------------------------------------

        public virtual void DataToAsset(object newValue)
        {
            MC_Ed2Gizmo.Touched(this);
            MC_Undo.Record(this, newValue);
            MC_AssetHandler._instance.DataToAsset(this.ParamName, newValue, ListIndex, ParentListIndex);
            // If either the controller's PauseRefresh or MC_Ed2Rows.HoldDisplay is set, the value
            // is still written but the model viewer is not redrawn.
            if (!MCCreatorController._instance.PauseRefresh && !MC_Ed2Rows.HoldDisplay)
            {
                MCModelViewer._instance.RefreshDisplay();
            }
        }

        //-----------------------------------------------------------------------------------

        public void ListItemClicked()
        {
            // The selection is updated first, then the creator re-enters its current mode so that
            // mode works with the newly selected field.
            MC_FieldMaster._instance.UpdateSelectedField(this);
            MCCreator._instance.CreatorSwitchMode(MCCreatorController._instance.CurrentMode);
        }

        //-----------------------------------------------------------------------------------

        public void SetColor(Color color, bool revert = false)
        {
            // SetColor on the field item is a nullable callback, so field items without one ignore
            // colour changes.
            if (this.FieldItem.SetColor != null)
                this.FieldItem.SetColor(color, revert);
        }

        //-----------------------------------------------------------------------------------

        public virtual void UpdateFromField(object notneeded) { }

        public virtual void Toggle() { }

        public virtual void Redraw() { }

        public virtual void SetVisible(bool visible) { }

        /// <summary>
        /// Tears down this node's own field item first, then destroys every descendant depth-first.
        /// The list is cleared last so this node no longer holds references to them.
        /// </summary>
        public virtual void Destroy()
        {
            FieldItem.Destroy();
            foreach (MC_UIElement element in this.ChildList)
                element.Destroy();
            ChildList.Clear();
        }

        //-----------------------------------------------------------------------------------

        public virtual MC_UIElement GetClone() { return null; }
    }
}
