// Stand-in for the game's code: the game's built-in content (bodies, weapons, props, units, factions), made in code.
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;

/// <summary>Builds the built-in prefabs and fills the content database with them.</summary>
public static class GameSeed
{
    private static GameObject humanoid;
    private static Material skin, cloth, teamRed, teamBlue;

    /// <summary>True while the seeded prefabs exist (StandIn.Reset destroys them).</summary>
    public static bool Seeded => humanoid != null;

    /// <summary>A new prefab root: out of the scenes (StandIn.MakeAsset), so it gets no messages and survives scene loads.</summary>
    private static GameObject Asset(string name) => StandIn.MakeAsset(new GameObject(name));

    private static GameObject Part(string name, Transform parent, Vector3 localPos, Vector3 size)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>().size = size;
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>().sharedMaterial = skin;
        return go;
    }

    /// <summary>A humanoid body: Unit, DataHandler, handlers, a UnitRig and a rigidbody per body part.</summary>
    public static GameObject BuildHumanoid(string name)
    {
        GameObject go = Asset(name);
        Transform rigs = new GameObject("Rigidbodies").transform;
        rigs.SetParent(go.transform, false);
        GameObject hip = Part("Hip", rigs, new Vector3(0f, 1f, 0f), new Vector3(0.4f, 0.25f, 0.25f));
        GameObject torso = Part("Torso", hip.transform, new Vector3(0f, 0.4f, 0f), new Vector3(0.45f, 0.5f, 0.3f));
        GameObject head = Part("Head", torso.transform, new Vector3(0f, 0.45f, 0f), new Vector3(0.3f, 0.3f, 0.3f));
        GameObject armL = Part("ArmLeft", torso.transform, new Vector3(-0.35f, 0.15f, 0f), new Vector3(0.12f, 0.35f, 0.12f));
        GameObject armR = Part("ArmRight", torso.transform, new Vector3(0.35f, 0.15f, 0f), new Vector3(0.12f, 0.35f, 0.12f));
        GameObject handL = Part("HandLeft", armL.transform, new Vector3(0f, -0.35f, 0f), new Vector3(0.1f, 0.3f, 0.1f));
        GameObject handR = Part("HandRight", armR.transform, new Vector3(0f, -0.35f, 0f), new Vector3(0.1f, 0.3f, 0.1f));
        GameObject legL = Part("LegLeft", hip.transform, new Vector3(-0.12f, -0.4f, 0f), new Vector3(0.14f, 0.4f, 0.14f));
        GameObject legR = Part("LegRight", hip.transform, new Vector3(0.12f, -0.4f, 0f), new Vector3(0.14f, 0.4f, 0.14f));
        GameObject footL = Part("FootLeft", legL.transform, new Vector3(0f, -0.45f, 0.05f), new Vector3(0.12f, 0.4f, 0.2f));
        GameObject footR = Part("FootRight", legR.transform, new Vector3(0f, -0.45f, 0.05f), new Vector3(0.12f, 0.4f, 0.2f));
        TeamColor tc = torso.AddComponent<TeamColor>();
        tc.redMaterial = teamRed;
        tc.blueMaterial = teamBlue;
        GameObject eyes = new GameObject("Eyes");
        eyes.transform.SetParent(head.transform, false);
        foreach (float x in new[] { -0.07f, 0.07f })
        {
            GameObject eye = new GameObject("Eye");
            eye.transform.SetParent(eyes.transform, false);
            eye.transform.localPosition = new Vector3(x, 0.05f, 0.14f);
        }

        RigidbodyHolder holder = go.AddComponent<RigidbodyHolder>();
        holder.AllRigs = go.GetComponentsInChildren<Rigidbody>(true);
        UnitRig rig = go.AddComponent<UnitRig>();
        rig.m_waist = hip.transform; rig.m_torso = torso.transform; rig.m_head = head.transform;
        rig.m_armLeft = armL.transform; rig.m_armRight = armR.transform; rig.m_wristLeft = handL.transform; rig.m_wristRight = handR.transform;
        rig.m_legLeft = legL.transform; rig.m_legRight = legR.transform; rig.m_footLeft = footL.transform; rig.m_footRight = footR.transform;

        DataHandler data = go.AddComponent<DataHandler>();
        data.mainRig = hip.GetComponent<Rigidbody>();
        data.hip = hip.GetComponent<Rigidbody>();
        data.allRigs = holder;
        data.torso = torso.transform; data.head = head.transform;
        data.leftArm = armL.transform; data.rightArm = armR.transform; data.leftHand = handL.transform; data.rightHand = handR.transform;
        data.legLeft = legL.transform; data.legRight = legR.transform; data.footLeft = footL.transform; data.footRight = footR.transform;
        data.characterForwardObject = torso.transform;
        Unit unit = go.AddComponent<Unit>();
        unit.Entity.Name = name;
        unit.data = data;
        data.unit = unit;
        unit.holdingHandler = go.AddComponent<HoldingHandler>();
        go.AddComponent<MovementHandler>();
        go.AddComponent<StepHandler>();
        go.AddComponent<Balance>();
        footL.AddComponent<GroundChecker>();
        footR.AddComponent<GroundChecker>();
        go.AddComponent<HealthHandler>();
        data.healthHandler = go.GetComponent<HealthHandler>();
        data.weaponHandler = go.AddComponent<WeaponHandler>();
        EyeSpawner es = go.AddComponent<EyeSpawner>();
        es.eyeObject = eyes;
        es.eyeSets = new[] { new EyeSpawner.EyeSet { obj = eyes } };
        go.AddComponent<TeamHolder>();
        go.AddComponent<Unity.Entities.GameObjectEntity>();
        GameObject ui = new GameObject("UnitUI", typeof(RectTransform));
        ui.transform.SetParent(head.transform, false);
        ui.transform.localPosition = new Vector3(0f, 0.6f, 0f);
        ui.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        GameObject bar = new GameObject("HealthBar", typeof(RectTransform));
        bar.transform.SetParent(ui.transform, false);
        UnityEngine.UI.Image barImage = bar.AddComponent<UnityEngine.UI.Image>();
        barImage.type = UnityEngine.UI.Image.Type.Filled;
        Landfall.TABC.TABCUnitUI unitUi = go.AddComponent<Landfall.TABC.TABCUnitUI>();
        unitUi.data = data;
        unitUi.m_HealthBar = barImage;
        return go;
    }

    /// <summary>The game's own content carries mod ID -1.</summary>
    private static DatabaseID Id(int n) => new DatabaseID(-1, n);

    private static GameObject Prop(string name, UnitRig.GearType gear, int id)
    {
        GameObject go = Asset(name);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>().sharedMaterial = cloth;
        PropItem p = go.AddComponent<PropItem>();
        p.Entity = new DatabaseEntity(Id(id), name);
        p.GearT = gear;
        return go;
    }

    private static UnitBlueprint Blueprint(string name, int id, GameObject body, float health, GameObject right, GameObject left, params GameObject[] props)
    {
        UnitBlueprint bp = ScriptableObject.CreateInstance<UnitBlueprint>();
        bp.name = name;
        bp.Entity = new DatabaseEntity(Id(id), name);
        bp.health = health;
        bp.UnitBase = body;
        bp.RightWeapon = right;
        bp.LeftWeapon = left;
        bp.m_props = props;
        bp.m_propData = new PropItemData[props.Length];
        for (int i = 0; i < props.Length; i++)
            bp.m_propData[i] = new PropItemData(UnitRig.EquipType.None);
        if (right != null && right.GetComponent<RangeWeapon>() != null)
            bp.MovementComponents.Add(new Landfall.TABS.AI.Components.Modifiers.KeepRangedDistance());
        DM.ContentDatabase.Instance().AddLandfallUnitBlueprint(bp);
        return bp;
    }

    private static Faction MakeFaction(string name, int id, int index, Color color, params UnitBlueprint[] units)
    {
        Faction f = ScriptableObject.CreateInstance<Faction>();
        f.name = name;
        f.Entity = new DatabaseEntity(Id(id), name);
        f.index = index;
        f.m_FactionColor = color;
        f.Units = units;
        DM.ContentDatabase.Instance().AddLandfallFaction(f);
        return f;
    }

    private static Material Mat(string name, Color c)
    {
        Material m = new Material(Shader.Find("Standard"));
        m.name = name;
        m.color = c;
        return m;
    }

    /// <summary>Fills the content database: palette, bodies, weapons, projectiles, props, a combat move, units and factions.</summary>
    public static void Seed()
    {
        DM.ContentDatabase db = DM.ContentDatabase.Instance();

        UnitEditorColorPalette palette = ScriptableObject.CreateInstance<UnitEditorColorPalette>();
        Color[] cols = { Color.white, Color.black, new Color(0.55f, 0.35f, 0.2f), new Color(0.6f, 0.6f, 0.65f), new Color(0.8f, 0.7f, 0.2f), new Color(0.2f, 0.5f, 0.2f) };
        palette.Colors = new ColorPaletteData[cols.Length];
        for (int i = 0; i < cols.Length; i++) palette.Colors[i] = new ColorPaletteData { m_color = cols[i], m_material = Mat("Palette" + i, cols[i]) };
        palette.TeamColors = new[] { new TeamColorPaletteData { m_materialRed = Mat("TeamRed", new Color(0.8f, 0.15f, 0.15f)), m_materialBlue = Mat("TeamBlue", new Color(0.15f, 0.3f, 0.8f)) } };
        db.SetUnitEditorColorPalette(palette);
        skin = Mat("Skin", new Color(0.95f, 0.8f, 0.65f));
        cloth = palette.Colors[2].m_material;
        teamRed = palette.TeamColors[0].m_materialRed;
        teamBlue = palette.TeamColors[0].m_materialBlue;
        db.GetCustomFactionColorDatabase().CustomFacionColors = new[]
        {
            new CustomFactionColorDatabase.CustomFactionColor { m_Color = new Color(0.7f, 0.2f, 0.2f) },
            new CustomFactionColorDatabase.CustomFactionColor { m_Color = new Color(0.2f, 0.4f, 0.7f) },
        };

        humanoid = BuildHumanoid("Humanoid");
        humanoid.GetComponent<Unit>().Entity = new DatabaseEntity(Id(100), "Humanoid");
        db.AddLandfallObject("m_unitBases", Id(100), humanoid);
        GameObject horse = BuildHumanoid("Horse");
        horse.GetComponent<Unit>().Entity = new DatabaseEntity(Id(101), "Horse");
        GameObject seat = new GameObject("RiderPos");
        seat.transform.SetParent(horse.transform, false);
        seat.transform.localPosition = new Vector3(0f, 1.8f, 0f);
        seat.AddComponent<MountPos>();
        db.AddLandfallObject("m_unitBases", Id(101), horse);

        GameObject arrow = CombatPrefabs.Projectile("Arrow", 60f, 40f);
        GameObject bolt = CombatPrefabs.Projectile("Bolt", 120f, 60f);
        GameObject boulder = CombatPrefabs.Projectile("Boulder", 200f, 25f);
        int n = 200;
        foreach (GameObject p in new[] { arrow, bolt, boulder }) { StandIn.MakeAsset(p); p.GetComponent<ProjectileEntity>().Entity.GUID = Id(n); db.AddLandfallObject("m_projectiles", Id(n++), p); }

        GameObject club = CombatPrefabs.MeleeWeapon("Club", 60f, 1.6f, 1.2f);
        GameObject sword = CombatPrefabs.MeleeWeapon("Sword", 100f, 2f, 1f);
        GameObject halberd = CombatPrefabs.MeleeWeapon("Halberd", 150f, 3f, 1.8f);
        GameObject bow = CombatPrefabs.RangeWeapon("Bow", arrow, 30f, 2f);
        GameObject crossbow = CombatPrefabs.RangeWeapon("Crossbow", bolt, 40f, 4f);
        GameObject fist = CombatPrefabs.MeleeWeapon("Fist", 20f, 1f, 0.8f);
        n = 300;
        foreach (GameObject w in new[] { club, sword, halberd, bow, crossbow, fist }) { StandIn.MakeAsset(w); w.GetComponent<WeaponItem>().Entity.GUID = Id(n); db.AddLandfallObject("m_weapons", Id(n++), w); }

        GameObject helmet = Prop("Helmet", UnitRig.GearType.Head, 400);
        GameObject strawHat = Prop("Straw Hat", UnitRig.GearType.Head, 401);
        GameObject tunic = Prop("Tunic", UnitRig.GearType.Torso, 402);
        foreach (GameObject p in new[] { helmet, strawHat, tunic }) db.AddLandfallObject("m_characterProps", p.GetComponent<PropItem>().Entity.GUID, p);

        GameObject dodge = Asset("Dodge");
        dodge.AddComponent<Landfall.TABS.UnitEditor.SpecialAbility>().Entity = new DatabaseEntity(Id(500), "Dodge");
        db.AddLandfallObject("m_combatMoves", Id(500), dodge);

        UnitBlueprint farmer = Blueprint("Farmer", 1000, humanoid, 80f, club, null, strawHat);
        UnitBlueprint squire = Blueprint("Squire", 1001, humanoid, 120f, sword, null, tunic);
        UnitBlueprint archer = Blueprint("Archer", 1002, humanoid, 70f, bow, null);
        UnitBlueprint knight = Blueprint("Knight", 1003, humanoid, 250f, sword, null, helmet, tunic);
        UnitBlueprint crossbowman = Blueprint("Crossbowman", 1004, humanoid, 90f, crossbow, null, helmet);
        UnitBlueprint halberdier = Blueprint("Halberdier", 1005, humanoid, 150f, halberd, null, helmet);
        UnitBlueprint horseBp = Blueprint("Horse", 1006, horse, 300f, null, null);
        UnitBlueprint horseman = Blueprint("Horseman", 1007, humanoid, 150f, sword, null, helmet);
        horseman.Mount = horseBp;
        foreach (UnitBlueprint bp in new[] { farmer, squire, archer, knight, crossbowman, halberdier, horseBp, horseman }) bp.fistRef = fist;

        MakeFaction("Farmer", 2000, 0, new Color(0.8f, 0.7f, 0.3f), farmer, halberdier);
        MakeFaction("Medieval", 2001, 1, new Color(0.5f, 0.5f, 0.6f), squire, archer, knight, crossbowman, horseman);
    }

    /// <summary>A built-in blueprint by name (null if none).</summary>
    public static UnitBlueprint Unit(string name)
    {
        foreach (UnitBlueprint bp in DM.ContentDatabase.Instance().GetAllUnitBlueprints())
            if (bp.Name == name) return bp;
        return null;
    }
}
