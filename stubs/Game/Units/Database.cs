// Stand-in for the game's code: the content database (ids, entities, blueprints, factions, items).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Modifiers;
using Landfall.TABS.AI.Components.Tags;

namespace Landfall.TABS
{
    /// <summary>Identifies a database entry: the mod it came from and a number.</summary>
    [Serializable]
    public struct DatabaseID : IEquatable<DatabaseID>
    {
        public int m_modID;
        public int m_ID;
        private static readonly System.Random rng = new System.Random();

        public DatabaseID(int modID, int id) { m_modID = modID; m_ID = id; }

        public static DatabaseID NewID() { lock (rng) return new DatabaseID(-1, rng.Next(1, int.MaxValue)); }

        public bool IsValid => m_ID != 0;
        public bool Equals(DatabaseID other) => m_modID == other.m_modID && m_ID == other.m_ID;
        public override bool Equals(object obj) => obj is DatabaseID d && Equals(d);
        public override int GetHashCode() => m_modID * 397 ^ m_ID;
        public static bool operator ==(DatabaseID a, DatabaseID b) => a.Equals(b);
        public static bool operator !=(DatabaseID a, DatabaseID b) => !a.Equals(b);
        public override string ToString() => m_modID + "|" + m_ID;
    }

    public interface IDatabaseEntity
    {
        DatabaseEntity Entity { get; }
    }

    /// <summary>The id, name and icon every database entry carries.</summary>
    [Serializable]
    public partial class DatabaseEntity
    {
        public DatabaseID GUID;
        public string Name = "";
        public Sprite SpriteIcon;
        [SerializeField] private string m_unlockKey = "";

        public DatabaseEntity() { GUID = DatabaseID.NewID(); }
        public DatabaseEntity(DatabaseID id, string name) { GUID = id; Name = name; }

        public string UnlockKey => m_unlockKey;
        public void SetUnlockKey(string key) { m_unlockKey = key ?? ""; }
    }

    /// <summary>A prop or weapon the unit wears; keeps the objects made from it.</summary>
    public class CharacterItem : MonoBehaviour, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity();
        public UnitRig.GearType GearT;
        private GameObject[] m_gameObjects = new GameObject[0];
        private List<GameObject> m_extraObjects = new List<GameObject>();

        public DatabaseEntity Entity { get { return m_entity; } set { m_entity = value; } }

