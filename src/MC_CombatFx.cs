/*
 * Provides three kinds of combat feedback for units: floating text drawn with IMGUI above a
 * followed transform, timed status runners that apply and later undo freeze, fear, shrink, mind
 * and mark effects, and a body snapshot taken while a unit is alive so that a dead unit can be
 * revived where it lies. Float text is created through Show, which uses a shared static dictionary
 * to throttle repeats per transform. Status runners come from Apply, which refreshes a live runner
 * of the same kind instead of adding another; Begin applies the effect, Update keeps it going, and
 * End reverts it once. Snapshots are attached by periodic Scan calls, and ReviveInPlace later uses
 * them to restore layers, ground checkers, team, ECS registration, eyes and weapons, in that
 * order.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    // ===== floating combat text ==========================================
    public class MC_FloatText : MonoBehaviour
    {
        /// <summary>
        /// text and colour are what gets drawn. last holds the followed position from the most
        /// recent frame, so the text stays where the unit was if follow is destroyed.
        /// </summary>
        internal string text; internal Color colour;
        internal Transform follow; internal Vector3 last;
        /// <summary>
        /// born is the creation time in unscaled seconds, and its age drives the rise, the fade and
        /// the lifetime. style is one static GUIStyle shared by every instance, so each draw sets
        /// its font style, size and colour before using it.
        /// </summary>
        internal float born; internal static GUIStyle style;
        /// <summary>
        /// slide is +1 or -1 and gives the dodge direction. dodge sends OnGUI to DrawDodge instead
        /// of the plain path.
        /// </summary>
        internal float slide; internal bool dodge;

        // Short side-slide burst for a dodge.
        internal static readonly string[] dodgeWords = { "DODGE!", "EVADED", "TOO SLOW", "MISSED ME", "SIDESTEP", "WHIFF" };
        /// <summary>
        /// The sign of side picks the direction, and zero counts as right. Show can return null
        /// when the text is throttled or hidden, and then no dodge fields are set. The integer
        /// Random.Range excludes its maximum, so any of the six words can come up.
        /// </summary>
        public static void ShowDodge(Transform follow, Color colour, float side)
        {
            MC_FloatText t = Show(follow, dodgeWords[UnityEngine.Random.Range(0, dodgeWords.Length)], colour);
            if (t != null) { t.dodge = true; t.slide = side >= 0f ? 1f : -1f; }
        }

        // One float per target per moment. A unit has a main rig + several
        // body rigs all parented under it, so any blade that cuts several of
        // them (a slash, a poison stack) would stack words one after
        // another. Remember when each spot last floated a message and skip
        // repeats within a short window; a different message still gets
        // through right away.
        static readonly System.Collections.Generic.Dictionary<Transform, KeyValuePair<float, string>> lastShown =
            new System.Collections.Generic.Dictionary<Transform, KeyValuePair<float, string>>();
        /// <summary>
        /// The throttle example: "HIT" shown at 10.0; "CRIT" at 10.2 is skipped because it is under
        /// 0.3 s; "CRIT" at 10.5 passes; "HIT" at 10.5 is skipped because it is the same text
        /// within 1 s. Unscaled time keeps the window from stretching under slow motion.
        /// </summary>
        public static MC_FloatText Show(Transform follow, string text, Color colour)
        {
            // With the float text toggle or the overhead readout off, nothing
            // shows in battle; outside battle the readout still shows.
            if ((!MC_CombatHooks.On(MC_CombatHooks.FloatText, true) || !MC_CombatHooks.OverheadShown)
                && MC_Battle.InBattleNow()) return null;
            // A missing transform or empty text returns before anything is recorded, so these
            // calls never reset a spot's throttle.
            if (follow == null || string.IsNullOrEmpty(text)) return null;
            KeyValuePair<float, string> prev;
            if (lastShown.TryGetValue(follow, out prev)
                && (Time.unscaledTime - prev.Key < 0.3f
                    || (prev.Value == text && Time.unscaledTime - prev.Key < 1f))) return null;
            // Clearing drops all history at once, so a repeat made right after a clear gets
            // through. Destroyed transforms stay as keys until then.
            if (lastShown.Count > 300) lastShown.Clear();   // keep it from filling with dead spots
            // The entry is recorded before the object is made, so this message itself counts
            // toward the throttle window.
            lastShown[follow] = new KeyValuePair<float, string>(Time.unscaledTime, text);
            GameObject go = new GameObject("MC_FloatText");
            MC_FloatText item = go.AddComponent<MC_FloatText>();
            item.text = text;
            // Alpha is forced to 1 because OnGUI computes the fade from age.
            item.colour = new Color(colour.r, colour.g, colour.b, 1f);
            item.follow = follow;
            // Seeding last gives the first OnGUI a position even if follow is gone by then.
            item.last = follow.position;
            item.born = Time.unscaledTime;
            return item;
        }
        internal void Update()
        {
            // The lifetime is 1.8 unscaled seconds. The text is also removed as soon as the
            // overhead readout is hidden.
            if (Time.unscaledTime - born > 1.8f || MC_CombatHooks.OverheadHidden) Destroy(gameObject);
        }
        // The camera that draws the creator scene while the creator is open,
        // otherwise the main camera. WorldToScreenPoint only works against the
        // camera that actually shows the unit.
        internal static Camera ActiveCamera()
        {
            // The creator camera is used only while its canvas is active in the hierarchy and it
            // has a scene camera.
            MCCreator cr = MCCreator._instance;
            if (cr != null && cr.CreatorCanvas != null && cr.CreatorCanvas.activeInHierarchy
                && cr.SceneCam != null)
                return cr.SceneCam.GetComponent<Camera>();
            return Camera.main;
        }
        internal void OnGUI()
        {
            Camera cam = ActiveCamera();
            if (cam == null) return;
            // Once follow is destroyed it compares equal to null, and the text keeps drifting up
            // from the last known spot.
            if (follow != null) last = follow.position;
            float t = Time.unscaledTime - born;
            // The text rises 0.7 units per second from a start 1.6 units up: at t = 1 it sits 2.3
            // units above the unit.
            Vector3 sp = cam.WorldToScreenPoint(last + Vector3.up * (1.6f + t * 0.7f));
            // A z at or below zero means the point is behind the camera, where the projection
            // would mirror it onto the screen.
            if (sp.z <= 0) return;
            if (style == null) style = new GUIStyle { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
            if (dodge) { DrawDodge(sp, t); return; }
            style.fontStyle = FontStyle.Bold;   // the bouncy style does not reset itself
            // The font size scales with screen height: 30 px at 1080, 20 px at 720.
            style.fontSize = Mathf.RoundToInt(30f * Screen.height / 1080f);
            // The text stays opaque until t = 0.8, then fades linearly to zero at 1.8, when Update
            // destroys it.
            float alpha = Mathf.Clamp01(1.8f - t);
            // Screen points count up from the bottom while IMGUI counts down from the top, hence
            // the flip. The 600×60 box is centred on the point.
            Rect rect = new Rect(sp.x - 300f, Screen.height - sp.y - 30f, 600f, 60f);
            style.normal.textColor = new Color(0f, 0f, 0f, 0.8f * alpha);
            // The dark copy is offset by 2 px and drawn first, so the coloured text lands on top
            // as a drop shadow.
            GUI.Label(new Rect(rect.x + 2f, rect.y + 2f, rect.width, rect.height), text, style);
            style.normal.textColor = new Color(colour.r, colour.g, colour.b, alpha);
            GUI.Label(rect, text, style);
        }

        // Dodge: a fast side-slide with a trailing smear and a
        // white core flash, so a successful dodge reads at a glance.
        internal void DrawDodge(Vector3 sp, float age)
        {
            // The timings are: pop shrinks the size from 1.6× to 1× over 0.12 s; ease is a cubic
            // ease-out reaching the full 90 px offset (at 1080p) by 0.35 s; fade holds until 1.0 s
            // and reaches zero at 1.5 s. For example, at age 0.175 ease = 1 − 0.5³ = 0.875, which
            // gives about 79 px.
            float scale = Screen.height / 1080f;
            float pop = age < 0.12f ? Mathf.Lerp(1.6f, 1f, age / 0.12f) : 1f;
            float ease = 1f - Mathf.Pow(1f - Mathf.Clamp01(age / 0.35f), 3f);
            float x = sp.x + slide * 90f * scale * ease;       // side-slide out
            float y = Screen.height - sp.y;
            float fade = Mathf.Clamp01((1.5f - age) / 0.5f);
            style.fontStyle = FontStyle.Italic;
            style.fontSize = Mathf.RoundToInt(34f * scale * pop);

            // RotateAroundPivot changes GUI.matrix, and GUI.color is changed by the smear. Both
            // are saved so they can be put back at the end; otherwise every later IMGUI draw in
            // this frame would come out tilted and tinted.
            Matrix4x4 matrix0 = GUI.matrix;
            Color color0 = GUI.color;
            // The tilt is 7 degrees against the slide direction, pivoting at the word's centre.
            GUIUtility.RotateAroundPivot(-7f * slide, new Vector2(x, y));   // tilt into the slide

            // 1) a short trailing smear behind the motion
            float streak = Mathf.Clamp01(1f - age / 0.45f);
            if (streak > 0f)
                for (int i = 0; i < 4; i++)
                {
                    // Each of the four lines is longer and sits lower than the one before. x0 lies
                    // behind the word, on the side it slid away from, and when sliding right the
                    // rect extends leftward from x0 so the line trails away from the word.
                    float len = (60f + i * 25f) * scale * streak;
                    float yy = y - 14f * scale + i * 9f * scale;
                    float x0 = x - slide * (110f * scale + i * 12f * scale);
                    GUI.color = new Color(colour.r, colour.g, colour.b, 0.75f * streak * fade);
                    GUI.DrawTexture(new Rect(slide > 0f ? x0 - len : x0,
                        yy, len, Mathf.Max(1f, 2.5f * scale)), Texture2D.whiteTexture);
                }
            // The colour is restored before the labels, which take their colour from the style
            // instead.
            GUI.color = color0;

            // The height scales with the screen but the 600 px width does not; the width only
            // bounds the centred text.
            Rect r = new Rect(x - 300f, y - 30f * scale, 600f, 60f * scale);
            // The split starts at 8 px (at 1080p) and reaches zero at 0.25 s. The fringes are
            // drawn only while it is above 0.2 px.
            float split = Mathf.Clamp01(1f - age / 0.25f) * 8f * scale;   // RGB split, decays

            // 2) RGB split: cyan and magenta ghosts fringing the word
            if (split > 0.2f)
            {
                style.normal.textColor = new Color(0.2f, 0.9f, 1f, 0.6f * fade);
                // The cyan ghost sits behind the slide and the magenta one ahead of it.
                GUI.Label(new Rect(r.x - split * slide, r.y, r.width, r.height), text, style);
                style.normal.textColor = new Color(1f, 0.25f, 0.6f, 0.6f * fade);
                GUI.Label(new Rect(r.x + split * slide, r.y, r.width, r.height), text, style);
            }
            // 3) body shadow, then the body, then a bright white core while
            //    the flash lasts
            style.normal.textColor = new Color(0f, 0f, 0f, 0.85f * fade);
            GUI.Label(new Rect(r.x + 2f, r.y + 3f, r.width, r.height), text, style);
            // The body flashes pure white for the first 0.08 s, then takes the given colour.
            Color body = age < 0.08f ? Color.white : colour;
            style.normal.textColor = new Color(body.r, body.g, body.b, fade);
            GUI.Label(r, text, style);

            // These two restores must run on every path, since any return before them would leave
            // the GUI state rotated.
            GUI.matrix = matrix0;
            GUI.color = color0;
        }
    }

    // ===== status effects (timed runners on a unit) ======================
    // One component type, several kinds: freeze, fear, shrink, mind, mark.
    public class MC_StatusRunner : MonoBehaviour
    {
        /// <summary>
        /// Mark has no landing or ending effect; it only pulses and shows its look.
        /// </summary>
        public enum Kind { Freeze, Fear, Shrink, Mind, Mark }
        public Kind kind;
        /// <summary>
        /// until is in scaled Time.time, unlike the unscaled clock of the float text.
        /// </summary>
        internal float until;
        internal DataHandler data;
        internal Unit unit;
        /// <summary>
        /// source is the world point that fear pushes the unit away from.
        /// </summary>
        internal Vector3 source;
        internal Color colour;
        /// <summary>
        /// strength is read only by Shrink, as the fraction of scale taken away.
        /// </summary>
        internal float strength;
        /// <summary>
        /// nextFx is the time of the next pulse. It starts at 0, so the first Update pulses at
        /// once.
        /// </summary>
        internal float nextFx;
        /// <summary>
        /// baseScale is captured when a shrink lands and restored in End.
        /// </summary>
        internal Vector3 baseScale;
        /// <summary>
        /// originalTeam is the team before mind control, used by End to switch back.
        /// </summary>
        internal Team originalTeam;
        /// <summary>
        /// These record whether FleeDistance existed before the fear and its old value, so
        /// SetFlee(false) can restore the value or remove the component.
        /// </summary>
        internal bool hadFlee; internal float oldFlee;
        /// <summary>
        /// ended makes End run only once and stops Update and FixedUpdate in the frame before
        /// Destroy takes effect.
        /// </summary>
        internal bool ended;

        // ----- starting / refreshing -----
        public static void Apply(DataHandler d, Kind kind, float duration, float strength,
                                 Vector3 source, Color colour, Team newTeam = Team.Red)
        {
            // Nothing happens when MC_PFx.Alive(d) is false or there is no unit.
            if (!MC_PFx.Alive(d) || d.unit == null) return;
            GameObject go = d.unit.gameObject;
            // refresh an existing one of the same kind instead of stacking
            foreach (MC_StatusRunner r in go.GetComponents<MC_StatusRunner>())
                if (r.kind == kind && !r.ended)
                {
                    // until only ever moves later. With 3 s left, a new 1 s application leaves 3
                    // s. The buff is re-set with the remaining time so it ends together with the
                    // runner. strength, source and colour keep their first values.
                    r.until = Mathf.Max(r.until, Time.time + duration);
                    float left = r.until - Time.time;
                    // For shrink, mind and mark, a refresh only extends the time.
                    if (kind == Kind.Freeze) MC_TimedBuff.For(d)?.Set("mc_freeze", 0.02f, -0.95f, 0f, left);
                    else if (kind == Kind.Fear) MC_TimedBuff.For(d)?.Set("mc_fear", 1.25f, -0.9f, 0f, left);
                    if (MC_CombatHooks.StatusLooks) MC_StatusFx.Show(d, r.LookName(), left);
                    return;
                }
            if (kind == Kind.Shrink) MC_ScaleSync.Ensure(d.unit);
            MC_StatusRunner c = go.AddComponent<MC_StatusRunner>();
            c.kind = kind; c.data = d; c.unit = d.unit;
            // until is set before Begin because Update compares against it from the first frame.
            c.until = Time.time + duration;
            c.source = source; c.colour = colour; c.strength = strength;
            c.Begin(duration, newTeam);
            // Show the status look on the unit when status looks are on.
            if (MC_CombatHooks.StatusLooks)
                MC_StatusFx.Show(d, c.LookName(), duration);
        }

        // A short-lived mark on a unit. Refreshes rather than stacking.
        public static void Mark(DataHandler d, float duration, Color colour)
        {
            // The duration has a floor of 0.3 s, so a 0.1 s mark lasts 0.3 s. The source and
            // strength are not used by marks.
            Apply(d, Kind.Mark, Mathf.Max(0.3f, duration), 0f, Vector3.zero, colour, Team.Red);
        }

        // ----- what a status does when it lands (all timing/physics lives here) -----
        internal void Begin(float duration, Team newTeam)
        {
            // The buff names here must match the ones in Apply's refresh and in End, or those
            // calls would touch a different buff. Mark has no case and does nothing on landing.
            switch (kind)
            {
                case Kind.Freeze:
                    MC_TimedBuff.For(data)?.Set("mc_freeze", 0.02f, -0.95f, 0f, duration);
                    break;
                case Kind.Fear:
                    // Fleeing is one number the engine already reads: the AI holds
                    // ground until an enemy is within FleeDistance. So while feared
                    // the unit will not close with anyone, and comes back the instant
                    // the fear ends.
                    MC_TimedBuff.For(data)?.Set("mc_fear", 1.25f, -0.9f, 0f, duration);
                    SetFlee(true);
                    break;
                case Kind.Shrink:
                    // The scale is taken at landing, so End returns the unit to whatever scale it
                    // had at that moment.
                    baseScale = unit.transform.localScale;
                    MC_TimedBuff.For(data)?.Set("mc_shrink", 0.85f, 0f, 0f, duration);
                    break;
                case Kind.Mind:
                    // The team is recorded before the switch so End can put it back.
                    originalTeam = data.team;
                    MC_TeamSwitch.Switch(unit, newTeam);   // fight for the caster
                    MC_PFx.Note("mind control");
                    break;
            }
        }

        // ----- every frame it is alive: keep the unit shaped by its status -----
        internal void Update()
        {
            if (ended) return;
            // Death, a missing handler or expiry all end the runner through End, so each path gets
            // the same revert.
            if (data == null || data.Dead || Time.time >= until) { End(); return; }
            switch (kind)
            {
                case Kind.Fear:
                    // a steady push away from the source of the fear
                    Vector3 away = data.mainRig.position - source;
                    away.y = 0f;
                    MC_PFx.Push(data, away.normalized * 18f);
                    break;
                case Kind.Shrink:
                    // held smaller than the animator's own scale drive, which would fight it
                    unit.transform.localScale = Vector3.Lerp(unit.transform.localScale,
                                                             baseScale * (1f - strength), Time.deltaTime * 6f);
                    break;
            }
            if (Time.time >= nextFx && data.mainRig != null)
            {
                // A mark pulses every 0.6 s; every other kind pulses every 0.4 s.
                nextFx = Time.time + (kind == Kind.Mark ? 0.6f : 0.4f);
                Vector3 g = MC_PFx.Ground(data.mainRig.position);
                // The default label sits mid-switch. Fear, shrink and mark take the small ground
                // pulse, freeze a wider one, and mind a pulse 1.4 units above the main rig.
                switch (kind)
                {
                    case Kind.Freeze:
                        MC_PFx.Pulse(g, 0.9f, 0.7f, colour, 0.1f, 0.4f);
                        break;
                    default:
                        MC_PFx.Pulse(g, 0.3f, 0.9f, colour, 0.06f, 0.4f);
                        break;
                    case Kind.Mind:
                        MC_PFx.Pulse(data.mainRig.position + Vector3.up * 1.4f, 0.6f, 0.2f, colour, 0.06f, 0.4f);
                        break;
                }
            }
        }
        // Deaden leftover momentum while held, so the hits that earned the freeze
        // are not kept to slide the unit a long way when the hold breaks.
        internal void FixedUpdate()
        {
            // This runs only for freeze. Each physics step multiplies every rig's linear and
            // angular velocity by 0.6, so after five steps about 8% remains.
            if (ended || kind != Kind.Freeze || data == null || data.allRigs == null
                || data.allRigs.AllRigs == null) return;
            foreach (Rigidbody rb in data.allRigs.AllRigs)
                if (rb != null) { rb.velocity *= 0.6f; rb.angularVelocity *= 0.6f; }
        }
        // What this runner is as a status look.
        public string LookName()
        {
            // The name both shows and hides the look, and colour never changes after Apply, so End
            // hides the same look that was shown.
            switch (kind)
            {
                case Kind.Freeze:
                    // A freeze whose colour matches r 0.6, g 0.9 and alpha 0.95 within 0.01
                    // reports "stun". Blue is not compared.
                    return (Mathf.Abs(colour.r - 0.6f) < 0.01f && Mathf.Abs(colour.g - 0.9f) < 0.01f
                        && Mathf.Abs(colour.a - 0.95f) < 0.01f)
                        ? "stun" : "freeze";
                case Kind.Fear:
                    return "fear";
                case Kind.Shrink:
                    return "shrink";
                case Kind.Mind:
                    return "mind";
                default:
                    return "mark";
            }
        }

        public void End()
        {
            // Repeat calls, for example from Update after an external End, return here.
            if (ended) return;
            ended = true;
            // The look is hidden outside the try, so it goes even if the revert throws.
            MC_StatusFx.Hide(data, LookName());
            try
            {
                switch (kind)
                {
                    case Kind.Freeze:
                        // The buff is overwritten with 1, 0, 0 over zero duration, replacing the
                        // values set on landing.
                        MC_TimedBuff.For(data)?.Set("mc_freeze", 1f, 0f, 0f, 0f);
                        break;
                    case Kind.Fear:
                        MC_TimedBuff.For(data)?.Set("mc_fear", 1f, 0f, 0f, 0f);
                        SetFlee(false);
                        break;
                    case Kind.Shrink:
                        if (unit != null) unit.transform.localScale = baseScale;
                        break;
                    case Kind.Mind:
                        // Mind is only reverted while the unit is alive; a unit that dies
                        // controlled keeps the caster's team.
                        if (unit != null && data != null && !data.Dead) MC_TeamSwitch.Switch(unit, originalTeam);
                        break;
                }
            }
            catch (System.Exception ex) { UnityEngine.Debug.LogWarning("UC++ : status end failed: " + ex.Message); }
            // A failed revert is logged, not thrown, so the component is always removed. Only this
            // component is destroyed, not the unit.
            Destroy(this);
        }
        // Hold the AI off closing distance while feared. The engine's target-search
        // reads the unit's FleeDistance: when an enemy is inside it, the unit
        // turns away. Writing a large value makes that true at arm's length.
        internal void SetFlee(bool on)
        {
            // Fear works through the unit's ECS entity. A unit without a GameObjectEntity silently
            // gets no flee change.
            try
            {
                Unity.Entities.GameObjectEntity ge = unit != null
                    ? unit.GetComponent<Unity.Entities.GameObjectEntity>() : null;
                if (ge == null || ge.EntityManager == null) return;
                Unity.Entities.EntityManager em = ge.EntityManager;
                Unity.Entities.Entity e = ge.Entity;
                if (on)
                {
                    // The existing state is recorded before it is overwritten. Both branches end
                    // at a FleeDistance of 60.
                    hadFlee = em.HasComponent<Landfall.TABS.AI.Components.Modifiers.FleeDistance>(e);
                    if (hadFlee)
                    {
                        oldFlee = em.GetComponentData<Landfall.TABS.AI.Components.Modifiers.FleeDistance>(e).Value;
                        em.SetComponentData(e, new Landfall.TABS.AI.Components.Modifiers.FleeDistance { Value = 60f });
                    }
                    else
                        em.AddComponentData(e, new Landfall.TABS.AI.Components.Modifiers.FleeDistance { Value = 60f });
                }
                else if (em.HasComponent<Landfall.TABS.AI.Components.Modifiers.FleeDistance>(e))
                {
                    // The off path acts only if the component is still there, and it relies on the
                    // hadFlee and oldFlee values that this same runner recorded when fear turned
                    // on.
                    if (hadFlee) em.SetComponentData(e, new Landfall.TABS.AI.Components.Modifiers.FleeDistance { Value = oldFlee });
                    else em.RemoveComponent<Landfall.TABS.AI.Components.Modifiers.FleeDistance>(e);
                }
            }
            catch (System.Exception ex) { UnityEngine.Debug.LogWarning("UC++ : fear flee failed: " + ex.Message); }
        }
    }

    // ===== death snapshot + in-place revive ==============================
    public class MC_BodySnapshot : MonoBehaviour
    {
        /// <summary>
        /// unit is the unit this snapshot belongs to.
        /// </summary>
        internal Unit unit;
        /// <summary>
        /// rigs and layers are index-aligned: layers[i] is the layer of rigs[i] at capture.
        /// </summary>
        internal UnityEngine.Rigidbody[] rigs;
        int[] layers;
        /// <summary>
        /// checkers holds the settings of each GroundChecker, so missing checkers can be rebuilt on
        /// revive.
        /// </summary>
        internal readonly List<Checker> checkers = new List<Checker>();
        /// <summary>
        /// These are the items held at capture. Tidy destroys them if the re-created weapons
        /// replace them.
        /// </summary>
        internal Holdable rightHeld, leftHeld;
        /// <summary>
        /// These are the projectile prefabs of ranged weapons, copied onto the re-created weapons
        /// by Rearm.
        /// </summary>
        internal GameObject rightProjectile, leftProjectile;

        /// <summary>
        /// nextScan is shared by all snapshots and throttles Scan.
        /// </summary>
        internal static float nextScan;
        /// <summary>
        /// removeEntity is a reflected method cached across calls.
        /// </summary>
        internal static System.Reflection.MethodInfo removeEntity;

        public static void Scan()
        {
            // The scan is skipped only while the time lies within the second before nextScan. With
            // nextScan = 10.5, a call at 10.2 is skipped and one at 10.6 runs; a time more than a
            // second earlier also runs.
            if (Time.time < nextScan && Time.time > nextScan - 1f) return;            // ~2/sec
            nextScan = Time.time + 0.5f;
            // Each living unit without a snapshot gets one, so each unit has at most one.
            foreach (Unit u in MC_SceneCache.Units())
            {
                if (u == null || u.data == null || u.data.Dead) continue;
                if (u.GetComponent<MC_BodySnapshot>() != null) continue;
                MC_BodySnapshot s = u.gameObject.AddComponent<MC_BodySnapshot>();
                s.Init(u);
            }
        }
        /// <summary>
        /// The unit is captured now and again through the die action. Capture returns once
        /// data.Dead is true, so the second capture only records if it runs before that flag is
        /// set.
        /// </summary>
        internal void Init(Unit u)
        {
            unit = u;
            Capture();
            if (u.data.healthHandler != null) u.data.healthHandler.AddDieAction(Capture);
        }
        internal void Capture()
        {
            if (unit == null || unit.data == null || unit.data.Dead) return;
            RigidbodyHolder rh = unit.GetComponent<RigidbodyHolder>();
            if (rh != null && rh.AllRigs != null)
            {
                // The arrays are replaced together, so their lengths always match.
                rigs = rh.AllRigs; layers = new int[rigs.Length];
                // A null rig stores layer 0, which restore skips anyway.
                for (int i = 0; i < rigs.Length; i++) layers[i] = rigs[i] != null ? rigs[i].gameObject.layer : 0;
            }
            // Clearing makes a recapture replace the list rather than append to it.
            checkers.Clear();
            foreach (GroundChecker gc in unit.GetComponentsInChildren<GroundChecker>())
                checkers.Add(new Checker { host = gc.gameObject, isActive = gc.isActive,
                    report = gc.reportToDataHandler, ignoreRigs = gc.ignoreRigidbodies });
            if (unit.holdingHandler != null) { rightHeld = unit.holdingHandler.rightObject; leftHeld = unit.holdingHandler.leftObject; }
            WeaponHandler wh = unit.GetComponentInChildren<WeaponHandler>();
            // The as cast leaves melee weapons null, so only ranged weapons record a projectile.
            RangeWeapon rw = wh != null ? wh.rightWeapon as RangeWeapon : null;
            RangeWeapon lw = wh != null ? wh.leftWeapon as RangeWeapon : null;
            rightProjectile = rw != null ? rw.ObjectToSpawn : null;
            leftProjectile = lw != null ? lw.ObjectToSpawn : null;
        }

        /// <summary>
        /// Returns false for a unit that is missing or not dead, or when any step throws, which is
        /// logged. Health is max(1, maxHealth × fraction): 200 × 0.25 gives 50, and a fraction of 0
        /// gives 1.
        /// </summary>
        public static bool ReviveInPlace(Unit u, Team team, float healthFraction)
        {
            if (u == null || u.data == null || !u.data.Dead) return false;
            DataHandler d = u.data;
            MC_BodySnapshot snap = u.GetComponent<MC_BodySnapshot>();
            try
            {
                // This stops every coroutine on the health handler, not only the shrink.
                if (d.healthHandler != null) d.healthHandler.StopAllCoroutines();   // stop the death shrink
                RestoreBody(u, snap);
                // changed is taken before InitializeUnit, while d.team still holds the old team.
                bool changed = d.team != team;
                if (changed)
                    foreach (TeamHolder th in u.GetComponentsInChildren<TeamHolder>()) th.team = team;
                u.InitializeUnit(team);
                d.Dead = false;
                d.health = Mathf.Max(1f, d.maxHealth * healthFraction);
                d.hasBeenRevived = true;
                // Registration runs after Dead is cleared and health is set, so the team system
                // receives a living unit.
                Reregister(u, team);
                if (changed)
                {
                    foreach (TeamColor tc in u.GetComponentsInChildren<TeamColor>())
                    { try { tc.SetTeamColor(team); } catch { } }
                    MC_MatFx.TeamChanged(u.gameObject);
                }
                OpenEyes(u);
                Rearm(u, snap, team);
                u.GetComponent<IAbilityUnit>()?.Revived();
                return true;
            }
            catch (Exception e)
            { UnityEngine.Debug.LogWarning("UC++ : revive failed for " + u.name + ": " + e.Message); return false; }
        }

        /// <summary>
        /// With a snapshot, the captured layers and checkers are restored. Without one, the layer
        /// and checkers are rebuilt by guesswork.
        /// </summary>
        internal static void RestoreBody(Unit u, MC_BodySnapshot snap)
        {
            if (snap != null && snap.rigs != null)
            {
                for (int i = 0; i < snap.rigs.Length; i++)
                    if (snap.rigs[i] != null) snap.rigs[i].gameObject.layer = snap.layers[i];
                // A checker is re-added only where its host lost it, with the captured settings.
                foreach (Checker c in snap.checkers)
                    if (c.host != null && c.host.GetComponent<GroundChecker>() == null)
                    {
                        GroundChecker gc = c.host.AddComponent<GroundChecker>();
                        gc.isActive = c.isActive; gc.reportToDataHandler = c.report; gc.ignoreRigidbodies = c.ignoreRigs;
                    }
            }
            else
            {
                // The unit's own main rig layer is the fallback; the main rig layer of the first
                // living DataHandler found replaces it.
                int layer = u.data.mainRig.gameObject.layer;
                foreach (DataHandler other in UnityEngine.Object.FindObjectsOfType<DataHandler>())
                    if (other != null && !other.Dead && other.mainRig != null) { layer = other.mainRig.gameObject.layer; break; }
                RigidbodyHolder rh = u.GetComponent<RigidbodyHolder>();
                if (rh == null || rh.AllRigs == null) return;
                foreach (UnityEngine.Rigidbody rb in rh.AllRigs)
                {
                    if (rb == null) continue;
                    rb.gameObject.layer = layer;
                    // Rigs named like a foot or leg get a GroundChecker with default settings.
                    string n = rb.name.ToLowerInvariant();
                    if (n.Contains("foot") || n.Contains("leg"))
                        if (rb.gameObject.GetComponent<GroundChecker>() == null) rb.gameObject.AddComponent<GroundChecker>();
                }
            }
        }

        /// <summary>
        /// Clears the entity's IsDead, writes the new team, and then puts the unit back into the
        /// team system. An entity that still has its UnitTag is first removed via reflection, using
        /// the team the Unit now reports, so AddUnit does not register it twice.
        /// </summary>
        internal static void Reregister(Unit u, Team team)
        {
            Unity.Entities.GameObjectEntity ge = u.GetComponent<Unity.Entities.GameObjectEntity>();
            if (ge == null || ge.EntityManager == null) return;
            Unity.Entities.EntityManager em = ge.EntityManager;
            Unity.Entities.Entity e = ge.Entity;
            if (em.HasComponent<Landfall.TABS.AI.Components.IsDead>(e))
                em.RemoveComponent<Landfall.TABS.AI.Components.IsDead>(e);
            if (em.HasComponent<Landfall.TABS.AI.Components.Team>(e))
                em.SetSharedComponentData(e, new Landfall.TABS.AI.Components.Team { Value = (int)team });
            Landfall.TABS.AI.Systems.TeamSystem ts = Unity.Entities.World.Active.GetOrCreateManager<Landfall.TABS.AI.Systems.TeamSystem>();
            if (!em.HasComponent<Landfall.TABS.AI.Components.Tags.UnitTag>(e))
                em.AddComponent(e, Unity.Entities.ComponentType.Create<Landfall.TABS.AI.Components.Tags.UnitTag>());
            else
            {
                // The lookup is cached. If it finds nothing, it is retried on the next call, and
                // the removal is skipped.
                if (removeEntity == null) removeEntity = typeof(Landfall.TABS.AI.Systems.TeamSystem).GetMethod("RemoveEntity",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                removeEntity?.Invoke(ts, new object[] { e, u.Team, u });
            }
            // The blueprint's exclusion from the win condition carries over to the new
            // registration.
            bool excl = u.unitBlueprint != null && u.unitBlueprint.excludeFromWinCondition;
            ts.AddUnit(e, u.gameObject, u.transform, u.data.mainRig, u.data, team, u, excl);
        }

        /// <summary>
        /// Only eyes in the CLAMPED state are reopened, inactive ones included. Each is swapped
        /// back to its open object and re-added to the shared GooglyEyes instance.
        /// </summary>
        internal static void OpenEyes(Unit u)
        {
            foreach (GooglyEye eye in u.GetComponentsInChildren<GooglyEye>(true))
            {
                if (eye.currentEyeState != GooglyEye.EyeState.CLAMPED) continue;
                if (eye.dead != null) eye.dead.SetActive(false);
                if (eye.open != null) eye.open.SetActive(true);
                eye.currentEyeState = GooglyEye.EyeState.RELAX;
                if (GooglyEyes.instance != null) GooglyEyes.instance.AddEye(eye);
            }
        }

        /// <summary>
        /// Only an empty hand whose blueprint has a weapon for it is re-armed, oriented to the main
        /// rig's rotation.
        /// </summary>
        internal static void Rearm(Unit u, MC_BodySnapshot snap, Team team)
        {
            UnitBlueprint bp = u.unitBlueprint;
            if (bp == null || u.holdingHandler == null) return;
            System.Collections.Generic.List<GameObject> g = new System.Collections.Generic.List<GameObject>();
            Quaternion rot = u.data.mainRig.rotation;
            if (u.holdingHandler.rightObject == null && bp.RightWeapon != null)
            {
                RangeWeapon rw = bp.SetWeapon(u, team, bp.RightWeapon, bp.RightWeaponData,
                    HoldingHandler.HandType.RIGHT, rot, g, false) as RangeWeapon;
                // The projectile from the snapshot overrides the blueprint's default, keeping any
                // projectile that was swapped in before death.
                if (rw != null && snap != null && snap.rightProjectile != null) rw.ObjectToSpawn = snap.rightProjectile;
                // Tidy runs after SetWeapon so it can see what the hand now holds.
                Tidy(snap?.rightHeld, u);
            }
            if (u.holdingHandler.leftObject == null && bp.LeftWeapon != null)
            {
                RangeWeapon lw = bp.SetWeapon(u, team, bp.LeftWeapon, bp.LeftWeaponData,
                    HoldingHandler.HandType.LEFT, rot, g, false) as RangeWeapon;
                if (lw != null && snap != null && snap.leftProjectile != null) lw.ObjectToSpawn = snap.leftProjectile;
                Tidy(snap?.leftHeld, u);
            }
            // A blueprint with no weapons at all gets its weapon handler switched back to hands.
            if (bp.RightWeapon == null && bp.LeftWeapon == null)
            {
                WeaponHandler wh = u.GetComponentInChildren<WeaponHandler>();
                if (wh != null) wh.UseHands();
            }
        }

        internal static void Tidy(Holdable dropped, Unit u)
        {
            // An old item is destroyed only if neither hand holds it now. With no snapshot it is
            // null and nothing happens.
            if (dropped != null && u.holdingHandler.rightObject != dropped && u.holdingHandler.leftObject != dropped)
                Destroy(dropped.gameObject);
        }

        /// <summary>
        /// Checker holds one GroundChecker's host and flags, copied back by RestoreBody.
        /// </summary>
        internal struct Checker { public GameObject host; public bool isActive, report, ignoreRigs; }
    }
}
