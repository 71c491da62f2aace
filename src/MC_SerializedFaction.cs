/*
 * Saved form of a faction: its name, icon reference, ID and index, and its units as string keys
 * mapped to their IDs.
 */
using Landfall.TABS;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using TABS_ENUMS;
using UnityEngine;

namespace GarneNo {
    [Serializable]
    public class MC_SerializedFaction {
        public string m_name;
        public string m_icon;
        public DatabaseID m_id;
        public int m_index;
        public Dictionary<string, DatabaseID> m_units;
    }
}
