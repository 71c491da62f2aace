/*
 * A data field in the creator UI that reads a value from an asset, shows it in its UI field, and
 * writes edits back. The constructor fixes which kind of asset the value refers to: sprite and
 * sound fields always use ICON and SOUND. It also creates the field's MC_UIField. An edit is
 * written to the asset through DataToAsset, then the redraw goes to this field or up to its
 * parent. Redraw pulls the value back, pushes it into the UI, and finally lets MC_Hooks.FieldLabel
 * change the label text.
 */
using GarneNo.Helpers;
using System;

namespace GarneNo.Fields
{
    public class MC_UIData : MC_UIElement
    {
        public AssetType valueAssetType;
        public Object value;

        public MC_UIData(UI_FieldType paramType, string paramName, string displayName, bool affectsParent = false, AssetType assetType = AssetType.UNIT, bool deletable = true)
            : base(UI_ElementType.DATA, paramName, displayName, paramType, affectsParent)
        {
            if (paramType == UI_FieldType.SPRITE)
            {
                // The assetType argument is ignored for sprite and sound fields.
                this.valueAssetType = AssetType.ICON;
            }
            else if (paramType == UI_FieldType.SOUND)
            {
                this.valueAssetType = AssetType.SOUND;
            }
            else
            {
                this.valueAssetType = assetType;
            }

            // The UI field is built last, after valueAssetType is set, and is given this element.
            this.FieldItem = new MC_UIField(paramType, this, true ,deletable);
        }

        public override void UpdateFromField(object newValue)
        {
            this.DataToAsset(newValue);
            if (this.AffectsParent)
            {
                // A parent with a ListIndex other than -1 is an entry in a list, so the redraw
                // goes one more level up to the element that holds the list.
                if (this.ParentElement.ListIndex != -1)
                {
                    // field is in a list, get parent through list
                    this.ParentElement.ParentElement.Redraw();
                }
                else
                {
                    // field is top level, redraw it's parent
                    this.ParentElement.Redraw();
                }
            }
            else
            {
                this.Redraw();
            }
        }

        public override void SetVisible(bool visible)
        {
            // The field is shown only when the caller asks for it and MC_Hooks.Visible allows its
            // param name.
            this.FieldItem.fieldObject.SetActive(visible && MC_Hooks.Visible(this.ParamName));
        }

        public override void Redraw()
        {
            object redrawValue = null;
            // Home-list items show the value stored on this element instead of reading it from an
            // asset.
            if (FieldItem.FieldType == UI_FieldType.HOME_ITEM)
            {
                redrawValue = this.value;
            }
            else
            {
                redrawValue = this.DataFromAsset();
            }

            // Fields with no UpdateField callback skip the value push, but the label hook below
            // still runs.
            if (this.FieldItem.UpdateField != null)
            {
                FieldItem.UpdateField(redrawValue);
            }

            // Last word on the finished label text, whatever built it.
            MC_Hooks.FieldLabel?.Invoke(this);
        }

        public override MC_UIElement GetClone()
        {
            // The clone gets its own MC_UIField and keeps ListIndex. deletable is not passed, so
            // it takes its default of true, and value is not copied.
            return new MC_UIData(this.ParamType, this.ParamName, this.DisplayName, this.AffectsParent, this.valueAssetType)
            {
                ListIndex = this.ListIndex
            };
        }
    }
}
