/*
 * Defines the UI element tree: MC_UIElement is the base node, holding children, a parent link and
 * a field widget, and MC_UIData is the leaf that ties one widget to one asset parameter. Data
 * elements read and write values through MC_AssetHandler by ParamName, ListIndex and
 * ParentListIndex. A write triggers a model refresh unless refresh is paused, while home list
 * items show their own stored value instead. The Add helpers append a child, set its parent and
 * return it typed, so builders can nest calls.
 */
using System.Collections.Generic;
using GarneNo.Assets;
using GarneNo.Helpers;
using UnityEngine;

namespace GarneNo.Fields {
    public class MC_UIData : MC_UIElement {
        public AssetType valueAssetType;
        public object    value;
        public MC_UIData(UI_FieldType paramType , string paramName , string displayName, bool affectsParent = false , AssetType assetType = AssetType.UNIT, bool deletable = true )
            : base(UI_ElementType.DATA, paramName, displayName, paramType, affectsParent)
        {
            // Sound and sprite fields always take the SOUND and ICON asset types, overriding the
            // one passed in.
            if ( paramType == UI_FieldType.SOUND )
                valueAssetType = AssetType.SOUND;
            else if ( paramType == UI_FieldType.SPRITE )
                valueAssetType = AssetType.ICON;
            else
                valueAssetType = assetType;

            // Each data element creates its own widget here, so a clone gets a new widget rather
            // than sharing one.
            FieldItem = new MC_UIField( paramType , this , true, deletable );
        }
        /// <summary>
        /// Writes the value to the asset, then chooses what to redraw. With AffectsParent, it
        /// redraws the parent, or the grandparent when the parent sits in a list (ListIndex not
        /// -1), so the whole entry is read again; otherwise it redraws only itself.
        /// </summary>
        public override void UpdateFromField( object newValue ) {
            DataToAsset( newValue );

            if ( AffectsParent ) {
                if ( ParentElement.ListIndex != -1 )
                    ParentElement.ParentElement.Redraw();
                else
                    ParentElement.Redraw();
            }
            else
                Redraw();
        }
        public override void SetVisible( bool visible ) {
            FieldItem.fieldObject.SetActive( visible );
        }
        /// <summary>
        /// HOME_ITEM widgets show the element's own value, while all others read the asset again.
        /// Widgets without an UpdateField callback are left untouched.
        /// </summary>
        public override void Redraw() {
            object newValue = null;
            if ( FieldItem.FieldType == UI_FieldType.HOME_ITEM)
                newValue = value;
            else
                newValue = DataFromAsset();
            
            if ( FieldItem.UpdateField != null )
                FieldItem.UpdateField( newValue );
        }
        /// <summary>
        /// Copies the type, names, flags, value asset type and ListIndex. The value, parent link
        /// and ParentListIndex are not copied, and deletable is forced to true.
        /// </summary>
        public override MC_UIElement GetClone() {
            MC_UIData cloneItem = new MC_UIData( this.ParamType , this.ParamName , this.DisplayName , this.AffectsParent , this.valueAssetType, true );
            cloneItem.ListIndex = this.ListIndex;
            return cloneItem;
        }
    }

    public class MC_UIElement {
        public delegate void UI_FieldUpdateEvent( object newValue );

        public UI_ElementType ElementType;
        public bool AffectsParent;

        public string        ParamName;
        public string        DisplayName;
        public UI_FieldType  ParamType;
        
        public List<MC_UIElement> ChildList;
        public MC_UIElement       ParentElement;
        public MC_UIField FieldItem;
        /// <summary>
        /// A value of -1 means the element is not inside a list. Both indices are passed to the
        /// asset handler to address nested list entries.
        /// </summary>
        public int ListIndex       = -1;
        public int ParentListIndex = -1;

        public MC_UIElement( UI_ElementType type, string paramName, string displayName, UI_FieldType paramType, bool affectsParent ) {
            ElementType  = type;
            ParamName    = paramName;
            DisplayName  = displayName;
            ParamType    = paramType;
            AffectsParent = affectsParent;
            ChildList = new List<MC_UIElement>();
        }

