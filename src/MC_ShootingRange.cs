/*
 * Runs an in-editor shooting range, in which copies of a projectile are fired at dummy units laid
 * out by a chosen scenario and the results are read back. Toggle opens the range. After that, the
 * editor calls Tick once per update with the projectile. Tick respawns the layout whenever
 * `rebuild` is set, keeps the red shooter post in place, handles shift-drag and fires on a timer.
 * Fire clones the asset onto the Red team, stores a Shot record as `current`, and attaches an
 * MC_RangeShot to the clone. Damage and Noted add to `current`, and Readout summarises the last
 * ten records in the panel that DrawPanel draws. The geometry is held in three shared fields,
 * `dummyPos`, `shooterDir` and `distance`. The debug view fills pooled lines and `labels` during
 * Tick, and DrawOverlay reads them later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Landfall.TABS;
using GarneNo.Database;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Editor shooting range: fire your projectile at a chosen set of dummy units and read back what happened.
    /// Opened from the shot editor.
    /// </summary>
    public static class MC_ShootingRange
    {
        /// <summary>
        /// Gates Tick, Noted and IsTarget. Toggle sets it and Close clears it.
        /// </summary>
        public static bool Open;

        /// <summary>True while the dummy or the shooter marker is being dragged in the view.</summary>
        public static bool Dragging;

        /// <summary>
        /// Indexed by `scenario`, and Build switches on the same index. Index 4 ("Far away") has no
        /// case of its own: it spawns the default single dummy and differs only by the distance
        /// that SetScenario sets.
        /// </summary>
        public static readonly string[] Scenarios =
        {
            "Single", "Line of 5", "Tight cluster", "Shielded unit", "Far away", "Behind a wall", "Wounded allies nearby", "Big boss unit"
        };

        /// <summary>
        /// Must stay the same length and order as Scenarios, because DrawPanel indexes both arrays
        /// with `scenario`.
        /// </summary>
        public static readonly string[] ScenarioTips =
        {
            "One dummy.", "Five in a row: pierce, chain lightning, ricochet.", "A tight group: explosions, splash, black holes.",
            "A shield unit: Shield Breaker, Phase Through Shields.", "Far away: sniper damage by distance, Mortar Lob, falloff.",
            "A wall in the way: Portal Shot, Sky Drop, Burrow, Lob.", "Hurt allies of the shooter nearby: healing arrows, Seek Wounded Allies.",
            "A huge high-health unit with two small ones: Heat-Seeker, Priority Target, Execute."
        };

        /// <summary>
        /// Within this class, the `movement` index is only cycled and displayed.
        /// </summary>
        public static readonly string[] Movements = { "Stand still", "Strafe side to side", "Run at the shooter", "Run away", "Circle around", "Zig-zag dodge", "Jump" };

        /// <summary>
        /// Worked example: with `shooterDir` at its default (-1,0,0) and `distance` 14, the shooter
        /// sits 14 m along -x from the dummy and 2.5 m up.
        /// </summary>
        internal static Vector3 ShooterPos => dummyPos + shooterDir * distance + Vector3.up * ShooterHeight;
        /// <summary>
        /// The same horizontal point as ShooterPos, without the height, passed through
        /// MC_PFx.Ground. The marker and the drag hit test use it.
        /// </summary>
        internal static Vector3 ShooterGround => MC_PFx.Ground(dummyPos + shooterDir * distance);
        /// <summary>
        /// Every assignment to `shooterDir` has a zero y, so this cross product never degenerates.
        /// For (-1,0,0) it gives (0,0,1).
        /// </summary>
        internal static Vector3 Side => Vector3.Cross(Vector3.up, shooterDir).normalized;

        /// <summary>
        /// Written only by Toggle, which places the dummy 4 m along +x from it.
        /// </summary>
        private static Vector3 origin;
        internal static Vector3 dummyPos;
        /// <summary>
        /// Horizontal unit vector pointing from the dummy toward the shooter.
        /// </summary>
        private static Vector3 shooterDir = Vector3.left;
        /// <summary>
        /// Drag and the slider clamp this to 3–80 m. SetScenario jumps it to 45 m or back to 14 m.
        /// </summary>
        private static float distance = 14f;
        internal static float moveSpeed = 3f;
        /// <summary>
        /// Also sets the wall's offset from the dummy and the marker's height.
        /// </summary>
        private const float ShooterHeight = 2.5f;
        internal static int scenario;
        internal static int movement;
        /// <summary>
        /// Compared against unscaled time, so the slow-motion replay does not stretch the auto-fire
        /// interval.
        /// </summary>
        private static float nextFire;
        private static bool autoFire = true;
        /// <summary>
        /// In shots per second. The interval is 1 / max(0.1, rate), so 0.7 gives about 1.43 s.
        /// </summary>
        private static float fireRate = 0.7f;
        private static bool manualAngle;
        /// <summary>
        /// Elevation in degrees above the flat line to the target, used only when `manualAngle` is
        /// on. The slider range is -20 to 75.
        /// </summary>
        private static float angle = 10f;
        internal static bool debug;
        /// <summary>
        /// Only toggled in this class.
        /// </summary>
        internal static bool trace = true;

        /// <summary>
        /// Null means the fallback blueprint from DummyBlueprint.
        /// </summary>
        private static Landfall.TABS.UnitBlueprint dummyUnit;
        /// <summary>
        /// The last projectile handed to Tick. Fire clones it.
        /// </summary>
        private static GameObject asset;
        /// <summary>
        /// Created lazily by Tick and destroyed by Close.
        /// </summary>
        private static GameObject shooterMarker;
        /// <summary>
        /// Holds every object a blueprint spawn returned, not just the first, so Clear removes them
        /// all.
        /// </summary>
        private static readonly List<GameObject> spawned = new List<GameObject>();
        /// <summary>
        /// Scenery for the current scenario, such as the wall.
        /// </summary>
        private static readonly List<GameObject> props = new List<GameObject>();
        /// <summary>
        /// Starts true so the first Tick builds the layout. Drag, scenario changes and dummy picks
        /// set it again.
        /// </summary>
        private static bool rebuild = true;
        /// <summary>
        /// 1 means the dummy is being dragged, 2 means the shooter post.
        /// </summary>
        private static int dragWhat;

        /// <summary>
        /// Result of one fired projectile. `fired` holds scaled Time.time. `hit`, `flight` and
        /// `dist` are filled on the first non-ability damage. `done` is not written here, and
        /// Readout treats it as the shot having finished.
        /// </summary>
        internal class Shot
        {
            public float fired;
            public Vector3 start;
            public bool hit;
            public bool done;
            public float flight;
            public float dist;
            public float damage;
            /// <summary>
            /// Counts per event name, incremented by Noted.
            /// </summary>
            public readonly Dictionary<string, int> extras = new Dictionary<string, int>();
        }

        /// <summary>
        /// Holds at most the ten newest shots. Fire drops the oldest.
        /// </summary>
        private static readonly List<Shot> shots = new List<Shot>();
        /// <summary>
        /// The most recently fired shot, which Damage and Noted credit.
        /// </summary>
        private static Shot current;
        /// <summary>
        /// Holds one follower per fired clone. Entries turn null once the clone is destroyed and
        /// are pruned each Tick.
        /// </summary>
        internal static readonly List<MC_RangeShot> live = new List<MC_RangeShot>();

        // last shot, so it can be replayed
        private static bool hasLast;
        /// <summary>
        /// Written by every Fire, replays included, so SLOW-MO REPLAY repeats the same start and
        /// rotation.
        /// </summary>
        private static Vector3 lastStart;
        private static Quaternion lastAim;

        /// <summary>
        /// Acts as Close when the range is already open. Otherwise the dummy goes 4 m along +x of
        /// the preview centre, the shooter is reset to -x, and the first auto shot waits half a
        /// second.
        /// </summary>
        public static void Toggle(Vector3 previewCentre)
        {
            if (Open) { Close(); return; }
            Open = true;
            origin = previewCentre;
            dummyPos = MC_PFx.Ground(origin + new Vector3(4f, 0f, 0f));
            shooterDir = Vector3.left;
            rebuild = true;
            nextFire = Time.unscaledTime + 0.5f;
        }

        public static void Close()
        {
            // Safe to call twice. The shot history and `current` survive closing.
            if (!Open) return;
            Open = false;
            Dragging = false;
            Clear();
            if (shooterMarker != null) UnityEngine.Object.Destroy(shooterMarker);
            // Iterates a copy of `live`, then empties it.
            foreach (MC_RangeShot f in live.ToArray()) if (f != null) UnityEngine.Object.Destroy(f.gameObject);
            live.Clear();
            // Hides every pooled debug line, not just those unused this tick.
            Lines.EndAll();
        }

        /// <summary>
        /// Removes units and scenery only. The marker and the live shots are left alone.
        /// </summary>
        private static void Clear()
        {
            foreach (GameObject g in spawned) if (g != null) UnityEngine.Object.Destroy(g);
            spawned.Clear();
            foreach (GameObject g in props) if (g != null) UnityEngine.Object.Destroy(g);
            props.Clear();
        }

        /// <summary>
        /// The fallback is looked up again on every access, not cached.
        /// </summary>
        private static Landfall.TABS.UnitBlueprint DummyBlueprint =>
            dummyUnit ?? MC_EditorTools.FindVanillaUnit("SQUIRE", "PEASANT", "FARMER", "HALFLING");

        /// <summary>
        /// Returns the first spawned object, or null when the blueprint is null, the spawn returns
        /// nothing, or it throws. Units spawn facing along `shooterDir`. Targets also get a
        /// test-dummy component and a mover anchored at their spawn point. Every unit gets an
        /// MC_RangeTarget carrying the target, health and wounded values that PrimaryTarget and
        /// IsTarget read.
        /// </summary>
        private static GameObject SpawnOne(Landfall.TABS.UnitBlueprint bp, Vector3 at, Landfall.TABS.Team team, float size, bool target, float health = -1f, bool wounded = false)
        {
            if (bp == null) return null;
            try
            {
                // Raised 0.1 m above the point that MC_PFx.Ground returns.
                GameObject[] made = bp.Spawn(MC_PFx.Ground(at) + Vector3.up * 0.1f, Quaternion.LookRotation(shooterDir), team, size);
                if (made == null || made.Length == 0 || made[0] == null) return null;
                foreach (GameObject g in made) if (g != null) spawned.Add(g);
                GameObject unit = made[0];
                if (target)
                {
                    unit.AddComponent<MC_TestDummy>();
                    unit.AddComponent<MC_RangeMover>().anchor = MC_PFx.Ground(at);
                }
                var tag = unit.AddComponent<MC_RangeTarget>();
                tag.isTarget = target;
                tag.health = health;
                tag.wounded = wounded;
                return unit;
            }
            catch (Exception e)
            {
                // Callers accept the null, and the shielded case checks for it before using the
                // unit.
                Debug.LogWarning("UC++ : range target failed: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Clears `rebuild` first and respawns from scratch. The layout depends on `dummyPos`,
        /// `shooterDir` and Side, never on `distance`.
        /// </summary>
        private static void Build()
        {
            rebuild = false;
            Clear();
            Landfall.TABS.UnitBlueprint bp = DummyBlueprint;
            Vector3 side = Side;
            switch (scenario)
            {
                case 1: // line of five
                    // Extends away from the shooter, at 0, 1.6, 3.2, 4.8 and 6.4 m behind the
                    // dummy.
                    for (int i = 0; i < 5; i++) SpawnOne(bp, dummyPos - shooterDir * (i * 1.6f), Landfall.TABS.Team.Blue, 1f, true);
                    break;
                case 2: // tight cluster
                    SpawnOne(bp, dummyPos, Landfall.TABS.Team.Blue, 1f, true);
                    for (int i = 0; i < 5; i++)
                    {
                        // Five ring units at 72° steps on a 1.3 m radius, plus the centre one,
                        // make six targets.
                        float a = i / 5f * Mathf.PI * 2f;
                        SpawnOne(bp, dummyPos + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 1.3f, Landfall.TABS.Team.Blue, 1f, true);
                    }
                    break;
                case 3: // shielded
                    {
                        // Falls back to the normal dummy when none of the named units is found.
                        // The timed buff is keyed "mc_range_armour", which Statuses hides.
                        GameObject g = SpawnOne(MC_EditorTools.FindVanillaUnit("SHIELD", "HOPLITE", "KNIGHT") ?? bp, dummyPos, Landfall.TABS.Team.Blue, 1f, true);
                        Unit u = g != null ? g.GetComponent<Unit>() : null;
                        if (u != null && u.data != null) MC_TimedBuff.For(u.data)?.Set("mc_range_armour", 1f, 0f, 0.3f, 99999f);
                        break;
                    }
                case 5: // behind a wall: a solid long wall between the shooter and the dummy
                    {
                        SpawnOne(bp, dummyPos, Landfall.TABS.Team.Blue, 1f, true);
                        // Placed ShooterHeight (2.5 m) in front of the dummy toward the shooter.
                        // It is 3 m tall and centred 1.5 m up, so its base sits at the grounded
                        // point. Facing along `shooterDir` makes the 0.4 scale its thickness along
                        // the line of fire and 3.5 its width across it.
                        GameObject wall = MC_PQ2.Prim(PrimitiveType.Cube, new Color(0.55f, 0.5f, 0.45f), true);
                        wall.name = "MC_RangeWall";
                        int mapLayer = LayerMask.NameToLayer("Map");
                        // Keeps the default layer when no "Map" layer exists.
                        if (mapLayer >= 0) wall.layer = mapLayer;
                        wall.transform.position = MC_PFx.Ground(dummyPos + shooterDir * ShooterHeight) + Vector3.up * 1.5f;
                        wall.transform.rotation = Quaternion.LookRotation(shooterDir);
                        wall.transform.localScale = new Vector3(3.5f, 3f, 0.4f);
                        props.Add(wall);
                        break;
                    }
                case 6: // wounded allies nearby
                    SpawnOne(bp, dummyPos, Landfall.TABS.Team.Blue, 1f, true);
                    // These allies are on Red, the team Fire gives the projectile, and are not
                    // targets. Two stand 2.2 m to either side and 1 m toward the shooter, and one
                    // stands 3 m straight toward the shooter.
                    SpawnOne(bp, dummyPos + side * 2.2f + shooterDir * 1f, Landfall.TABS.Team.Red, 1f, false, -1f, true);
                    SpawnOne(bp, dummyPos - side * 2.2f + shooterDir * 1f, Landfall.TABS.Team.Red, 1f, false, -1f, true);
                    SpawnOne(bp, dummyPos + shooterDir * 3f, Landfall.TABS.Team.Red, 1f, false, -1f, true);
                    break;
                case 7: // a big boss with two small adds
                    // The boss spawns at size 2.2 with 6000 recorded in its tag. The two small
                    // targets stand 3 m to either side.
                    SpawnOne(bp, dummyPos, Landfall.TABS.Team.Blue, 2.2f, true, 6000f);
                    SpawnOne(bp, dummyPos + side * 3f, Landfall.TABS.Team.Blue, 1f, true);
                    SpawnOne(bp, dummyPos - side * 3f, Landfall.TABS.Team.Blue, 1f, true);
                    break;
                // Covers scenario 0 and scenario 4 ("Far away").
                default:
                    SpawnOne(bp, dummyPos, Landfall.TABS.Team.Blue, 1f, true);
                    break;
            }
        }

        /// <summary>The dummy a heat-seeking or beam shot should be chasing.</summary>
        private static DataHandler PrimaryTarget()
        {
            // Returns the first live target in spawn order. Build spawns the central unit first,
            // so in every scenario this is the one at `dummyPos`. Returns null when none has a
            // main rig.
            foreach (GameObject g in spawned)
            {
                var tag = g != null ? g.GetComponent<MC_RangeTarget>() : null;
                var unit = g != null ? g.GetComponent<Unit>() : null;
                if (tag != null && tag.isTarget && unit != null && unit.data != null && unit.data.mainRig != null) return unit.data;
            }
            return null;
        }

        // ---- called from the editor's coroutine --------------------------------------

        public static void Tick(GameObject projectile)
        {
            // Stores the asset before anything else, so Fire and the drag code use this tick's
            // projectile.
            if (!Open) return;
            asset = projectile;
            // Once every spawned object has been destroyed, the count drops to zero and the layout
            // is built again.
            spawned.RemoveAll(g => g == null);
            if (rebuild || spawned.Count == 0) Build();

            // the shooter post
            if (shooterMarker == null)
            {
                shooterMarker = MC_PQ2.Prim(PrimitiveType.Cylinder, new Color(1f, 0.3f, 0.25f), false);
                shooterMarker.name = "MC_RangeShooter";
            }
            // Centred at half ShooterHeight with a y scale of half ShooterHeight, so a
            // two-unit-tall cylinder spans from the ground to the shooter's height.
            shooterMarker.transform.position = ShooterGround + Vector3.up * (ShooterHeight * 0.5f);
            shooterMarker.transform.localScale = new Vector3(0.35f, ShooterHeight * 0.5f, 0.35f);

            HandleDrag();

            if (autoFire && Time.unscaledTime >= nextFire)
            {
                // The next shot is scheduled before firing, so a failed Fire still waits a full
                // interval.
                nextFire = Time.unscaledTime + 1f / Mathf.Max(0.1f, fireRate);
                Fire();
            }

            live.RemoveAll(s => s == null);

            // Begin rewinds the pool and `labels` is emptied, so DebugView's output lasts one
            // tick. With debug off, End hides every line.
            Lines.Begin();
            labels.Clear();
            if (debug) DebugView();
            Lines.End();
        }

        // ---- dragging -----------------------------------------------------------------

        private static Camera Cam() => MC_CombatHud.Cam();

        /// <summary>
        /// Casts the mouse ray onto a flat plane at the dummy's height. A drag starts only on a
        /// shift-click this frame that is not over the tools, within 4 m of the dummy or the
        /// shooter's ground point. The closer one is taken, and a tie goes to the dummy. Once a
        /// drag starts, shift is no longer needed. Releasing the left button ends it.
        /// </summary>
        private static void HandleDrag()
        {
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            Camera cam = Cam();
            if (cam == null) return;
            // ray onto the plane the things stand on
            var plane = new Plane(Vector3.up, dummyPos);
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            if (!plane.Raycast(ray, out float d)) return;
            Vector3 hit = ray.GetPoint(d);

            if (!Dragging && shift && Input.GetMouseButtonDown(0) && !MC_EditorTools.MouseOverTools())
            {
                float toDummy = MC_PQ2.FlatDist(hit, dummyPos), toShooter = MC_PQ2.FlatDist(hit, ShooterGround);
                if (Mathf.Min(toDummy, toShooter) < 4f)
                {
                    Dragging = true;
                    dragWhat = toDummy <= toShooter ? 1 : 2;
                }
            }
            if (!Dragging) return;
            if (!Input.GetMouseButton(0)) { Dragging = false; return; }

            if (dragWhat == 1)
            {
                Vector3 delta = new Vector3(hit.x - dummyPos.x, 0f, hit.z - dummyPos.z);
                // Moves under 0.02 m are ignored (0.0004 is that distance squared).
                if (delta.sqrMagnitude < 0.0004f) return;
                // Keeps the shooter where it stood by recomputing direction and distance from its
                // old ground point. Example: shooter at (-10,0,0), dummy moved to (4,0,3). Then
                // back is (-14,0,-3), distance becomes about 14.3, and the direction points toward
                // the old spot. Within 1 m, both are kept and the shooter moves with the dummy.
                Vector3 oldShooter = ShooterGround;
                dummyPos = MC_PFx.Ground(dummyPos + delta);
                Vector3 back = new Vector3(oldShooter.x - dummyPos.x, 0f, oldShooter.z - dummyPos.z);
                if (back.magnitude > 1f) { shooterDir = back.normalized; distance = Mathf.Clamp(back.magnitude, 3f, 80f); }
                rebuild = true; // the scenarios bunch up units around the dummy
            }
            else
            {
                // Cursor points within 1 m of the dummy are ignored. Changing only the distance
                // does not rebuild, because Build ignores `distance`.
                Vector3 dir = new Vector3(hit.x - dummyPos.x, 0f, hit.z - dummyPos.z);
                if (dir.magnitude > 1f)
                {
                    Vector3 newDir = dir.normalized;
                    if (newDir != shooterDir) rebuild = true; // walls, lines and facing follow the shooter direction
                    shooterDir = newDir;
                    distance = Mathf.Clamp(dir.magnitude, 3f, 80f);
                }
            }
        }

        // ---- firing -------------------------------------------------------------------

        private static void Fire(Vector3? fromOverride = null, Quaternion? aimOverride = null)
        {
            // Does nothing unless the asset has a MoveTransform somewhere, inactive children
            // included.
            if (asset == null || asset.GetComponentInChildren<MoveTransform>(true) == null) return;
            Vector3 from = fromOverride ?? ShooterPos;
            Quaternion aim;
            if (aimOverride.HasValue) aim = aimOverride.Value;
            else
            {
                DataHandler primary = PrimaryTarget();
                // Without a primary target, aims 1 m above `dummyPos` with zero target velocity.
                Vector3 target = primary != null ? primary.mainRig.position : dummyPos + Vector3.up;
                if (manualAngle)
                {
                    // Rotating by -angle about Cross(up, flat) tilts the flat direction upward. An
                    // angle of 10 aims 10° above level, and a negative angle aims below it.
                    Vector3 flat = new Vector3(target.x - from.x, 0f, target.z - from.z).normalized;
                    aim = Quaternion.LookRotation(Quaternion.AngleAxis(-angle, Vector3.Cross(Vector3.up, flat)) * flat);
                }
                else aim = MC_EditorTools.AimAt(asset, from, target, primary != null ? primary.mainRig.velocity : Vector3.zero);
            }
            // Recorded before instantiating, so the replay is enabled even if this shot throws.
            lastStart = from; lastAim = aim; hasLast = true;

            try
            {
                GameObject shot = UnityEngine.Object.Instantiate(asset, from, aim);
                shot.transform.localScale = asset.transform.localScale;
                (shot.GetComponent<TeamHolder>() ?? shot.AddComponent<TeamHolder>()).team = Landfall.TABS.Team.Red;
                shot.SetActive(true);
                // Activates the clone and enables every Behaviour in it, inactive children
                // included.
                foreach (Behaviour b in shot.GetComponentsInChildren<Behaviour>(true)) b.enabled = true;

                // Uses scaled Time.time, the same clock that Damage's and Noted's windows compare
                // against.
                var record = new Shot { fired = Time.time, start = from };
                shots.Add(record);
                if (shots.Count > 10) shots.RemoveAt(0);
                current = record;

                var follow = shot.AddComponent<MC_RangeShot>();
                follow.record = record;
                live.Add(follow);
                // Sets the clone to be destroyed after 8 s.
                UnityEngine.Object.Destroy(shot, 8f);
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : range shot failed: " + e.Message);
            }
        }

        /// <summary>
        /// Drops time to quarter speed, repeats the last shot and waits 3 real seconds, which is
        /// 0.75 s of game time. The old scale is restored only if nothing else changed it
        /// meanwhile. A saved scale of 0.05 or less, such as a pause, restores to 1 instead.
        /// </summary>
        private static IEnumerator Replay()
        {
            float before = Time.timeScale;
            Time.timeScale = 0.25f;
            MC_TimeGuard.Note(0.25f);
            Fire(lastStart, lastAim);
            yield return new WaitForSecondsRealtime(3f);
            if (Mathf.Approximately(Time.timeScale, 0.25f)) { Time.timeScale = before > 0.05f ? before : 1f; MC_TimeGuard.Restored(Time.timeScale); }
        }

        // ---- reporting ----------------------------------------------------------------

        /// <summary>True while a damage number applied to this dummy should be counted as shot damage.</summary>
        public static bool IsTarget(DataHandler d) => Open && d != null && d.unit != null && d.unit.GetComponent<MC_RangeTarget>() is MC_RangeTarget tag && tag.isTarget;

        /// <summary>
        /// Credits damage to the newest shot for 10 s after it was fired. Zero or negative amounts
        /// are ignored. The first non-ability hit fixes `hit`, the flight time and the distance
        /// from the shot's start to the target's rig. Example: fired at 5.0 s and hit at 5.4 s
        /// gives a flight of 0.4 s. Ability damage raises the total but never marks a hit.
        /// </summary>
        public static void Damage(DataHandler d, float amount, string ability)
        {
            if (current == null || amount <= 0f) return;
            if (Time.time - current.fired > 10f) return;
            current.damage += amount;
            if (ability == null && !current.hit) { current.hit = true; current.flight = Time.time - current.fired; current.dist = (d.mainRig.position - current.start).magnitude; }
            // Kind 1 is sent for direct damage and kind 2 for ability damage.
            int kind = ability != null ? 2 : 1; // ability damage shows in its own colour
            MC_CombatHud.Number(d, amount, kind);
        }

        /// <summary>
        /// Counts named events against the newest shot for 8 s after firing. Two "chain" notes give
        /// a count of 2, which Readout shows as "chain x2".
        /// </summary>
        public static void Noted(string what)
        {
            if (!Open || current == null || Time.time - current.fired > 8f || string.IsNullOrEmpty(what)) return;
            current.extras.TryGetValue(what, out int n);
            current.extras[what] = n + 1;
        }

        // ---- debugging view -----------------------------------------------------------

        private static readonly string[] RadiusFields = { "radius", "triggerRange", "triggerDistance" };

        /// <summary>
        /// For each live, active shot, inspects the components by their type names. A name
        /// suggesting seeking enables the target line and reads a public float `range` as the
        /// search reach, defaulting to 60. Any public float named in RadiusFields between 0.1 and
        /// 40 is drawn as a ring. MC_FlyBase.IsHeld drives the held and released labels.
        /// </summary>
        private static void DebugView()
        {
            foreach (MC_RangeShot sh in live)
            {
                if (sh == null || !sh.gameObject.activeInHierarchy) continue;
                Vector3 p = sh.transform.position;
                bool held = false, seeking = false, ballistic = false;
                float reach = 60f;
                foreach (Component c in sh.GetComponents<Component>())
                {
                    if (c == null) continue;
                    string name = c.GetType().Name;
                    if (c is MC_FlyBase fb && fb.IsHeld) held = true;
                    if (name.Contains("Homing") || name.Contains("Seek") || name.Contains("PerfectAim") || name.Contains("Snake") || name.Contains("HoverStrike") || name.Contains("Portal") || name.Contains("Delayed") || name.Contains("Warp"))
                    {
                        seeking = true;
                        // Type.GetField with only a name finds public fields only.
                        FieldInfo rf = c.GetType().GetField("range"); if (rf != null && rf.FieldType == typeof(float)) reach = (float)rf.GetValue(c);
                    }
                    if (name.Contains("LeadHoming") || name.Contains("PerfectAim")) ballistic = true;
                    foreach (string f in RadiusFields)
                    {
                        FieldInfo rf = c.GetType().GetField(f);
                        if (rf != null && rf.FieldType == typeof(float))
                        {
                            float r = (float)rf.GetValue(c);
                            if (r > 0.1f && r < 40f) Lines.Ring(p, r, new Color(0.3f, 0.9f, 1f, 0.6f));
                        }
                    }
                }
                // the unit it is currently hunting
                if (seeking)
                {
                    // The line is drawn to whatever MC_PQ.Nearest returns for this position, reach
                    // and the Red team.
                    DataHandler near = MC_PQ.Nearest(p, reach, true, Landfall.TABS.Team.Red);
                    if (near != null)
                    {
                        Lines.Line(p, near.mainRig.position, new Color(1f, 0.85f, 0.2f, 0.8f));
                        if (ballistic)
                        {
                            // where it will be, per the lead-homing projection
                            MoveTransform mt = sh.GetComponent<MoveTransform>();
                            // Falls back to a speed of 30 when the shot has no MoveTransform, and
                            // never uses a speed below 1.
                            float spd = mt != null ? Mathf.Max(1f, mt.velocity.magnitude) : 30f;
                            Vector3 lead = near.mainRig.position;
                            // Two refinement passes. Example: a target 20 m away, a shot speed of
                            // 40 and a target velocity of (2,0,0) give 0.5 s, so the lead is 1 m
                            // ahead. The second pass recomputes using the distance to that lead.
                            for (int i = 0; i < 2; i++) lead = near.mainRig.position + near.mainRig.velocity * ((lead - p).magnitude / spd);
                            Lines.Ring(lead, 0.3f, new Color(1f, 0.4f, 0.2f, 0.9f));
                            Lines.Line(near.mainRig.position, lead, new Color(1f, 0.4f, 0.2f, 0.6f));
                        }
                    }
                }
                if (held)
                {
                    // Tracks the held state on the follower itself, so release is detected per
                    // shot.
                    sh.wasHeld = true;
                    labels.Add(new KeyValuePair<Vector3, string>(p, "HELD / CHARGING"));
                }
                else if (sh.wasHeld)
                {
                    sh.wasHeld = false;
                    // RELEASED then shows for 0.6 s of game time.
                    sh.releasedAt = Time.time;
                }
                if (Time.time - sh.releasedAt < 0.6f) labels.Add(new KeyValuePair<Vector3, string>(p, "RELEASED"));
            }
        }

        /// <summary>Every effect the mods currently have on a unit, with its time left.</summary>
        private static List<KeyValuePair<string, float>> Statuses(Unit u)
        {
            // Gathers timed buffs, status runners and bleeding. The range's own markers and any
            // buff lasting over 9999 s are left out, so the 99999 s armour stays hidden.
            var list = new List<KeyValuePair<string, float>>();
            MC_TimedBuff buff = u.GetComponent<MC_TimedBuff>();
            if (buff != null) foreach (KeyValuePair<string, float> kv in buff.ActiveList())
            {
                if (kv.Key == "mc_dummy" || kv.Key == "mc_range_armour" || kv.Value > 9999f) continue;
                list.Add(new KeyValuePair<string, float>(Pretty(kv.Key), kv.Value));
            }
            foreach (MC_StatusRunner sr in u.GetComponentsInChildren<MC_StatusRunner>())
            {
                // If the `until` field is not found, every runner is listed with 1 s left.
                float left = StatusUntil != null ? (float)StatusUntil.GetValue(sr) - Time.time : 1f;
                if (left > 0f) list.Add(new KeyValuePair<string, float>(sr.kind.ToString().ToLowerInvariant(), left));
            }
            MC_Bleeding bd = u.GetComponent<MC_Bleeding>();
            if (bd != null && bd.enabled) list.Add(new KeyValuePair<string, float>("bleeding / burning", bd.SecondsLeft()));
            return list;
        }

        /// <summary>
        /// Example: "mc_fire_resist" becomes "fire resist". A key without the prefix only has its
        /// underscores replaced.
        /// </summary>
        private static string Pretty(string key) => (key.StartsWith("mc_") ? key.Substring(3) : key).Replace("_", " ");

        // ---- the window ----------------------------------------------------------------

        public static void DrawPanel(MC_EditorTools t, float x, float y)
        {
            // The panel is a fixed 520 by 610 box. Each row advances `cy`, so inserting a row
            // pushes later rows down.
            const float w = 520f, h = 610f;
            var rect = new Rect(x, y, w, h);
            MC_EditorTools.BlockRect(rect);
            GUI.Box(rect, GUIContent.none, t.StyleBox);
            float cx = x + 16f, cy = y + 10f;
            GUI.Label(new Rect(cx, cy, 400f, 32f), "SHOOTING RANGE", t.StyleHeader);
            // Returns straight after closing so nothing else is drawn for a range that is already
            // torn down.
            if (MC_Pad.Button(new Rect(x + w - 104f, cy, 88f, 32f), "CLOSE", t.StyleButton)) { Close(); return; }
            cy += 42f;

            GUI.Label(new Rect(cx, cy, 130f, 30f), "Targets", t.StyleSmall);
            // Adding Length before subtracting keeps the result non-negative. From 0, (0 + 8 - 1)
            // % 8 gives 7, the last scenario.
            if (MC_Pad.Button(new Rect(cx + 130f, cy, 36f, 30f), "<", t.StyleButton)) SetScenario((scenario + Scenarios.Length - 1) % Scenarios.Length);
            GUI.Label(new Rect(cx + 172f, cy, 268f, 30f), Scenarios[scenario], t.StyleValue);
            if (MC_Pad.Button(new Rect(cx + 448f, cy, 36f, 30f), ">", t.StyleButton)) SetScenario((scenario + 1) % Scenarios.Length);
            cy += 30f;
            GUI.Label(new Rect(cx, cy, 488f, 24f), ScenarioTips[scenario], t.StyleSmall);
            cy += 32f;

            GUI.Label(new Rect(cx, cy, 130f, 30f), "Dummy unit", t.StyleSmall);
            string dname = dummyUnit != null ? MC_EditorTools.OpponentName(dummyUnit) : "Basic (Squire)";
            // Names over 30 characters are cut to 29 plus a dot.
            if (dname.Length > 30) dname = dname.Substring(0, 29) + ".";
            if (MC_Pad.Button(new Rect(cx + 130f, cy, 354f, 30f), dname, t.StyleButton)) PickDummy();
            cy += 38f;

            GUI.Label(new Rect(cx, cy, 130f, 30f), "Movement", t.StyleSmall);
            if (MC_Pad.Button(new Rect(cx + 130f, cy, 36f, 30f), "<", t.StyleButton)) movement = (movement + Movements.Length - 1) % Movements.Length;
            GUI.Label(new Rect(cx + 172f, cy, 268f, 30f), Movements[movement], t.StyleValue);
            if (MC_Pad.Button(new Rect(cx + 448f, cy, 36f, 30f), ">", t.StyleButton)) movement = (movement + 1) % Movements.Length;
            cy += 36f;
            moveSpeed = SliderRow(t, cx, ref cy, "Speed", moveSpeed, 0.5f, 10f, moveSpeed.ToString("0.0") + " m/s");
            float newDist = SliderRow(t, cx, ref cy, "Distance", distance, 3f, 80f, distance.ToString("0") + " m");
            // Written back only on a real change, so rounding in the slider does not nudge a
            // distance set by drag.
            if (!Mathf.Approximately(newDist, distance)) distance = newDist;

            GUI.Label(new Rect(cx, cy, 130f, 30f), "Aim", t.StyleSmall);
            if (MC_Pad.Button(new Rect(cx + 130f, cy, 170f, 30f), manualAngle ? "Fixed angle" : "Auto (hits it)", manualAngle ? t.StyleButtonActive : t.StyleButton))
                manualAngle = !manualAngle;
            cy += 36f;
            if (manualAngle) angle = SliderRow(t, cx, ref cy, "Angle", angle, -20f, 75f, angle.ToString("0") + " deg");

            if (MC_Pad.Button(new Rect(cx, cy, 120f, 36f), "FIRE", t.StyleButton))
                Fire();
            if (MC_Pad.Button(new Rect(cx + 128f, cy, 160f, 36f), autoFire ? "AUTO-FIRE ON" : "AUTO-FIRE OFF", autoFire ? t.StyleButtonActive : t.StyleButton))
                autoFire = !autoFire;
            // The replay button stays disabled until the first Fire. The enabled state is restored
            // afterwards so later controls are not greyed.
            GUI.enabled = hasLast;
            // The coroutine needs a live MonoBehaviour, so nothing starts without the editor
            // instance.
            if (MC_Pad.Button(new Rect(cx + 296f, cy, 192f, 36f), "SLOW-MO REPLAY", t.StyleButton) && MC_EditorTools.Instance != null)
                MC_EditorTools.Instance.StartCoroutine(Replay());
            GUI.enabled = true;
            cy += 42f;

            fireRate = SliderRow(t, cx, ref cy, "Fire rate", fireRate, 0.2f, 5f, fireRate.ToString("0.0") + " /s");
            if (MC_Pad.Button(new Rect(cx, cy, 236f, 32f), trace ? "FLIGHT TRACE ON" : "FLIGHT TRACE OFF", trace ? t.StyleButtonActive : t.StyleButton))
                trace = !trace;
            if (MC_Pad.Button(new Rect(cx + 248f, cy, 236f, 32f), debug ? "DEBUG VIEW ON" : "DEBUG VIEW OFF", debug ? t.StyleButtonActive : t.StyleButton))
                debug = !debug;
            cy += 42f;

            GUI.Label(new Rect(cx, cy, 488f, 26f), Readout(), t.StyleSmallRich);
            // Skips 76 px for the three-line readout, though its label is 26 px tall.
            cy += 76f;
            GUI.Label(new Rect(cx, cy, 488f, 40f), "Shift + drag in the view moves the dummy or the red shooter post.", t.StyleSmall);
        }

        /// <summary>
        /// Draws a label, slider and value text on one row. Returns the slider's new value and
        /// moves `cy` down 32 px.
        /// </summary>
        private static float SliderRow(MC_EditorTools t, float cx, ref float cy, string name, float value, float min, float max, string shown)
        {
            GUI.Label(new Rect(cx, cy, 130f, 26f), name, t.StyleSmall);
            float v = MC_Pad.Slider(new Rect(cx + 130f, cy + 8f, 250f, 20f), value, min, max);
            GUI.Label(new Rect(cx + 392f, cy, 100f, 26f), shown, t.StyleSmall);
            cy += 32f;
            return v;
        }

        private static void SetScenario(int s)
        {
            scenario = s;
            // The far-away scenario jumps to 45 m. Any other scenario pulls back to 14 m only from
            // 44 m or more, so a distance of 30 set by hand is kept.
            if (s == 4) distance = 45f;
            else if (distance >= 44f) distance = 14f; // pull back in close for the other scenarios
            rebuild = true;
        }

        /// <summary>
        /// Lists every blueprint that has a UnitBase, sorted by display name ignoring case. Entry 0
        /// is the basic fallback, so a pick of p maps to units[p - 1], and 0 or below clears the
        /// choice. The picker opens on the current dummy.
        /// </summary>
        private static void PickDummy()
        {
            var units = new List<Landfall.TABS.UnitBlueprint>();
            foreach (IDatabaseEntity e in MC_DatabaseMaster._instance.db.UnitList)
                if (e is Landfall.TABS.UnitBlueprint u && u.UnitBase != null) units.Add(u);
            units.Sort((a, b) => string.Compare(MC_EditorTools.OpponentName(a), MC_EditorTools.OpponentName(b), StringComparison.OrdinalIgnoreCase));
            string[] labels = new string[units.Count + 1];
            labels[0] = "Basic (Squire)";
            int current = 0;
            for (int i = 0; i < units.Count; i++) { labels[i + 1] = MC_EditorTools.OpponentName(units[i]); if (units[i] == dummyUnit) current = i + 1; }
            MC_EditorTools.OpenOptionPicker("Range dummy unit", labels, current, picked =>
            {
                dummyUnit = picked <= 0 ? null : units[picked - 1];
                rebuild = true;
            });
        }

        /// <summary>
        /// Reports the newest shot, or the one before it while the newest is still in flight
        /// without a hit. The summary counts only finished or hit shots among the stored ten.
        /// Damage per second is the average times `fireRate`: 40 average at 0.7 /s gives 28.
        /// </summary>
        private static string Readout()
        {
            if (shots.Count == 0) return "No shots yet.";
            Shot s = shots[shots.Count - 1];
            // while one is in flight, report the one before it
            Shot show = (!s.done && !s.hit && shots.Count > 1) ? shots[shots.Count - 2] : s;
            // A hit wins over done. A shot that is neither shows as in flight.
            string head = show.hit ? "<color=#77ff77><b>HIT</b></color>" : show.done ? "<color=#ff7766><b>MISS</b></color>" : "<b>in flight</b>";
            string line = "Last shot: " + head + "   " + show.damage.ToString("0.#") + " damage";
            if (show.hit) line += "   " + show.flight.ToString("0.00") + " s   " + show.dist.ToString("0.0") + " m";
            var extras = new List<string>();
            foreach (KeyValuePair<string, int> kv in show.extras) extras.Add(kv.Key + (kv.Value > 1 ? " x" + kv.Value : ""));
            string more = extras.Count > 0 ? "Extras: " + string.Join(", ", extras.ToArray()) : "Extras: none";
            // session average
            float total = 0f;
            int n = 0, hits = 0;
            foreach (Shot q in shots) if (q.done || q.hit) { n++; total += q.damage; if (q.hit) hits++; }
            float avg = n > 0 ? total / n : 0f;
            string summary = "Last " + n + " shots: " + hits + " hits, " + avg.ToString("0.#") + " avg damage, " + (avg * fireRate).ToString("0.#") + " damage/s at " + fireRate.ToString("0.0") + " shots/s";
            return line + "\n" + more + "\n" + summary;
        }

        // ---- the view: debug labels and statuses, drawn over the preview ---

        public static void DrawOverlay(MC_EditorTools t)
        {
            // Labels are drawn whatever the debug setting, but only DebugView adds them. Screen
            // positions are divided by Screen.height / 1080, and y is flipped because screen space
            // counts from the bottom while GUI space counts from the top.
            Camera cam = Cam();
            if (cam == null) return;
            float ui = Screen.height / 1080f;
            foreach (var lbl in labels)
            {
                Vector3 at = cam.WorldToScreenPoint(lbl.Key + Vector3.up * 0.6f);
                // Points behind the camera have z ≤ 0 and are skipped.
                if (at.z <= 0f) continue;
                GUI.Label(new Rect(at.x / ui - 100f, (Screen.height - at.y) / ui - 14f, 200f, 28f), "<b>" + lbl.Value + "</b>", t.StyleSmallRich);
            }
            if (!debug) return;
            // statuses above every dummy's head
            foreach (GameObject g in spawned)
            {
                Unit u = g != null ? g.GetComponent<Unit>() : null;
                if (u == null || u.data == null || u.data.mainRig == null) continue;
                List<KeyValuePair<string, float>> sts = Statuses(u);
                if (sts.Count == 0) continue;
                // Uses the main rig when the unit has no head.
                Transform head = u.data.head != null ? u.data.head : u.data.mainRig.transform;
                Vector3 at = cam.WorldToScreenPoint(head.position + Vector3.up * 0.9f);
                if (at.z <= 0f) continue;
                // Starts `Count × 22` px above the head point, so the stack of bars ends there.
                float sx = at.x / ui - 80f, sy = (Screen.height - at.y) / ui - sts.Count * 22f;
                foreach (KeyValuePair<string, float> st in sts)
                {
                    // A 5 s scale: 2.5 s fills half the bar, and anything from 5 s up fills it
                    // all.
                    float amount = Mathf.Clamp01(st.Value / 5f); // ruler 5 s, so short ones still show
                    GUI.color = new Color(0f, 0f, 0f, 0.6f);
                    GUI.DrawTexture(new Rect(sx, sy, 160f, 18f), Texture2D.whiteTexture);
                    GUI.color = new Color(1f, 0.6f, 0.2f, 0.9f);
                    GUI.DrawTexture(new Rect(sx, sy, 160f * amount, 18f), Texture2D.whiteTexture);
                    GUI.color = Color.white;
                    GUI.Label(new Rect(sx + 4f, sy - 3f, 200f, 22f), "<size=13>" + st.Key + "  " + st.Value.ToString("0.0") + " s</size>", t.StyleSmallRich);
                    sy += 22f;
                }
            }
            // Resets the tint after the loop so later GUI drawing is not coloured.
            GUI.color = Color.white;
        }

        /// <summary>Debug labels placed this tick, read by the overlay.</summary>
        private static readonly List<KeyValuePair<Vector3, string>> labels = new List<KeyValuePair<Vector3, string>>();

        /// <summary>
        /// Reflected once, public or not. It is null if MC_StatusRunner has no `until` field.
        /// </summary>
        private static readonly FieldInfo StatusUntil = typeof(MC_StatusRunner).GetField("until",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>Pooled debug lines and rings, reused every tick.</summary>
        private static class Lines
        {
            /// <summary>
            /// `used` counts the lines handed out since Begin. Lines from `used` onward are spare.
            /// </summary>
            private static readonly List<LineRenderer> pool = new List<LineRenderer>();
            private static int used;

            public static void Begin() => used = 0;

            private static LineRenderer Next(int points)
            {
                // Destroyed renderers are pruned before indexing, so `used` always points into
                // live entries.
                pool.RemoveAll(l => l == null);
                LineRenderer line;
                if (used < pool.Count) line = pool[used];
                else { line = MC_Vfx.Line("MC_RangeDebug", Color.white, 0.04f, points); pool.Add(line); }
                used++;
                line.gameObject.SetActive(true);
                line.positionCount = points;
                return line;
            }

            public static void Line(Vector3 a, Vector3 b, Color c)
            {
                LineRenderer line = Next(2);
                line.startColor = c;
                line.endColor = c;
                line.SetPosition(0, a);
                line.SetPosition(1, b);
            }

            public static void Ring(Vector3 at, float r, Color c)
            {
                LineRenderer line = Next(25);
                line.startColor = c;
                line.endColor = c;
                // 25 points spaced by i/24 make the last point land on the first, closing the
                // ring.
                for (int i = 0; i < 25; i++)
                {
                    float a = i / 24f * Mathf.PI * 2f;
                    line.SetPosition(i, at + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r);
                }
            }

            public static void End()
            {
                // Hides the spares. Lines drawn this tick stay visible until the next End.
                for (int i = used; i < pool.Count; i++) if (pool[i] != null) pool[i].gameObject.SetActive(false);
            }

            public static void EndAll()
            {
                // Rewinding first makes End hide the whole pool.
                used = 0;
                End();
            }
        }
    }
}
