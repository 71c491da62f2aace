/*
 * Holds a fixed table of named melee weapon presets, a practice-range statistics recorder, the
 * per-hit data record and the abstract base that melee behaviours derive from. Presets store each
 * behaviour as a key plus raw string values and parse nothing here. The range recorder keeps all
 * its state in static fields: Begin resets it, Record adds a hit's damage and starts watching the
 * struck target, Tick measures how far watched targets have moved, and DrawPanel shows the totals
 * while Active is set. Behaviours receive an MC_MeleeHit through the virtual hooks of
 * MC_MeleeBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace GarneNo
{
    /// <summary>
    /// Static catalogue of weapon presets. Each preset is a name and an ordered list of behaviour
    /// entries.
    /// </summary>
    public static class MC_MeleePresets
    {
        public class Preset
        {
            public string Name;
            /// <summary>
            /// A list rather than a dictionary, so entry order is kept and the same key could
            /// appear twice.
            /// </summary>
            public List<KeyValuePair<string, string[]>> Behaviours = new List<KeyValuePair<string, string[]>>();
            /// <summary>
            /// The params array is copied into Behaviours in the order given, so a preset with no
            /// entries is allowed and ends with an empty list.
            /// </summary>
            public Preset(string name, params KeyValuePair<string, string[]>[] behaviours) { Name = name; Behaviours.AddRange(behaviours); }
        }
        /// <summary>
        /// Short helper that pairs a behaviour key with its values, keeping the table below
        /// compact.
        /// </summary>
        public static KeyValuePair<string, string[]> B(string key, params string[] values) { return new KeyValuePair<string, string[]>(key, values); }

        /// <summary>
        /// Some values are single bare numbers, such as "_damage","110", while others are
        /// "name=value" strings, with colours written as three comma-separated numbers. They stay
        /// as strings here.
        /// </summary>
        public static readonly List<Preset> All = new List<Preset>
        {
          new Preset("Katana", B("_cooldown","1.1"), B("_damage","110"), B("timing","attackRate=1.15","swingForce=1.4","recoveryPause=0"), B("combo","steps=3","damagePerStep=20","speedPerStep=25"), B("crit","chance=20","multiplier=2.2"), B("sweetspot","tipMultiplier=1.4","baseMultiplier=0.8"), B("hitvisual","style=2","colour=0.85,0.95,1","size=1"), B("trailplus","endColour=0.4,0.6,1","widthMultiplier=1.2","glow=false"), B("impact","hitStop=0.03","shake=0.15")),
          new Preset("Warhammer", B("_cooldown","3"), B("_damage","320"), B("timing","attackRate=0.9","swingForce=1.8","recoveryPause=0"), B("_knock","300"), B("heavy","every=3","damageMultiplier=2","knockback=3","shake=0.7"), B("earthshatter","chance=40","radius=3","damagePercent=40","launch=8"), B("hitvisual","style=4","colour=1,0.8,0.5","size=1.4"), B("impact","hitStop=0.08","shake=0.6","fovPunch=3"), B("decal","size=1.2","lasts=10")),
          new Preset("Scythe", B("_cooldown","1.8"), B("_damage","140"), B("cleave","radius=3","arc=200","damagePercent=70","maxTargets=5","colour=0.6,0.2,0.9"), B("lifesteal","percent=15"), B("hitvisual","style=9","colour=0.6,0.2,1","size=1.2"), B("doom","chance=15","delay=3","damagePercent=150")),
          new Preset("Rapier", B("_cooldown","0.6"), B("_damage","60"), B("timing","attackRate=1.3","swingForce=1.25","recoveryPause=0"), B("pierce","chance=100"), B("crit","chance=30","multiplier=2"), B("lunge","force=7","minDistance=1.5","maxDistance=5"), B("parry","chance=35","cooldown=1.2","counter=true"), B("hitvisual","style=0","colour=1,1,0.8","size=0.7")),
          new Preset("Flail", B("_cooldown","2"), B("_damage","150"), B("velocity","fullSpeed=14","maxBonusPercent=120"), B("knockback","mode=0","force=12"), B("hitvisual","style=5","colour=0.9,0.9,0.9","size=1"), B("impact","hitStop=0.05","shake=0.35")),
          new Preset("Greatsword", B("_cooldown","2.4"), B("_damage","220"), B("cleave","radius=3","arc=150","damagePercent=60","maxTargets=4"), B("heavy","every=4","damageMultiplier=2.2"), B("spin","every=6","radius=3.5","damagePercent=80"), B("hitvisual","style=3","colour=1,0.95,0.8","size=1.3"), B("trailplus","endColour=1,0.5,0.2","widthMultiplier=1.6","glow=true")),
          new Preset("Dagger Assassin", B("_cooldown","0.45"), B("_damage","45"), B("backstab","angle=80","multiplier=3"), B("teleport","minDistance=6","maxDistance=18","cooldown=7"), B("bleed","damagePerSecond=8","duration=4"), B("hitvisual","style=1","colour=0.8,0.05,0.1","size=0.8")),
          new Preset("Thunder Blade", B("_damage","120"), B("chain","chance=60","jumps=4","range=6","damagePercent=50"), B("hitvisual","style=6","colour=0.5,0.8,1","size=1.2"), B("glow","colour=0.5,0.8,1","intensity=2.5","range=3","pulseSpeed=3"), B("trailplus","endColour=0.2,0.4,1","widthMultiplier=1.3","glow=true")),
          new Preset("Flame Sword", B("_damage","110"), B("burn","damagePerSecond=12","duration=4"), B("flames","chance=40","radius=1.5","seconds=4","dps=15"), B("hitvisual","style=7","colour=1,0.5,0.1","size=1.2"), B("glow","colour=1,0.5,0.1","intensity=2","range=3","pulseSpeed=2"), B("trailplus","endColour=1,0.2,0","widthMultiplier=1.4","glow=true")),
          new Preset("Frost Blade", B("_damage","100"), B("freeze","duration=1.5"), B("shatter","multiplier=3"), B("hitvisual","style=8","colour=0.7,0.95,1","size=1.1"), B("glow","colour=0.6,0.9,1","intensity=1.5","range=3","pulseSpeed=1")),
          new Preset("Vampire Blade", B("_damage","100"), B("lifesteal","percent=35"), B("bloodshield","percent=30","maxPercentOfHealth=40","lasts=6"), B("hitvisual","style=1","colour=0.7,0,0.1","size=1.1"), B("glow","colour=0.8,0,0.1","intensity=1.5","range=2.5","pulseSpeed=1.5")),
          new Preset("Berserker Axe", B("_cooldown","1.6"), B("_damage","160"), B("berserk","maxSpeedPercent=120","maxDamagePercent=60"), B("momentum","speedPerHit=8","maxStacks=10"), B("hitvisual","style=1","colour=0.9,0.1,0.1","size=1.2"), B("impact","hitStop=0.05","shake=0.3")),
          new Preset("Ninja Blade", B("_cooldown","0.7"), B("_damage","70"), B("double","chance=100","delay=0.2"), B("dash","minDistance=3","maxDistance=10","force=18","damagePercent=60","cooldown=5"), B("retreat","chance=40","force=7"), B("hitvisual","style=3","colour=0.9,0.9,1","size=0.9")),
          new Preset("Earth Breaker", B("_cooldown","2.2"), B("_damage","180"), B("spikes","every=2","count=7","spacing=1.2","damagePercent=50","launch=9"), B("leap","minDistance=4","maxDistance=12","cooldown=8","height=7","radius=3","damagePercent=100"), B("hitvisual","style=5","colour=0.6,0.45,0.3","size=1.3"), B("decal","size=1.4","lasts=12")),
          new Preset("Blade Beam", B("_damage","100"), B("slash","every=1","speed=32","range=14","damagePercent=60","width=2.2","onlyAtFullHealth=false","colour=0.6,0.9,1"), B("hitvisual","style=2","colour=0.6,0.9,1","size=1"), B("trailplus","endColour=0.2,0.5,1","widthMultiplier=1.3","glow=true")),
          new Preset("Holy Avenger", B("_damage","130"), B("smite","damage=80","radius=1.5","delay=0.25"), B("lifesteal","percent=10"), B("hitvisual","style=10","colour=1,0.95,0.6","size=1.1"), B("glow","colour=1,0.95,0.6","intensity=2","range=3","pulseSpeed=1")),
          new Preset("Shadow Reaper", B("_damage","120"), B("phantom","count=3","radius=3.5","damagePercent=30","colour=0.5,0.2,0.9"), B("doom","chance=30","delay=2.5","damagePercent=200"), B("hitvisual","style=9","colour=0.5,0.2,0.9","size=1.2"), B("soulharvest","damagePerKill=10","maxStacks=10")),
          new Preset("Gravity Hammer", B("_cooldown","2.5"), B("_damage","200"), B("gravity","radius=6","angle=120","strength=9"), B("shockwave","chance=100","radius=3.5","damagePercent=40","force=10"), B("hitvisual","style=15","colour=0.5,0.2,1","size=1.3"), B("impact","hitStop=0.06","shake=0.5","fovPunch=2")),
          new Preset("Duelist", B("_cooldown","0.9"), B("_damage","90"), B("parry","chance=45","cooldown=1","counter=true","stagger=6"), B("counter","multiplier=2.5","window=3"), B("crit","chance=15","multiplier=2"), B("hitvisual","style=0","colour=1,0.95,0.7","size=0.9")),
          new Preset("Giant Slayer", B("_damage","130"), B("giantslayer","maxBonusPercent=150"), B("shieldbreak","multiplier=2.5","disarmChance=25"), B("pierce","chance=50"), B("hitvisual","style=4","colour=1,0.6,0.2","size=1.1")),
          new Preset("Spear", B("_cooldown","1.2"), B("_damage","110"), B("_range","3.5"), B("reach","multiplier=1.6"), B("lunge","force=9","minDistance=2","maxDistance=6"), B("sweetspot","tipMultiplier=1.6","baseMultiplier=0.6"), B("hitvisual","style=0","colour=1,1,0.9","size=0.8")),
          new Preset("Brawler Knuckles", B("_cooldown","0.5"), B("_damage","50"), B("combo","steps=4","damagePerStep=15","speedPerStep=20","knockPerStep=25"), B("uppercut","every=4","force=12","hopWithIt=true"), B("hitvisual","style=4","colour=1,0.9,0.5","size=0.9"), B("impact","hitStop=0.04","shake=0.2")),
          new Preset("Ronin Charge", B("_damage","140"), B("charge","minDistance=6","speedMultiplier=2.2","seconds=2","cooldown=8","damagePercent=30","knock=9"), B("toss","chance=25","force=9"), B("hitvisual","style=3","colour=1,0.85,0.6","size=1")),
          new Preset("Boomerang Blade", B("_damage","100"), B("throw","minDistance=6","maxDistance=20","cooldown=5","damagePercent=140","speed=24"), B("echo","delay=0.4","damagePercent=40"), B("hitvisual","style=2","colour=0.9,0.95,1","size=1")),
          new Preset("Party Sword", B("_damage","80"), B("hitvisual","style=16","colour=1,1,1","size=1.2"), B("knockback","mode=1","force=10"), B("glow","colour=1,0.4,0.9","intensity=2","range=3","pulseSpeed=4"), B("sounds","pitchVariation=0.3","volume=1")),
        };

        /// <summary>
        /// Builds a new array on every read, so a caller that needs the names repeatedly should
        /// keep the result.
        /// </summary>
        public static string[] Names { get { return BuildNames(); } }
        static string[] BuildNames()
        {
            // Slot 0 holds a placeholder prompt, so preset i sits at index i+1. With the 25
            // presets above the array has 26 entries and "Katana" is at index 1.
            var n = new string[All.Count + 1]; n[0] = "Pick a preset";
            for (int i = 0; i < All.Count; i++) n[i + 1] = All[i].Name;
            return n;
        }
    }

    /// <summary>
    /// Static recorder for melee practice stats. All fields are shared across the whole game, so
    /// only one session can run at a time.
    /// </summary>
    public static class MC_MeleeRange
    {
        /// <summary>
        /// Record, Tick and DrawPanel do nothing while this is false.
        /// </summary>
        public static bool Active;
        /// <summary>
        /// lastHitAt stays 0 until the first recorded hit, which DrawPanel uses to tell that no hit
        /// has landed yet.
        /// </summary>
        static float started, total, biggest, lastHitAt, bestKnock;
        static int hits, crits, heavies;
        /// <summary>
        /// Most recent hits, newest first, each paired with a "CRIT " or "HEAVY " tag or an empty
        /// one, capped at six.
        /// </summary>
        static readonly List<KeyValuePair<string, float>> recent = new List<KeyValuePair<string, float>>();

        public static void Begin()
        {
            // Resets every counter and stamps the start time, so stats from an earlier session
            // never carry over.
            Active = true; started = Time.time; total = 0; biggest = 0; hits = 0; crits = 0; heavies = 0; bestKnock = 0; lastHitAt = 0;
            recent.Clear(); watching.Clear();
        }
        /// <summary>
        /// Clears only the watch list and leaves the totals in place until the next Begin, but
        /// DrawPanel stops drawing them once Active is false.
        /// </summary>
        public static void End() { Active = false; watching.Clear(); }

        public static void Record(MC_MeleeHit h, float damage)
        {
            if (!Active) return;
            total += damage; biggest = Mathf.Max(biggest, damage); hits++; lastHitAt = Time.time;
            if (h.crit) crits++;
            if (h.heavy) heavies++;
            // Crit wins over heavy, so a hit that is both is tagged and listed only as "CRIT ",
            // although both counters still go up.
            string tag = h.crit ? "CRIT " : (h.heavy ? "HEAVY " : "");
            recent.Insert(0, new KeyValuePair<string, float>(tag, damage));
            // Inserting at the front and trimming the tail keeps the six newest hits.
            if (recent.Count > 6) recent.RemoveAt(recent.Count - 1);
            // watch how far the target flew
            if (h.target != null && h.target.mainRig != null) watching.Add(new Watch { d = h.target, from = h.target.mainRig.position, until = Time.time + 1.2f });
        }

        /// <summary>
        /// A target being tracked after a hit: its position at the moment of impact and the time
        /// when tracking stops, 1.2 seconds later.
        /// </summary>
        class Watch { public DataHandler d; public Vector3 from; public float until; }
        static readonly List<Watch> watching = new List<Watch>();

        public static void Tick()
        {
            if (!Active) return;
            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = watching.Count - 1; i >= 0; i--)
            {
                var w = watching[i];
                // Drops a watch once its target or rig is gone or its 1.2 second window has
                // passed. Otherwise the distance from the impact position can only raise
                // bestKnock, never lower it.
                if (w.d == null || w.d.mainRig == null || Time.time > w.until) watching.RemoveAt(i);
                else bestKnock = Mathf.Max(bestKnock, MC_PQ2.FlatDist(w.d.mainRig.position, w.from));
            }
        }

        public static void DrawPanel(MC_EditorTools t, float x, float y)
        {
            if (!Active) return;
            // Fixed 330 by 330 box at the given position, with the content inset by 12 units at
            // the sides and 8 at the top and bottom.
            var r = new Rect(x, y, 330f, 330f);
            GUI.Box(r, GUIContent.none, t.StyleBox); MC_EditorTools.BlockRect(r);
            GUILayout.BeginArea(new Rect(r.x + 12f, r.y + 8f, r.width - 24f, r.height - 16f));
            GUILayout.Label("MELEE RANGE", t.StyleHeader);
            // Measures rates over the time from Begin to the last hit, or to now if nothing has
            // hit yet, and never less than 1 second. Example: with Begin at 10 s, a last hit at 14
            // s and 400 total damage, span is 4 and the panel shows 100.0 damage per second. A
            // single hit 0.2 s in is divided by 1, not 0.2.
            float span = Mathf.Max(1f, (lastHitAt > 0 ? lastHitAt : Time.time) - started);
            Row(t, "Total damage", total.ToString("0"));
            Row(t, "Damage per second", (total / span).ToString("0.0"));
            Row(t, "Hits", hits.ToString() + "  (" + (hits / span).ToString("0.00") + " per s)");
            // Shows 0 instead of dividing by zero when there are no hits.
            Row(t, "Average hit", (hits > 0 ? total / hits : 0f).ToString("0"));
            Row(t, "Biggest hit", biggest.ToString("0"));
            Row(t, "Crits / heavies", crits.ToString() + " / " + heavies.ToString());
            Row(t, "Knockback (max)", bestKnock.ToString("0.0") + " m");
            GUILayout.Space(6f);
            string hitsTxt = "";
            // Lists the hits newest first, each as its tag followed by the damage rounded to a
            // whole number.
            foreach (var k in recent) hitsTxt += k.Key + k.Value.ToString("0") + "   ";
            GUILayout.Label("<b>Last hits:</b> " + (hitsTxt == "" ? "-" : hitsTxt), t.StyleSmallRich);
            GUILayout.EndArea();
        }

        /// <summary>
        /// One label and value pair, with the label column held at 170 units so the values line up.
        /// </summary>
        static void Row(MC_EditorTools t, string label, string value)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, t.StyleSmall, GUILayout.Width(170f));
            GUILayout.Label(value, t.StyleValue);
            GUILayout.EndHorizontal();
        }
    }

    /// <summary>Data handed to behaviours on each damaging hit.</summary>
    public class MC_MeleeHit
    {
        public MC_MeleeRuntime rt;
        public DataHandler target;
        public Unit by;
        public Vector3 point;
        public Vector3 normal;
        public Vector3 dir;
        public float baseDamage;
        public float knockMul;
        public bool pierce;
        public bool crit;
        public bool heavy;
        public int combo;
        // filled in after the hit lands
        public float finalDamage;
        public bool killed;
        public Rigidbody rig;
        public Collider col;
        public Transform hitTransform;
        /// <summary>
        /// Damage multiplier that defaults to 1, so an untouched hit deals exactly baseDamage.
        /// </summary>
        public float mult = 1f;
        /// <summary>
        /// Uses finalDamage once it is positive and otherwise estimates baseDamage times mult.
        /// Example: base 110 with mult 2.2 and no final value gives 242. A finalDamage of 0 or
        /// below also falls back to the estimate.
        /// </summary>
        public float Dealt { get { return finalDamage > 0f ? finalDamage : baseDamage * mult; } }
    }

    /// <summary>
    /// Base for melee behaviour components. Every hook is an empty virtual method, so a subclass
    /// overrides only the events it needs.
    /// </summary>
    public abstract class MC_MeleeBase : MonoBehaviour
    {
        /// <summary>
        /// Calls MC_MeleeRuntime.Ensure on this GameObject. A subclass that overrides Start must
        /// call base.Start to keep this step.
        /// </summary>
        protected virtual void Start() { MC_MeleeRuntime.Ensure(gameObject); }
        public virtual void OnSwing(MC_MeleeRuntime rt) { }
        /// <summary>
        /// Receives the hit before it is applied. Changes to fields such as mult or crit belong
        /// here, unlike OnHit and OnKill, which receive the same record later.
        /// </summary>
        public virtual void Modify(MC_MeleeHit h) { }
        public virtual void OnHit(MC_MeleeHit h) { }
        public virtual void OnKill(MC_MeleeHit h) { }
        public virtual void OnGround(MC_MeleeRuntime rt, Vector3 point, Vector3 normal) { }
        public virtual void Tick(MC_MeleeRuntime rt, float dt) { }
        /// <summary>
        /// Returns 0 by default, so a behaviour that does not override this adds no speed.
        /// </summary>
        public virtual float SpeedBonus(MC_MeleeRuntime rt) { return 0f; }
        /// <summary>
        /// Damage is passed by ref, so an override can lower or raise what the holder takes.
        /// </summary>
        public virtual void OnHolderHurt(MC_MeleeRuntime rt, ref float damage, Unit damager, int kind) { }
        public virtual void OnGuard(MC_MeleeRuntime rt, Unit attacker, Vector3 point, bool parry) { }
        /// <summary>
        /// Takes a percentage from 0 to 100. Example: 20 passes when Random.value is below 0.2, and
        /// 0 or less never passes.
        /// </summary>
        protected static bool Roll(float percent) { return Random.value * 100f < percent; }
        /// <summary>
        /// Reads the vector's x, y and z as red, green and blue, with alpha defaulting to fully
        /// opaque.
        /// </summary>
        protected static Color C(Vector3 rgb, float a = 1f) { return new Color(rgb.x, rgb.y, rgb.z, a); }
    }

}