        /// <summary>The worn item's objects: itself unless set.</summary>
        private void Awake() { if (m_gameObjects == null || m_gameObjects.Length == 0) m_gameObjects = new[] { gameObject }; }
    }

    public class PropItem : CharacterItem { }

    public class WeaponItem : CharacterItem { }

    /// <summary>How a prop or weapon sits on the unit: equip point, offset, scale and colours.</summary>
    [Serializable]
    public class PropItemData
    {
        public UnitRig.EquipType m_equip = UnitRig.EquipType.None;
        public Vector3 m_positionOffset = Vector3.zero;
        public Vector3 m_scale = Vector3.one;
        public int[] m_colors = new int[0];
        public bool[] m_isTeamColor = new bool[0];

        public PropItemData() { }
        public PropItemData(UnitRig.EquipType equip) { m_equip = equip; }
    }

    /// <summary>A group of units shown together.</summary>
    public class Faction : ScriptableObject, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity();
        public UnitBlueprint[] Units = new UnitBlueprint[0];
        public int index;
        public bool m_displayFaction = true;
        public Color m_FactionColor = Color.clear;
        public CustomFactionColorDatabase.CustomFactionColor CustomFactionColor;
        public bool IsCustom;
        public bool LockSecrets;
        private bool m_isSecret;
        private bool m_sortByCost;

        public DatabaseEntity Entity { get { return m_entity; } set { m_entity = value; } }
        public bool IsSecret => m_isSecret;
    }

    /// <summary>The game's unit database: lists over the content database's tables.</summary>
    public class LandfallUnitDatabase : ScriptableObject
    {
        private static LandfallUnitDatabase instance;
        public UnitEditorColorPalette colorPalette => DM.ContentDatabase.Instance().GetUnitEditorColorPalette();

        public static LandfallUnitDatabase GetDatabase() => GetDatabaseInternal();

        private static LandfallUnitDatabase GetDatabaseInternal()
        {
            GameStandIn.Boot();
            if (instance == null) instance = CreateInstance<LandfallUnitDatabase>();
            return instance;
        }

        private static DM.ContentDatabase Content => DM.ContentDatabase.Instance();
        public IEnumerable<IDatabaseEntity> UnitList => Content.GetAllUnitBlueprints().Cast<IDatabaseEntity>().ToList();
        public IEnumerable<IDatabaseEntity> FactionList => Content.GetAllFactions().Cast<IDatabaseEntity>().ToList();
        public List<GameObject> WeaponList => Content.LandfallContentDatabase.Values("m_weapons");
        public List<GameObject> CharacterPropList => Content.LandfallContentDatabase.Values("m_characterProps");
        public List<GameObject> UnitBaseList => Content.LandfallContentDatabase.Values("m_unitBases");
        public List<GameObject> CombatMoveList => Content.LandfallContentDatabase.Values("m_combatMoves");

        public ProjectileEntity[] GetProjectiles() =>
            Content.GetAllProjectiles().Select(g => g != null ? g.GetComponent<ProjectileEntity>() : null).Where(p => p != null).ToArray();

        public UnitBlueprint GetUnitByGUID(DatabaseID id) => Content.GetUnitBlueprint(id);
        public Faction GetFactionByGUID(DatabaseID id) => Content.GetFaction(id);

        public Faction[] GetFactionsByUnit(DatabaseID unitId) =>
            Content.GetAllFactions().Where(f => f.Units != null && f.Units.Any(u => u != null && u.Entity.GUID == unitId)).ToArray();
    }

    /// <summary>The game's colours for unit props, and the team materials.</summary>
    public class UnitEditorColorPalette : ScriptableObject
    {
        public ColorPaletteData[] Colors = new ColorPaletteData[0];
        public TeamColorPaletteData[] TeamColors = new TeamColorPaletteData[0];
    }

    [Serializable]
    public class ColorPaletteData
    {
        public Color m_color;
        public Material m_material;
    }

    [Serializable]
    public class TeamColorPaletteData
    {
        public Material m_materialRed, m_materialBlue;
    }

    public class CustomFactionColorDatabase : ScriptableObject
    {
        [Serializable]
        public class CustomFactionColor { public Color m_Color; }
        public CustomFactionColor[] CustomFacionColors = new CustomFactionColor[0];
    }

    /// <summary>The game's built-in tables, keyed by id.</summary>
    public class LandfallContentDatabase
    {
        private Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints = new Dictionary<DatabaseID, UnitBlueprint>();
        private Dictionary<DatabaseID, Faction> m_factions = new Dictionary<DatabaseID, Faction>();
        private Dictionary<DatabaseID, GameObject> m_weapons = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, GameObject> m_characterProps = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, GameObject> m_unitBases = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, GameObject> m_projectiles = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, GameObject> m_combatMoves = new Dictionary<DatabaseID, GameObject>();

        public Dictionary<DatabaseID, UnitBlueprint> UnitBlueprints => m_unitBlueprints;
        public Dictionary<DatabaseID, Faction> Factions => m_factions;

        public Dictionary<DatabaseID, GameObject> Table(string name)
        {
            switch (name)
            {
                case "m_weapons": return m_weapons;
                case "m_characterProps": return m_characterProps;
                case "m_unitBases": return m_unitBases;
                case "m_projectiles": return m_projectiles;
                case "m_combatMoves": return m_combatMoves;
                default: throw new ArgumentException(name);
            }
        }

        public List<GameObject> Values(string name) => Table(name).Values.Where(g => g != null).ToList();
    }

    /// <summary>Units and factions made by players.</summary>
    public class UserContentDatabase
    {
        private readonly Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints = new Dictionary<DatabaseID, UnitBlueprint>();
        private readonly Dictionary<DatabaseID, Faction> m_factions = new Dictionary<DatabaseID, Faction>();

        public IEnumerable<UnitBlueprint> UnitBlueprints => m_unitBlueprints.Values;
        public IEnumerable<Faction> Factions => m_factions.Values;
        public UnitBlueprint GetUnitBlueprint(DatabaseID id) => m_unitBlueprints.TryGetValue(id, out var u) && u != null ? u : null;
        public Faction GetFaction(DatabaseID id) => m_factions.TryGetValue(id, out var f) && f != null ? f : null;
        public void AddUnitBlueprint(UnitBlueprint u) { if (u != null) m_unitBlueprints[u.Entity.GUID] = u; }
        public void AddFaction(Faction f) { if (f != null) m_factions[f.Entity.GUID] = f; }
        public void RemoveUnitBlueprint(DatabaseID id) { m_unitBlueprints.Remove(id); }
        public void RemoveFaction(DatabaseID id) { m_factions.Remove(id); }
    }

    /// <summary>Loads assets by id; the non-streamable ones are kept in memory.</summary>
    public class AssetLoader
    {
        private Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = new Dictionary<DatabaseID, UnityEngine.Object>();

        public T LoadAsset<T>(DatabaseID id) where T : UnityEngine.Object =>
            m_nonStreamableAssets.TryGetValue(id, out var o) ? o as T : null;
        public void Add(DatabaseID id, UnityEngine.Object asset) { m_nonStreamableAssets[id] = asset; }
    }

    /// <summary>Loads icons for the UI.</summary>
    public static class CacheUtil
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetSpriteIconAsync(Sprite primarySprite, string path, Action<Sprite> doneCallBack)
        {
            doneCallBack?.Invoke(primarySprite);
        }
    }

    /// <summary>Pools of reused objects (units, projectiles).</summary>
    public class GameObjectPooling
    {
        private readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();
        public void ClearPools()
        {
            foreach (var list in pools.Values) foreach (var go in list) if (go != null) UnityEngine.Object.Destroy(go);
            pools.Clear();
        }
    }

    /// <summary>Merges the LOD groups of a unit's parts (no-op here).</summary>
    public class LodGroupMerger : MonoBehaviour { }
}