        /// <summary>
        /// The group is constructed closed, and then IsOpen and its widget are set from StartOpen.
        /// The new group is always the last child, which is why the last index is read back.
        /// </summary>
        public MC_UIGroup AddGroup( string paramName , string displayName, bool StartOpen = true, bool HeadVisible = true )
        {
            this.ChildList.Add( new MC_UIGroup( paramName , displayName, false, HeadVisible ) );
            ChildList[ChildList.Count - 1].ParentElement = this;
            ((MC_UIGroup)ChildList[ChildList.Count - 1]).IsOpen = StartOpen;
            ((MC_UIGroup)ChildList[ChildList.Count - 1]).FieldItem.Toggle(StartOpen);

            return ( (MC_UIGroup)ChildList[ChildList.Count - 1] );
        }
        /// <summary>
        /// Built the same way as AddGroup: constructed closed, then opened or closed from
        /// StartOpen.
        /// </summary>
        public MC_UIList AddList( string paramName , string displayName, MC_UIElement listItem , bool IsAddable = true, bool StartOpen = true, bool HeadVisible = true )
        {
            this.ChildList.Add( new MC_UIList( paramName , displayName , listItem , IsAddable , false, HeadVisible ) );
            ChildList[ChildList.Count - 1].ParentElement = this;
            ((MC_UIList)ChildList[ChildList.Count - 1]).IsOpen = StartOpen;
            ((MC_UIList)ChildList[ChildList.Count - 1]).FieldItem.Toggle(StartOpen);

            return ( (MC_UIList)ChildList[ChildList.Count - 1] );
        }
        public MC_UIData AddData(UI_FieldType paramType, string paramName, string displayName , AssetType assetType = AssetType.UNIT , bool affectsParent = false, bool deletable = true )
        {
            this.ChildList.Add( new MC_UIData( paramType , paramName , displayName , affectsParent , assetType, deletable ) );
            ChildList[ChildList.Count - 1].ParentElement = this;

            return ( (MC_UIData)ChildList[ChildList.Count - 1] );
        }

        /// <summary>
        /// The cast requires MC_UIFinder to be an MC_UIData.
        /// </summary>
        public MC_UIData AddFinder( AssetType assetType ) {
            this.ChildList.Add( new MC_UIFinder(assetType) );
            ChildList[ChildList.Count - 1].ParentElement = this;
            return ( (MC_UIData)ChildList[ChildList.Count - 1] );
        }

        public object DataFromAsset() {
            return MC_AssetHandler._instance.DataFromAsset( ParamName , ListIndex, ParentListIndex);
        }

        /// <summary>
        /// The display refresh is skipped while PauseRefresh is set, which lets callers batch
        /// writes.
        /// </summary>
        public virtual void DataToAsset(object newValue) {
            MC_AssetHandler._instance.DataToAsset(ParamName, newValue, ListIndex, ParentListIndex);

            if ( !MCCreatorController._instance.PauseRefresh )
                MCModelViewer._instance.RefreshDisplay();
        }

        /// <summary>
        /// The selection is updated before the mode switch is requested for the controller's
        /// current mode.
        /// </summary>
        public void ListItemClicked() {
            MC_FieldMaster._instance.UpdateSelectedField( this );
            MCCreator._instance.CreatorSwitchMode(MCCreatorController._instance.CurrentMode);
        }

        /// <summary>
        /// Widgets without a SetColor callback ignore colour changes.
        /// </summary>
        public void SetColor(Color color, bool revert = false ) {
            if ( FieldItem.SetColor != null )
                FieldItem.SetColor( color, revert );
        }

        public virtual void UpdateFromField( object notneeded ) {}
        public virtual void Toggle()                            {}
        public virtual void Redraw()                            {}

        public virtual void SetVisible( bool visible ) {}

        /// <summary>
        /// Destroys this widget, then all descendants depth-first, and empties the child list. The
        /// element stays in its parent's ChildList.
        /// </summary>
        public virtual void Destroy() {
            FieldItem.Destroy();
            foreach ( var ChildElement in ChildList)
                ChildElement.Destroy();

            ChildList.Clear();
        }

        /// <summary>
        /// The base returns null; only types that override it can be cloned.
        /// </summary>
        public virtual MC_UIElement GetClone() {
            return null;
        }
    }
}
