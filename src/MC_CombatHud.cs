/*
 * Keeps one persistent overlay object that draws floating damage numbers, a full-screen flash and
 * tint, and a battle log of per-source totals. Other code calls the static Number, Flash, Tint and
 * MarkAdapted entry points once Ensure has created the host; until then they do nothing because
 * instance is null. Update runs each frame to fade the flash, handle hotkeys, expire numbers and
 * spot battle start and end, which resets or hides the log. OnGUI then paints tint, flash, an
 * optional battle HUD callback, the numbers and, when visible, the log. MC_BattleLog sums damage,
 * hits, kills and uses per team, unit name and source in a string-keyed table that Reset empties.
 */
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    // Floating damage numbers, screen flash/tint and the battle log overlay.
    public class MC_CombatHud : MonoBehaviour
    {
        /// <summary>
        /// Set only by Ensure; every static entry point returns early while it is null.
        /// </summary>
        internal static MC_CombatHud instance;

        internal Color flashColour;
        /// <summary>
        /// Current flash opacity; Update lowers it by flashFade per unscaled second until it
        /// reaches zero.
        /// </summary>
        internal float flashAlpha;
        internal float flashFade = 1f;
        internal Color tint;
        /// <summary>
        /// Compared with scaled Time.time, so the tint lasts in game time, while the flash fades in
        /// real time.
        /// </summary>
        internal float tintUntil;
        /// <summary>
        /// The previous frame's battle state, used to detect transitions and to decide in OnGUI
        /// whether to call the battle HUD hook.
        /// </summary>
        internal bool wasInBattle;
        internal Vector2 logScroll;
        internal GUIStyle numStyle;
        internal GUIStyle box;
        internal GUIStyle label;
        internal static Texture2D white;

        /// <summary>
        /// Oldest first; Number caps it at 70 and Update drops entries older than 1.1 seconds.
        /// </summary>
        internal readonly List<Num> nums = new List<Num>();

        // When a unit last adapted to incoming damage, so its numbers can be marked as such.
        internal static readonly Dictionary<DataHandler, float> adaptedAt = MC_BattleReset.Track(new Dictionary<DataHandler, float>());

        /// <summary>
        /// One on-screen number; at follows the unit while it lives, born is unscaled time and
        /// jitter is a fixed random screen offset.
        /// </summary>
        internal class Num
        {
            public DataHandler who;
            public Vector3 at;
            public float amount;
            public int kind;
            public bool adapted;
            public bool big;
            public float born;
            public Vector2 jitter;
        }

        /// <summary>
        /// Creates the host only once and marks it DontDestroyOnLoad so it survives scene loads;
        /// the view guard and debug tools share the same object.
        /// </summary>
        public static void Ensure()
        {
            if (instance == null)
            {
                GameObject host = new GameObject("MC_CombatHud");
                DontDestroyOnLoad(host);
                instance = host.AddComponent<MC_CombatHud>();
                MC_ViewGuard.Ensure(host);
                MC_DebugTools.Ensure(host);
            }
        }

        public static void MarkAdapted(DataHandler d)
        {
            // Stamped in scaled time; Number treats a hit within 0.05 seconds of this as adapted.
            adaptedAt[d] = Time.time;
        }

        /// <summary>
        /// Hits merge before the tiny check, so a sub-1 hit still adds to a recent number; hits of
        /// 3 and 4 of the same kind 0.1 seconds apart show as one 7. The adapted and big flags are
        /// fixed when the number is created and are not updated on a merge.
        /// </summary>
        public static void Number(DataHandler d, float amount, int kind)
        {
            if (instance == null || d == null || d.mainRig == null || !MC_CombatHooks.On(MC_CombatHooks.DamageNumbers, true))
            {
                return;
            }
            float adaptedTime;
            bool adapted = adaptedAt.TryGetValue(d, out adaptedTime) && Time.time - adaptedTime < 0.05f;
            bool tiny = amount < 1f && MC_CombatHooks.On(MC_CombatHooks.HideTinyNumbers, true);

            // Hits of the same kind on the same unit within a short window add up into one number.
            foreach (Num existing in instance.nums)
            {
                if (existing.who == d && existing.kind == kind && Time.unscaledTime - existing.born < 0.15f)
                {
                    existing.amount += amount;
                    existing.at = d.mainRig.position;
                    return;
                }
            }
            if (tiny)
            {
                return;
            }
            // When full, the oldest number is dropped to make room.
            if (instance.nums.Count >= 70)
            {
                instance.nums.RemoveAt(0);
            }
            // big is set when one hit is at least a quarter of max health: maxHealth 200 needs 50,
            // and a max health below 1 is treated as 1.
            instance.nums.Add(new Num
            {
                who = d,
                at = d.mainRig.position,
                amount = amount,
                kind = kind,
                adapted = adapted,
                big = amount >= Mathf.Max(1f, d.maxHealth) * 0.25f,
                born = Time.unscaledTime,
                jitter = Random.insideUnitCircle * 25f
            });
        }

        /// <summary>
        /// A new flash replaces any running one. Alpha 0.6 over 0.3 seconds fades at 2 per second;
        /// seconds below 0.05 are clamped, so the divisor is never zero.
        /// </summary>
        public static void Flash(Color colour, float alpha, float seconds)
        {
            if (instance == null || !MC_CombatHooks.On(MC_CombatHooks.ScreenFx, true) || !MC_Photo.Safe)
            {
                return;
            }
            instance.flashColour = colour;
            instance.flashAlpha = alpha;
            instance.flashFade = alpha / Mathf.Max(0.05f, seconds);
        }

        /// <summary>
        /// Replaces the current tint; OnGUI draws it at a fixed alpha of 0.12 whatever the colour's
        /// own alpha is.
        /// </summary>
        public static void Tint(Color colour, float seconds)
        {
            if (instance == null || !MC_CombatHooks.On(MC_CombatHooks.ScreenFx, true) || !MC_Photo.Safe)
            {
                return;
            }
            instance.tint = colour;
            instance.tintUntil = Time.time + seconds;
        }

        internal void Update()
        {
            // The power store ticks only while no editor tools instance exists; its exceptions are
            // swallowed so the rest of the frame still runs.
            if (MC_EditorTools.Instance == null)
            {
                try
                {
                    MC_UnitPowerStore.Tick();
                }
                catch (System.Exception)
                {
                }
            }

            bool inBattle = false;
            try
            {
                // If the check throws, the frame counts as out of battle.
                inBattle = MC_Battle.InBattleNow();
            }
            catch (System.Exception)
            {
            }
            // Entering a battle clears the log and restarts its timer; leaving one hides the log,
            // which BattleOver may open again.
            if (inBattle && !wasInBattle)
            {
                MC_BattleLog.Reset();
                MC_BattleLog.Visible = false;
            }
            else if (!inBattle && wasInBattle)
            {
                MC_BattleLog.Visible = false;
            }
            wasInBattle = inBattle;

            // Uses unscaled delta time so the flash still fades while the game is paused or
            // slowed.
            flashAlpha = Mathf.Max(0f, flashAlpha - flashFade * Time.unscaledDeltaTime);

            // Each hotkey is skipped when its setting entry is null.
            if (MC_CombatHooks.TeamHudKey != null && MC_CombatHooks.TeamHud != null && Input.GetKeyDown(MC_CombatHooks.TeamHudKey.Value))
            {
                MC_CombatHooks.TeamHud.Value = !MC_CombatHooks.TeamHud.Value;
            }
            if (MC_CombatHooks.LogKey != null && Input.GetKeyDown(MC_CombatHooks.LogKey.Value))
            {
                MC_BattleLog.Visible = !MC_BattleLog.Visible;
            }
            if (MC_CombatHooks.NumbersKey != null && MC_CombatHooks.DamageNumbers != null && Input.GetKeyDown(MC_CombatHooks.NumbersKey.Value))
            {
                MC_CombatHooks.DamageNumbers.Value = !MC_CombatHooks.DamageNumbers.Value;
                MC_Banner.Show("Damage numbers " + (MC_CombatHooks.DamageNumbers.Value ? "on" : "off"), Color.white);
            }

            // 1.1 seconds matches DrawNumbers, where alpha reaches zero at that age.
            nums.RemoveAll(n => Time.unscaledTime - n.born > 1.1f);
            MC_SettingsTab.KeepLabels();

            // Unlike the other options, projectile clashes default to off when the setting is
            // missing.
            if (inBattle && MC_CombatHooks.On(MC_CombatHooks.ProjectileClash, false))
            {
                MC_ClashRules.GlobalTick();
            }
            // Once more than 200 units are tracked, all marks are dropped, including any set a
            // moment ago.
            if (adaptedAt.Count > 200)
            {
                adaptedAt.Clear();
            }
        }

        // The creator's scene camera while the creator is open, otherwise the main camera.
        internal static Camera Cam()
        {
            // ReferenceEquals tests the C# reference and bypasses Unity's overloaded null check;
            // the canvas activity and camera checks follow.
            MCCreator creator = MCCreator._instance;
            if (!ReferenceEquals(creator, null) && creator.CreatorCanvas != null && creator.CreatorCanvas.activeInHierarchy && creator.SceneCam != null)
            {
                Camera sceneCamera = creator.SceneCam.GetComponent<Camera>();
                if (sceneCamera != null)
                {
                    return sceneCamera;
                }
            }
            return Camera.main;
        }

        /// <summary>
        /// Kinds 1 to 3 get their own colours; every other kind, 0 included, is white.
        /// </summary>
        internal static Color KindColour(int kind)
        {
            switch (kind)
            {
                case 1:
                    return new Color(1f, 0.9f, 0.4f);
                case 2:
                    return new Color(0.65f, 0.55f, 1f);
                case 3:
                    return new Color(1f, 0.6f, 0.25f);
                default:
                    return Color.white;
            }
        }

        /// <summary>
        /// Drawing order sets the layering: tint, then flash, then HUD hook, then numbers, then log
        /// on top.
        /// </summary>
        internal void OnGUI()
        {
            if (white == null)
            {
                white = Texture2D.whiteTexture;
            }
            if (Time.time < tintUntil)
            {
                GUI.color = new Color(tint.r, tint.g, tint.b, 0.12f);
                GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), white);
            }
            if (flashAlpha > 0.001f)
            {
                GUI.color = new Color(flashColour.r, flashColour.g, flashColour.b, flashAlpha);
                GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), white);
            }
            // Reset so later labels are not drawn with the flash colour.
            GUI.color = Color.white;

            if (wasInBattle)
            {
                try
                {
                    // Exceptions from the hook are swallowed so numbers and log still draw.
                    MC_Hooks.BattleHud?.Invoke();
                }
                catch (System.Exception)
                {
                }
            }
            DrawNumbers();
            if (MC_BattleLog.Visible)
            {
                DrawLog();
            }
        }

        internal void DrawNumbers()
        {
            if (nums.Count == 0)
            {
                return;
            }
            // Numbers need a camera to project world positions; without one nothing is drawn this
            // frame.
            Camera cam = Cam();
            if (cam == null)
            {
                return;
            }
            if (numStyle == null)
            {
                numStyle = new GUIStyle { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
            }
            // Screen height relative to 1080 times the size setting, clamped to 50–200 percent:
            // 720 px at 150 gives 0.667 × 1.5 = 1.0.
            float scale = Screen.height / 1080f * (MC_CombatHooks.NumberSize != null ? Mathf.Clamp(MC_CombatHooks.NumberSize.Value, 50f, 200f) / 100f : 1f);

            foreach (Num num in nums)
            {
                // Once the unit or its rig is gone, the number stays at its last known position.
                if (num.who != null && num.who.mainRig != null)
                {
                    num.at = num.who.mainRig.position;
                }
                float age = Time.unscaledTime - num.born;
                // Starts 1.2 units above the unit and rises 1.2 units per second.
                Vector3 screen = cam.WorldToScreenPoint(num.at + Vector3.up * (1.2f + age * 1.2f));
                // A point behind the camera has z ≤ 0 and is skipped.
                if (screen.z <= 0f)
                {
                    continue;
                }

                // Pops in slightly larger, bigger hits get a larger font.
                float pop = age < 0.12f ? 1f + (0.12f - age) * 4f : 1f;
                // Amount scaling is 1 + 0.12 × log10(amount), clamped to 1–1.6: a big hit of 100
                // at scale 1 after the pop gives 40 × 1.24 = 49.6, rounded to 50.
                int size = Mathf.RoundToInt((num.big ? 40f : 26f) * pop * scale * Mathf.Clamp(1f + Mathf.Log10(Mathf.Max(1f, num.amount)) * 0.12f, 1f, 1.6f));
                numStyle.fontSize = Mathf.Max(8, size);
                // Fully opaque until age 0.7, then fades linearly to zero at 1.1.
                float alpha = Mathf.Clamp01((1.1f - age) * 2.5f);

                // Amounts of 10 or more show whole numbers; smaller ones show at most one decimal.
                string text = num.amount >= 10f ? num.amount.ToString("0") : num.amount.ToString("0.#");
                if (num.big)
                {
                    text += "!";
                }
                if (num.adapted)
                {
                    text += " (adapted)";
                }
                // Adapted grey takes priority over big red, which takes priority over the kind
                // colour.
                Color colour = num.adapted ? new Color(0.75f, 0.75f, 0.75f) : num.big ? new Color(1f, 0.3f, 0.2f) : KindColour(num.kind);

                // A 300 × 60 box centred on the point; y is flipped because screen points start
                // bottom-left and GUI rects top-left.
                Rect rect = new Rect(screen.x - 150f + num.jitter.x * scale, Screen.height - screen.y - 30f + num.jitter.y * scale, 300f, 60f);
                // A black shadow is drawn 2 px down and right first, then the coloured text over
                // it.
                numStyle.normal.textColor = new Color(0f, 0f, 0f, 0.85f * alpha);
                GUI.Label(new Rect(rect.x + 2f, rect.y + 2f, rect.width, rect.height), text, numStyle);
                numStyle.normal.textColor = new Color(colour.r, colour.g, colour.b, alpha);
                GUI.Label(rect, text, numStyle);
            }
        }

        internal void DrawLog()
        {
            // Both styles are built once, in the same block, because label is only set here.
            if (box == null)
            {
                box = new GUIStyle(GUI.skin.box);
                box.normal.background = MakeTex(new Color(0.05f, 0.05f, 0.07f, 0.88f));
                label = new GUIStyle(GUI.skin.label) { richText = true, fontSize = 15 };
            }
            // The panel is laid out in a 1080-high reference space and scaled by the GUI matrix,
            // which is restored at the end.
            float scale = Screen.height / 1080f;
            Matrix4x4 oldMatrix = GUI.matrix;
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));

            Rect panel = new Rect(20f, 140f, 640f, 600f);
            GUI.Box(panel, GUIContent.none, box);

            // A copy sorted by damage, highest first, so the shared table is left unchanged.
            List<MC_BattleLog.Row> rows = new List<MC_BattleLog.Row>(MC_BattleLog.Rows.Values);
            rows.Sort((x, y) => y.damage.CompareTo(x.damage));
            float total = 0f;
            foreach (MC_BattleLog.Row row in rows)
            {
                total += row.damage;
            }

            GUI.Label(new Rect(panel.x + 14f, panel.y + 8f, panel.width - 120f, 30f), "<size=20><b>BATTLE LOG</b></size>   <color=#ffffff88>" + (Time.time - MC_BattleLog.StartedAt).ToString("0") + " s,  " + total.ToString("N0") + " damage</color>", label);
            if (GUI.Button(new Rect(panel.xMax - 90f, panel.y + 8f, 76f, 26f), "Close"))
            {
                MC_BattleLog.Visible = false;
            }
            GUI.Label(new Rect(panel.x + 14f, panel.y + 38f, panel.width - 28f, 22f), "<color=#ffffff88>Who - what            damage     hits   kills   fired      (" + (MC_CombatHooks.LogKey != null ? MC_CombatHooks.LogKey.Value.ToString() : "F8") + " to hide)</color>", label);

            Rect view = new Rect(panel.x + 8f, panel.y + 64f, panel.width - 16f, panel.height - 72f);
            // Content height is 26 px per row, which sets the scroll range.
            logScroll = GUI.BeginScrollView(view, logScroll, new Rect(0f, 0f, view.width - 20f, rows.Count * 26f));
            for (int i = 0; i < rows.Count; i++)
            {
                MC_BattleLog.Row row = rows[i];
                // Red rows are red; every other team is blue.
                string teamColour = row.team == Team.Red ? "#ff7766" : "#77aaff";
                float y = i * 26f;
                GUI.Label(new Rect(6f, y, 340f, 26f), "<color=" + teamColour + "><b>" + row.who + "</b></color> - " + row.source, label);
                GUI.Label(new Rect(350f, y, 90f, 26f), row.damage.ToString("N0"), label);
                GUI.Label(new Rect(440f, y, 50f, 26f), row.hits.ToString(), label);
                GUI.Label(new Rect(490f, y, 50f, 26f), row.kills.ToString(), label);
                // The fired column stays blank for rows with no uses.
                GUI.Label(new Rect(545f, y, 50f, 26f), row.fired > 0 ? row.fired.ToString() + "x" : "", label);
            }
            GUI.EndScrollView();
            GUI.matrix = oldMatrix;
        }

        /// <summary>
        /// Builds a 1×1 texture of one colour; DrawLog calls it only once thanks to its null guard.
        /// </summary>
        internal static Texture2D MakeTex(Color c)
        {
            Texture2D tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, c);
            tex.Apply();
            return tex;
        }
    }

    // Per unit and damage source totals for the current battle.
    public static class MC_BattleLog
    {
        /// <summary>
        /// Changed by the hotkey, the Close button, battle start and end, and BattleOver.
        /// </summary>
        public static bool Visible;
        public static float StartedAt;

        /// <summary>
        /// Keyed by team, unit name and source, so units of the same name on one team share a row.
        /// </summary>
        public static readonly Dictionary<string, Row> Rows = new Dictionary<string, Row>();

        // The row that last damaged each unit, so its kill is credited there.
        internal static readonly Dictionary<DataHandler, Row> lastSource = MC_BattleReset.Track(new Dictionary<DataHandler, Row>());

        public class Row
        {
            public string who;
            public Team team;
            public string source;
            public float damage;
            public int hits;
            public int kills;
            public int fired;
        }

        /// <summary>
        /// Clears rows and restarts the timer, but leaves lastSource untouched.
        /// </summary>
        public static void Reset()
        {
            Rows.Clear();
            StartedAt = Time.time;
        }

        /// <summary>
        /// A null unit or one without data is filed under Team.Red; a missing row is created with
        /// zero totals.
        /// </summary>
        internal static Row Get(Unit who, string source)
        {
            string name = MC_CombatHooks.UnitName(who);
            Team team = who != null && who.data != null ? who.data.team : Team.Red;
            string key = ((int)team).ToString() + "|" + name + "|" + source;
            Row row;
            if (!Rows.TryGetValue(key, out row))
            {
                row = new Row { who = name, team = team, source = source };
                Rows[key] = row;
            }
            return row;
        }

        /// <summary>
        /// A non-empty ability name wins; otherwise kind picks a generic label, and damager is not
        /// used.
        /// </summary>
        internal static string Source(Unit damager, int kind, string ability)
        {
            if (!string.IsNullOrEmpty(ability))
            {
                return ability;
            }
            switch (kind)
            {
                case 0:
                    return "Melee weapon";
                case 1:
                    return "Ranged weapon";
                case 2:
                    return "Magic";
                default:
                    return "Explosions and other";
            }
        }

        /// <summary>
        /// Hits without a damager are ignored; otherwise the row also becomes the victim's last
        /// source for Kill.
        /// </summary>
        public static void Hit(Unit damager, DataHandler victim, float amount, int kind, string ability)
        {
            if (damager == null)
            {
                return;
            }
            Row row = Get(damager, Source(damager, kind, ability));
            row.damage += amount;
            row.hits++;
            lastSource[victim] = row;
        }

        /// <summary>
        /// Credits the row that last hit the victim and forgets that link; with no record, the
        /// damager's melee row gets the kill, and with neither nothing is counted.
        /// </summary>
        public static void Kill(Unit damager, DataHandler victim)
        {
            Row row;
            if (victim != null && lastSource.TryGetValue(victim, out row))
            {
                row.kills++;
                lastSource.Remove(victim);
                return;
            }
            if (damager != null)
            {
                Get(damager, "Melee weapon").kills++;
            }
        }

        public static void Fired(Unit who, string ability)
        {
            // The breadcrumb is written even for a null unit, using "?" placeholders.
            MC_Debug.Crumb("ability", (who != null ? who.name.Replace("(Clone)", "") : "?") + " (" + (who != null && who.data != null ? who.data.team.ToString() : "?") + "): " + ability);
            if (who != null)
            {
                // Counts against the row named after the ability, the same row Hit uses for that
                // ability's damage.
                Get(who, ability).fired++;
            }
        }

        public static void BattleOver()
        {
            // Opens the log only when the option is on (on by default) and at least one row was
            // recorded.
            if (MC_CombatHooks.On(MC_CombatHooks.LogAtEnd, true) && Rows.Count > 0)
            {
                Visible = true;
            }
        }
    }
}
