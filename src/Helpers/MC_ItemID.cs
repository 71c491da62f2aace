/*
 * A component that tags a GameObject with two database IDs: the item it stands for, and a second
 * one kept as ItemID_original.
 */
using Sirenix.Serialization;
using UnityEngine;
using Landfall.TABS;

using StatusEffect = TABS_ENUMS.StatusEffect;
using Movement = MovementAnimation.MovementType;
using TargetingType = TABS_ENUMS.TargetingType;
using Stats = TABS_ENUMS.Stats;
using ItemType = TABS_ENUMS.ItemType;

using Localization = TABS_Localization.Localization;

using GarneNo.Helpers;
using GarneNo.Database;

namespace GarneNo.Helpers {
    [System.Serializable]
    public class MC_ItemID : MonoBehaviour {

        public DatabaseID ItemID_original;
        public DatabaseID ItemID;

        public MC_ItemID() {
            
        }

        /// <summary>
        /// With a single ID, ItemID_original gets a freshly made ID rather than a copy of itemID.
        /// </summary>
        public MC_ItemID(DatabaseID itemID) {
            ItemID = itemID;
            ItemID_original = DatabaseID.NewID();
        }

        public MC_ItemID(DatabaseID itemID, DatabaseID itemID_original) {
            ItemID = itemID;
            ItemID_original = itemID_original;
        }
    }
}
