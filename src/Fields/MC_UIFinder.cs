/*
 * Wraps a single search field bound to an asset type; showing or hiding toggles only that field
 * object, and clones keep the asset type and list index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo.Fields
{
    public class MC_UIFinder : MC_UIElement
    {
        public AssetType assetType;
        public MC_UIFinder(AssetType Type) : base(UI_ElementType.DATA, "", "", UI_FieldType.SEARCHFIELD, false)
        {
            this.assetType = Type;
            FieldItem = new MC_UIField(UI_FieldType.SEARCHFIELD, this, false, false);
        }
        public override void SetVisible(bool visible)
        {
            FieldItem.fieldObject.SetActive(visible);
        }
        /// <summary>
        /// Left empty, so a redraw changes nothing on the search field.
        /// </summary>
        public override void Redraw()
        {
        }
        public override MC_UIElement GetClone()
        {
            return new MC_UIFinder(assetType)
            {
                ListIndex = ListIndex
            };
        }
    }
}