namespace DM
{
    /// <summary>The game's content database: built-in tables, user content and loaded assets.</summary>
    public class ContentDatabase
    {
        private static ContentDatabase instance;
        public LandfallContentDatabase LandfallContentDatabase { get; } = new LandfallContentDatabase();
        public UserContentDatabase UserContentDatabase { get; } = new UserContentDatabase();
        public AssetLoader AssetLoader { get; } = new AssetLoader();
        private UnitEditorColorPalette m_colorPalette;
        private CustomFactionColorDatabase m_customFactionColors;
        private readonly List<VoiceBundle> m_voiceBundles = new List<VoiceBundle>();

        public static ContentDatabase Instance()
        {
            if (instance == null) instance = new ContentDatabase();
            return instance;
        }

        public UnitEditorColorPalette GetUnitEditorColorPalette()
        {
            if (m_colorPalette == null) m_colorPalette = ScriptableObject.CreateInstance<UnitEditorColorPalette>();
            return m_colorPalette;
        }

        public void SetUnitEditorColorPalette(UnitEditorColorPalette palette) { m_colorPalette = palette; }

        public CustomFactionColorDatabase GetCustomFactionColorDatabase()
        {
            if (m_customFactionColors == null) m_customFactionColors = ScriptableObject.CreateInstance<CustomFactionColorDatabase>();
            return m_customFactionColors;
        }

        public void AddUserUnitBlueprint(UnitBlueprint unit) { UserContentDatabase.AddUnitBlueprint(unit); }
        public void AddUserFaction(Faction faction) { UserContentDatabase.AddFaction(faction); }

        public IEnumerable<UnitBlueprint> GetAllUnitBlueprints() =>
            LandfallContentDatabase.UnitBlueprints.Values.Concat(UserContentDatabase.UnitBlueprints).Where(u => u != null);
        public IEnumerable<Faction> GetAllFactions() =>
            LandfallContentDatabase.Factions.Values.Concat(UserContentDatabase.Factions).Where(f => f != null);

        public UnitBlueprint GetUnitBlueprint(DatabaseID id) =>
            LandfallContentDatabase.UnitBlueprints.TryGetValue(id, out var u) && u != null ? u : UserContentDatabase.GetUnitBlueprint(id);
        public Faction GetFaction(DatabaseID id) =>
            LandfallContentDatabase.Factions.TryGetValue(id, out var f) && f != null ? f : UserContentDatabase.GetFaction(id);

        public IEnumerable<GameObject> GetAllProjectiles() => LandfallContentDatabase.Values("m_projectiles");
        public GameObject GetProjectile(DatabaseID id) => Find("m_projectiles", id);
        public IEnumerable<VoiceBundle> GetAllVoiceBundles() => m_voiceBundles.Where(v => v != null);

        private GameObject Find(string table, DatabaseID id) =>
            LandfallContentDatabase.Table(table).TryGetValue(id, out var g) && g != null ? g : null;

        /// <summary>Any prefab under the id: weapon, prop, unit base, projectile or combat move.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GameObject GetGameObject(DatabaseID databaseId)
        {
            foreach (string t in new[] { "m_weapons", "m_characterProps", "m_unitBases", "m_projectiles", "m_combatMoves" })
            {
                GameObject g = Find(t, databaseId);
                if (g != null) return g;
            }
            return AssetLoader.LoadAsset<GameObject>(databaseId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GameObject[] GetGameObjects(DatabaseID[] databaseIds)
        {
            if (databaseIds == null) return new GameObject[0];
            GameObject[] result = new GameObject[databaseIds.Length];
            for (int i = 0; i < databaseIds.Length; i++) result[i] = GetGameObject(databaseIds[i]);
            return result;
        }

        /// <summary>Adds a built-in prefab to its table and to the asset loader.</summary>
        public void AddLandfallObject(string table, DatabaseID id, GameObject prefab)
        {
            LandfallContentDatabase.Table(table)[id] = prefab;
            AssetLoader.Add(id, prefab);
        }

        public void AddLandfallUnitBlueprint(UnitBlueprint unit) { LandfallContentDatabase.UnitBlueprints[unit.Entity.GUID] = unit; }
        public void AddLandfallFaction(Faction faction) { LandfallContentDatabase.Factions[faction.Entity.GUID] = faction; }

        /// <summary>Forgets everything (the host's Reset).</summary>
        public static void Clear() { instance = null; }
    }
}
