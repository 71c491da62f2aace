/*
 * Melee weapon add-ons that derive from MC_MeleeBase and respond to hooks (Setup, Tick, OnHit,
 * OnGround, OnGuard, OnHolderHurt, Modify), each given the weapon's MC_MeleeRuntime or an
 * MC_MeleeHit. The cosmetic add-ons handle the trail, the glow, screen feedback, ground marks and
 * sounds. Guard reactions share MC_GuardBase, which filters block and parry events through its
 * toggles and a cooldown before calling a subclass's React. MC_MeleeFx is a static library of hit
 * effects chosen by index, built mostly from FadeLine, a self-destroying line that fades, shrinks
 * and drifts. MC_SlashWave is a standalone object that moves every frame and damages foes through
 * the runtime that spawned it.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.Rendering;

namespace GarneNo
{
    /// <summary>
    /// Trail upgrade: widens the weapon's trail, fades it into a second colour and
    /// optionally adds a glow light to it.
    /// </summary>
    public class MC_MeleeTrailPlus : MC_MeleeBase
    {
        public Vector3 endColour = new Vector3(0.3f, 0.5f, 1f);
        public float widthMultiplier = 1.3f;
        public bool glow = true;
        TrailRenderer trail;
        Gradient normal;
        float tintUntil;

        /// <summary>
        /// Uses the first TrailRenderer found among the children, inactive ones included, and adds
        /// one only if none exists. If neither works, trail stays null and Tint and Tick do
        /// nothing. The width factor multiplies the trail's existing width, so calling Setup twice
        /// compounds it: 1.3 on a 0.5 width gives 0.65, then 0.845.
        /// </summary>
        public void Setup(MC_MeleeRuntime rt)
        {
            trail = GetComponentInChildren<TrailRenderer>(true);
            if (trail == null) trail = MC_WeaponFx.AddTrail(gameObject);
            if (trail == null) return;
            Color start = trail.startColor;
            // The factor is clamped to 0.1–5 so a bad setting cannot hide the trail or blow it up.
            trail.widthMultiplier *= Mathf.Clamp(widthMultiplier, 0.1f, 5f);
            // The resting gradient is kept in a field so Tick can put it back after a temporary
            // tint.
            normal = Make(start, C(endColour, start.a));
            trail.colorGradient = normal;
            // The light is added only when the trail object has none, so repeated setups do not
            // stack lights. Its colour comes from the trail's original start colour.
            if (glow && trail.GetComponent<Light>() == null)
            {
                Light l = trail.gameObject.AddComponent<Light>();
                l.color = start; l.range = 2.5f; l.intensity = 1.2f;
            }
        }
        /// <summary>
        /// Builds a two-key gradient from a at the head to b at the tail. Alpha always falls to
        /// zero at the tail, and the head alpha is at least 0.05, so even a transparent start
        /// colour leaves a faint trail.
        /// </summary>
        static Gradient Make(Color a, Color b)
        {
            Gradient g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(a, 0f), new GradientColorKey(b, 1f) },
                new[] { new GradientAlphaKey(Mathf.Max(0.05f, a.a), 0f), new GradientAlphaKey(0f, 1f) });
            return g;
        }
        /// <summary>Tints the trail for a short time (Matching Colour).</summary>
        public void Tint(Color c, float seconds)
        {
            if (trail == null) return;
            trail.colorGradient = Make(c, c);
            tintUntil = Time.time + seconds;
        }
        public override void Tick(MC_MeleeRuntime rt, float dt)
        {
            // tintUntil above zero means a tint is pending. Resetting it to zero makes the
            // gradient restore happen only once instead of every frame.
            if (trail != null && tintUntil > 0f && Time.time > tintUntil)
            {
                tintUntil = 0f;
                trail.colorGradient = normal;
            }
        }
    }

    public class MC_MeleeGlow : MC_MeleeBase
    {
        public Vector3 colour = new Vector3(0.4f, 0.7f, 1f);
        public float intensity = 2f;
        public float range = 3f;
        public float pulseSpeed = 2f;
        Light light;

        /// <summary>
        /// The light is created lazily on the first Tick. Colour and range are read only at that
        /// moment, so later edits to colour or range do not reach the existing light, while
        /// intensity is recomputed every frame.
        /// </summary>
        public override void Tick(MC_MeleeRuntime rt, float dt)
        {
            if (light == null)
            {
                GameObject go = new GameObject("MC_WeaponGlow");
                // The light is parented to the weapon, but its world position is then set to the
                // tip on every tick.
                go.transform.SetParent(transform, false);
                light = go.AddComponent<Light>();
                light.color = C(colour, 1f);
                light.range = range;
            }
            // Keep it on the tip of this weapon.
            light.transform.position = rt.TipWorld;
            // Brighter and faster while a combo runs or momentum is stacked.
            MC_MeleeMomentum momentum = rt.Kit<MC_MeleeMomentum>();
            // Example: combo 2 and 4 momentum stacks give 1 + 0.6 + 0.6 = 2.2. With no momentum
            // kit, only the combo counts.
            float busy = 1f + rt.combo * 0.3f + (momentum != null ? momentum.Stacks * 0.15f : 0f);
            // The sine makes the light swing between 75% and 100% of intensity × busy, at
            // pulseSpeed × busy cycles per second. For example, intensity 2, pulseSpeed 2 and busy
            // 2.2 pulse between 3.3 and 4.4 at 4.4 Hz.
            light.intensity = intensity * busy
                * (0.75f + 0.25f * Mathf.Sin(Time.time * pulseSpeed * busy * Mathf.PI * 2f));
        }
    }

    public class MC_MeleeImpact : MC_MeleeBase
    {
        public float hitStop = 0.04f;
        public float shake = 0.25f;
        public float fovPunch;
        public override void OnHit(MC_MeleeHit h)
        {
            // Heavy or critical hits scale all three effects by 1.8, so a hitStop of 0.04 becomes
            // 0.072. An effect set to zero or below is skipped, which is why fovPunch is off by
            // default.
            float m = h.heavy || h.crit ? 1.8f : 1f;
            if (hitStop > 0f) MC_Vfx.HitStop(hitStop * m);
            if (shake > 0f) MC_CamShake.Shake(shake * m, 0.2f);
            if (fovPunch > 0f) MC_CamShake.FovPunch(fovPunch * m, 0.3f);
        }
    }

    public class MC_MeleeDecal : MC_MeleeBase
    {
        public float size = 0.8f;
        public float lasts = 8f;
        public Vector3 colour = new Vector3(0.1f, 0.08f, 0.06f);
        /// <summary>Also scratch a slash line into the ground.</summary>
        public bool slashMark = true;
        /// <summary>
        /// The mark is placed at MC_PFx.Ground(point). The slash line lies along the horizontal
        /// axis perpendicular to the direction toward the target.
        /// </summary>
        public override void OnGround(MC_MeleeRuntime rt, Vector3 point, Vector3 normal)
        {
            Vector3 spot = MC_PFx.Ground(point);
            Vector3 along = Vector3.Cross(rt.ToTarget, Vector3.up);
            // Ground decal, with a disc fallback if the decal can't be placed.
            Color g = C(colour, 0.9f);
            // The decal is 2.4 times size, while the fallback disc uses size as given. Both
            // lifetimes are floored at 0.5 seconds.
            if (MC_Decals.Place(spot, "scorch", g, size * 2.4f, Mathf.Max(0.5f, lasts), false) == null)
            {
                MeshRenderer disc = MC_PFx.NewDisc("MC_MeleeDecal", C(colour, 0.8f));
                MC_PFx.SetDisc(disc, spot, size, C(colour, 0.8f));
                Destroy(disc.gameObject, Mathf.Max(0.5f, lasts));
            }
            if (slashMark)
            {
                // The line sits 0.03 above the ground to stay visible over it. It spans 2.4 × size
                // and tapers from 0.12 × size to 0.02; size 0.8 gives a 1.92-long line that starts
                // 0.096 wide.
                FadeLine.Make(new[]
                {
                    spot + Vector3.up * 0.03f - along * size * 1.2f,
                    spot + Vector3.up * 0.03f + along * size * 1.2f,
                }, C(colour, 1f), 0.12f * size, 0.02f, Mathf.Max(0.5f, lasts));
            }
        }
    }

    public class MC_MeleeSounds : MC_MeleeBase
    {
        public string sound1 = "";
        public string sound2 = "";
        public string sound3 = "";
        public float pitchVariation = 0.15f;
        public float volume = 1f;
        /// <summary>
        /// Empty sound names are skipped, and one of the remaining names is picked with equal odds
        /// on each hit. If all three are empty, the hit is silent. Pitch is 1 plus a random offset
        /// in ±pitchVariation, so 0.15 gives 0.85–1.15.
        /// </summary>
        public override void OnHit(MC_MeleeHit h)
        {
            var names = new List<string>();
            foreach (string s in new[] { sound1, sound2, sound3 })
                if (!string.IsNullOrEmpty(s)) names.Add(s);
            if (names.Count > 0)
                MC_Sound.Play(names[UnityEngine.Random.Range(0, names.Count)],
                    h.point, volume, 1f + UnityEngine.Random.Range(-pitchVariation, pitchVariation));
        }
    }

    /// <summary>
    /// Hit-effect library for Animation / VFX.
    /// Fx objects are unparented, spawned at a position/direction,
    /// emit, then clean themselves away.
    /// </summary>
    public static class MC_MeleeFx
    {
        // Keep this order in sync with Play: the picker reads its labels off this array.
        public static readonly string[] Styles =
        {
            "Sparks", "Blood Spray", "Slash Mark", "Cross Slash", "Impact Star",
            "Shockwave Ring", "Lightning Crackle", "Fire Burst", "Ice Shards", "Shadow Slash",
            "Holy Light", "Petal Storm", "Ink Splash", "Pixel Burst", "Thunder Strike",
            "Void Rift", "Rainbow Burst", "Feathers"
        };

        /// <summary>
        /// The Animation / VFX effect picker, labelled straight off
        /// <see cref="Styles"/>.
        /// </summary>
        public static string DropdownLabel(string label)
        {
            // For example, "Effect" becomes "Effect:Sparks/Blood Spray/…/Feathers", one option per
            // Styles entry in order.
            return label + ":" + string.Join("/", Styles);
        }

        /// <summary>Plays the hit-effect style with the given index.</summary>
        public static void Play(int style, Vector3 pos, Vector3 dir, Color colour, float size)
        {
            // Builds an orthonormal basis (fwd, side, up) around the hit direction. A zero
            // direction falls back to world forward. A nearly vertical direction makes its cross
            // product with world up tiny, so side falls back to world right.
            size = Mathf.Clamp(size, 0.1f, 10f);
            Vector3 fwd = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            Vector3 side = Vector3.Cross(fwd, Vector3.up);
            if (side.sqrMagnitude < 0.001f) side = Vector3.right;
            side.Normalize();
            Vector3 up = Vector3.Cross(side, fwd).normalized;

            // Cases 0–16 follow the Styles order. Every other index, negative ones included, lands
            // on the default case, Feathers, the eighteenth entry. Particle counts go through P so
            // the global particle setting scales them.
            switch (style)
            {
                case 0: // Sparks
                    MC_Vfx.Burst(pos, colour, P(18), 9f * size, 0.08f * size, 0.35f, 1.2f, 0.05f);
                    MC_Vfx.Flash(pos, colour, 3f * size, 3f, 0.08f);
                    break;
                case 1: // Blood Spray
                    MC_Vfx.Burst(pos, colour, P(26), 5f * size, 0.14f * size, 0.7f, 2.2f, 0.1f);
                    MC_Vfx.Burst(pos + fwd * 0.2f, colour * 0.7f, P(10), 2.5f * size, 0.25f * size, 0.9f, 2.5f, 0.15f);
                    break;
                case 2: // Slash Mark
                    Slash(pos, side, up, 1.4f * size, colour, 0.09f * size, 0.3f, 0f);
                    MC_Vfx.Burst(pos, colour, P(8), 4f * size, 0.06f * size, 0.3f, 0.2f, 0.05f);
                    break;
                case 3: // Cross Slash
                    // The two slashes run along the diagonals side+up and side−up, each bowing
                    // perpendicular to itself within the hit plane. The second is delayed 0.06 s
                    // so the cross is drawn in two strokes.
                    Slash(pos, (side + up).normalized, Vector3.Cross(fwd, (side + up).normalized), 1.3f * size, colour, 0.08f * size, 0.35f, 0f);
                    Slash(pos, (side - up).normalized, Vector3.Cross(fwd, (side - up).normalized), 1.3f * size, colour, 0.08f * size, 0.35f, 0.06f);
                    MC_Vfx.Flash(pos, colour, 4f * size, 4f, 0.12f);
                    break;
                case 4: // Impact Star: radial lines
                    for (int i = 0; i < 8; i++)
                    {
                        // Eight rays 45° apart around fwd, each jittered by up to ±8°. Even rays
                        // are long (1.1) and odd ones short (0.6), and all start 0.15 × size out
                        // from the centre.
                        Vector3 d = Quaternion.AngleAxis(i * 45f + UnityEngine.Random.Range(-8f, 8f), fwd) * up;
                        float len = (i % 2 == 0 ? 1.1f : 0.6f) * size;
                        FadeLine.Make(new[] { pos + d * 0.15f * size, pos + d * len }, colour, 0.07f * size, 0.002f, 0.22f);
                    }
                    MC_Vfx.Flash(pos, Color.white, 4f * size, 6f, 0.07f);
                    break;
                case 5: // Shockwave Ring
                    MC_PFx.Pulse(MC_PFx.Ground(pos), 0.2f, 2.2f * size, colour, 0.1f * size, 0.4f);
                    MC_PFx.Pulse(pos, 0.1f, 1.2f * size, colour, 0.06f * size, 0.25f);
                    break;
                case 6: // Lightning Crackle
                    for (int i = 0; i < 4; i++)
                        MC_Vfx.Lightning(pos, pos + UnityEngine.Random.onUnitSphere * 1.3f * size, colour, 0.05f * size, 0.25f, 6, 0.25f * size);
                    MC_Vfx.Flash(pos, colour, 5f * size, 5f, 0.12f);
                    break;
                case 7: // Fire Burst
                    MC_Vfx.Burst(pos, new Color(1f, 0.55f, 0.1f), P(22), 4f * size, 0.3f * size, 0.5f, -0.6f, 0.15f);
                    MC_Vfx.Burst(pos, colour, P(10), 2f * size, 0.45f * size, 0.6f, -0.8f, 0.2f);
                    MC_Vfx.Flash(pos, new Color(1f, 0.5f, 0.1f), 5f * size, 5f, 0.2f);
                    break;
                case 8: // Ice Shards: frozen spikes
                    for (int i = 0; i < 7; i++)
                    {
                        // Adding half of fwd to a random direction biases the shards toward the
                        // hit direction before normalising.
                        Vector3 d = (UnityEngine.Random.onUnitSphere + fwd * 0.5f).normalized;
                        FadeLine.Make(new[] { pos, pos + d * UnityEngine.Random.Range(0.4f, 0.9f) * size }, colour, 0.09f * size, 0.01f, 0.5f);
                    }
                    MC_Vfx.Burst(pos, Color.white, P(10), 3f * size, 0.08f * size, 0.6f, 0.6f, 0.1f);
                    break;
                case 9: // Shadow Slash
                    Slash(pos, side, up, 1.6f * size, new Color(0.08f, 0.02f, 0.12f, 1f), 0.16f * size, 0.45f, 0f);
                    Slash(pos + fwd * 0.05f, side, up, 1.4f * size, colour, 0.05f * size, 0.4f, 0f);
                    MC_Vfx.Burst(pos, new Color(0.1f, 0.0f, 0.15f), P(14), 2f * size, 0.3f * size, 0.6f, -0.2f, 0.2f);
                    break;
                case 10: // Holy Light: pillar + flash
                    // The pillar rises 6 × size from the ground point below the hit, not from the
                    // hit point itself.
                    Vector3 g = MC_PFx.Ground(pos);
                    FadeLine.Make(new[] { g, g + Vector3.up * 6f * size }, colour, 0.5f * size, 0.1f, 0.5f);
                    MC_Vfx.Flash(pos, colour, 7f * size, 6f, 0.35f);
                    MC_Vfx.Burst(pos, colour, P(16), 2f * size, 0.12f * size, 0.8f, -0.4f, 0.3f);
                    break;
                case 11: // Petal Storm
                    MC_Vfx.Burst(pos, colour, P(24), 3f * size, 0.16f * size, 1.4f, 0.15f, 0.2f);
                    MC_Vfx.Burst(pos, Color.Lerp(colour, Color.white, 0.5f), P(10), 2f * size, 0.12f * size, 1.6f, 0.1f, 0.2f);
                    break;
                case 12: // Ink Splash
                    MC_Vfx.Burst(pos, new Color(0.03f, 0.03f, 0.05f), P(24), 4f * size, 0.22f * size, 0.6f, 1.5f, 0.1f);
                    Slash(pos, side, up, 1.2f * size, new Color(0.02f, 0.02f, 0.03f, 1f), 0.12f * size, 0.6f, 0f);
                    break;
                case 13: // Pixel Burst: rainbow cubes
                    // Each "cube" is a short vertical line as wide as it is long. It gets its own
                    // random hue and a random drift of 2 units per second.
                    for (int i = 0; i < P(14); i++)
                    {
                        Vector3 p = pos + UnityEngine.Random.insideUnitSphere * 0.5f * size;
                        Color c = Color.HSVToRGB(UnityEngine.Random.value, 0.8f, 1f);
                        FadeLine.Make(new[] { p, p + Vector3.up * 0.12f * size }, c, 0.12f * size, 0.12f * size, 0.4f,
                            UnityEngine.Random.onUnitSphere * 2f);
                    }
                    break;
                case 14: // Thunder Strike: downward bolt
                    // The bolt starts 16 units above the ground point, moved by up to one unit at
                    // random, so repeated strikes do not overlap exactly.
                    Vector3 top = MC_PFx.Ground(pos) + Vector3.up * 16f + UnityEngine.Random.insideUnitSphere;
                    MC_Vfx.Lightning(top, pos, colour, 0.12f * size, 0.3f, 12, 0.8f);
                    MC_Vfx.Flash(pos, colour, 8f * size, 8f, 0.15f);
                    MC_PFx.Pulse(MC_PFx.Ground(pos), 0.2f, 1.6f * size, colour, 0.08f, 0.3f);
                    break;
                case 15: // Void Rift: collapsing field
                    MC_PFx.Pulse(pos, 1.8f * size, 0.05f, new Color(0.35f, 0.05f, 0.6f), 0.12f * size, 0.35f);
                    MC_Vfx.Burst(pos, new Color(0.05f, 0f, 0.1f), P(16), -3f * size, 0.25f * size, 0.4f, 0f, 1.2f * size);
                    MC_Vfx.Flash(pos, new Color(0.5f, 0.1f, 1f), 4f * size, 4f, 0.3f);
                    break;
                case 16: // Rainbow Burst
                    // Six bursts at evenly spaced hues (0, 1/6, … 5/6), each with a fifth of the
                    // usual particle count.
                    for (int i = 0; i < 6; i++)
                        MC_Vfx.Burst(pos, Color.HSVToRGB(i / 6f, 0.85f, 1f), P(5), 6f * size, 0.12f * size, 0.6f, 0.6f, 0.05f);
                    MC_Vfx.Flash(pos, Color.white, 4f * size, 4f, 0.1f);
                    break;
                default: // Feathers: slow floating motes
                    MC_Vfx.Burst(pos, colour, P(16), 2f * size, 0.2f * size, 1.6f, 0.25f, 0.2f);
                    MC_Vfx.Burst(pos, Color.white, P(6), 1.5f * size, 0.25f * size, 1.8f, 0.2f, 0.2f);
                    break;
            }
        }

        // Scales a particle count by the global particle setting.
        static int P(int count) { return Mathf.Max(1, Mathf.RoundToInt(count * MC_CombatHooks.Particles)); }

        // --- shared FX helpers ---

        /// <summary>A swept crescent: one fading world line across <paramref name="length"/>.</summary>
        public static void Slash(Vector3 centre, Vector3 along, Vector3 bulge, float length, Color colour,
            float width, float life, float delay)
        {
            // Nine points with t running from −0.5 to 0.5. The bulge term (0.25 − t²) × length ×
            // 0.35 is zero at both ends and peaks at 0.0875 × length in the middle. For length
            // 1.4, the ends sit ±0.7 along and the centre bows out 0.1225.
            Vector3[] pts = new Vector3[9];
            for (int i = 0; i < pts.Length; i++)
            {
                float t = i / (float)(pts.Length - 1) - 0.5f;
                pts[i] = centre + along * (t * length) + bulge * ((0.25f - t * t) * length * 0.35f);
            }
            // A delay of zero or less draws the line immediately. Otherwise the points array is
            // captured by the closure and drawn later through MC_PQ.Later.
            if (delay <= 0f)
                FadeLine.Make(pts, colour, width, width * 0.1f, life);
            else
                MC_PQ.Later(delay, () => FadeLine.Make(pts, colour, width, width * 0.1f, life));
        }

        /// <summary>An arc line on the ground in front of a point.</summary>
        public static void Arc(Vector3 centre, Vector3 forward, float radius, float arc, Color colour,
            float width, float life)
        {
            // Fourteen points spread arc degrees about world up, centred on forward. Points lie at
            // radius only if forward has unit length. For arc 100, the angles run from −50° to 50°
            // in steps of about 7.7°.
            const int steps = 14;
            Vector3[] pts = new Vector3[steps];
            for (int i = 0; i < steps; i++)
            {
                float a = Mathf.Lerp(-arc * 0.5f, arc * 0.5f, i / (float)(steps - 1));
                pts[i] = centre + Quaternion.AngleAxis(a, Vector3.up) * forward * radius;
            }
            FadeLine.Make(pts, colour, width, width * 0.2f, life);
        }
    }

    /// <summary>
    /// MC_MeleeFx's world-line primitive: a <see cref="MC_Vfx.Line"/> that fades
    /// and shrinks over its life and drifts, then destroys itself.
    /// </summary>
    public class FadeLine : MonoBehaviour
    {
        LineRenderer lr;
        float life, age, w0, w1;
        Color colour;
        Vector3 drift;

        // One shared, dark-safe material (a sprite shader); MC_Vfx's additive
        // line material is the fallback.
        static Material dark;
        /// <summary>
        /// The material is created once and shared by every dark line. HideAndDontSave keeps it out
        /// of saved scenes and alive across scene loads. If the sprite shader cannot be found, the
        /// flag is set on the shared additive material instead.
        /// </summary>
        static Material Dark
        {
            get
            {
                if (dark == null)
                {
                    Shader s = Shader.Find("Sprites/Default");
                    dark = s != null ? new Material(s) : MC_Vfx.LineAdditive;
                    dark.hideFlags = HideFlags.HideAndDontSave;
                }
                return dark;
            }
        }

        /// <summary>
        /// A fading world line through the given points (helper for slashes, arcs).
        /// Dark colours use the sprite shader (they would be invisible under
        /// the additive line material).
        /// </summary>
        public static LineRenderer Make(Vector3[] points, Color colour, float startWidth, float endWidth,
            float life, Vector3 drift = default(Vector3))
        {
            // The line gets one position per given point, so any point count works, including the
            // 2, 9 and 14 used by MC_MeleeFx.
            LineRenderer lr = MC_Vfx.Line("MC_MeleeLine", colour, 1f, points.Length);
            lr.useWorldSpace = true;
            // A colour counts as dark when its brightest channel is below 0.3. The Shadow Slash
            // colour (0.08, 0.02, 0.12) qualifies, while the Sparks block colour (1, 0.9, 0.6)
            // does not.
            if (Mathf.Max(colour.r, Mathf.Max(colour.g, colour.b)) < 0.3f)
                lr.material = Dark;
            lr.SetPositions(points);
            lr.startWidth = startWidth;
            // The end width is floored at 0.001 both here and in Update, so a zero end width still
            // leaves the renderer a positive width.
            lr.endWidth = Mathf.Max(0.001f, endWidth);
            FadeLine f = lr.gameObject.AddComponent<FadeLine>();
            f.lr = lr;
            // The life floor keeps the divisor in Update positive, so a zero life still shows the
            // line for a few frames.
            f.life = Mathf.Max(0.05f, life);
            f.w0 = startWidth;
            f.w1 = endWidth;
            f.colour = colour;
            f.drift = drift;
            return lr;
        }

        /// <summary>
        /// k falls linearly from 1 to 0 over the life. Alpha scales by k, the start width shrinks
        /// to 40%, and the end width shrinks toward the floor. Example: life 0.5 at age 0.25 gives
        /// k 0.5, half alpha and a start width of 0.7 × w0.
        /// </summary>
        void Update()
        {
            age += Time.deltaTime;
            float k = 1f - age / life;
            // The object is also destroyed if its renderer has been removed, so Update never
            // touches a missing LineRenderer.
            if (k <= 0f || lr == null) { Destroy(gameObject); return; }
            Color c = colour;
            c.a *= k;
            lr.startColor = lr.endColor = c;
            lr.startWidth = w0 * (0.4f + 0.6f * k);
            lr.endWidth = Mathf.Max(0.001f, w1 * k);
            // Drift is in world units per second and moves each point individually, because the
            // line uses world-space positions.
            if (drift != Vector3.zero)
                for (int i = 0; i < lr.positionCount; i++)
                    lr.SetPosition(i, lr.GetPosition(i) + drift * Time.deltaTime);
        }
    }

    /// <summary>
    /// Slash Wave (On Hit): a crescent wave that keeps travelling forward,
    /// damaging each enemy it passes once.
    /// </summary>
    public class MC_SlashWave : MonoBehaviour
    {
        /// <summary>
        /// speed, range, width, colour, rt and dir are public so the spawner can set them before
        /// the first frame. dir is used as given when moving and when building the crescent.
        /// </summary>
        public float speed = 30f;
        public float range = 12f;
        public float damage = 30f;
        public float width = 2f;
        public Color colour = Color.white;
        /// <summary>The runtime that deals the wave's damage; the wave ends when it's gone.</summary>
        public MC_MeleeRuntime rt;
        public Vector3 dir;
        /// <summary>
        /// Remembers every unit already damaged, so each foe is hurt at most once over the wave's
        /// whole flight.
        /// </summary>
        readonly HashSet<DataHandler> hit = new HashSet<DataHandler>();
        float travelled;
        LineRenderer lr;

        /// <summary>
        /// Start runs before the first Update, so the line exists before Update writes its nine
        /// positions.
        /// </summary>
        void Start()
        {
            lr = MC_Vfx.Line("MC_SlashWave", colour, 0.14f, 9);
            lr.useWorldSpace = true;
            lr.transform.SetParent(transform, false);
        }

        void Update()
        {
            // Distance is counted per frame, and the wave ends on the first frame where the total
            // reaches range. With speed 30 and range 12, it lives about 0.4 s.
            float move = speed * Time.deltaTime;
            transform.position += dir * move;
            travelled += move;
            // The crescent itself: a short line across the travel direction that
            // bows backward a little, redrawn where the wave is now.
            Vector3 across = Vector3.Cross(dir, Vector3.up).normalized;
            for (int i = 0; i < 9; i++)
            {
                // t runs from −0.5 to 0.5. The ends sit width/2 to each side and 0.15 × width
                // behind the centre; width 2 puts them 1 unit out and 0.3 back.
                float t = i / 8f - 0.5f;
                lr.SetPosition(i, transform.position + across * (t * width)
                    - dir * (t * t * width * 0.6f));
            }
            // Foes are searched within 0.55 × width of the wave's centre. Only a foe newly added
            // to the hit set takes damage and gets a burst.
            if (rt != null && rt.Ready)
                foreach (DataHandler d in rt.Foes(transform.position, width * 0.55f))
                    if (hit.Add(d))
                    {
                        // The HitFrom scope wraps the Hurt call, giving it the wave's position and
                        // a radius slightly larger than the search radius.
                        using (MC_MeleeRuntime.HitFrom(transform.position, width * 0.55f + 0.5f))
                            rt.Hurt(d, damage, dir, "Slash Wave");
                        MC_Vfx.Burst(d.mainRig.position, colour, 6, 4f, 0.08f, 0.3f, 0.3f, 0.1f);
                    }
            // The wave also ends once its runtime reference is null, so it never keeps flying
            // without a damage source.
            if (travelled >= range || rt == null) Destroy(gameObject);
        }
    }

    /// <summary>
    /// Shared parry/block reaction base, gated by its two toggles and a cooldown.
    /// </summary>
    public abstract class MC_GuardBase : MC_MeleeBase
    {
        /// <summary>Which guard events this reaction answers.</summary>
        public bool onBlock = true;
        /// <summary>
        /// One cooldown is shared by blocks and parries, so a block puts the next parry on cooldown
        /// too.
        /// </summary>
        public bool onParry = true;
        public float cooldown = 1f;
        float next;

        protected abstract void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry);

        public override void OnGuard(MC_MeleeRuntime rt, Unit attacker, Vector3 point, bool parry)
        {
            // An event whose toggle is off, or that arrives during the cooldown, is dropped
            // without starting a new cooldown. A negative cooldown is treated as zero.
            if ((parry ? !onParry : !onBlock) || Time.time < next) return;
            next = Time.time + Mathf.Max(0f, cooldown);
            // A missing or dead attacker reaches React as null, so every React must handle a null
            // attacker.
            React(rt, attacker != null && MC_PFx.Alive(attacker.data) ? attacker.data : null, point, parry);
        }
    }

    /// <summary>
    /// Block chance: a hit from the front may be blocked, cutting its damage
    /// by <see cref="reductionPercent"/> (VFX + message).
    /// </summary>
    public class MC_MeleeBlock : MC_MeleeBase  // Block chance
    {
        public float chance = 35f;
        public float reductionPercent = 80f;
        public float angle = 120f;
        public bool alsoRanged = true;

        /// <summary>
        /// Damage is changed through the ref parameter. A damager without data or a main rig is
        /// never blocked. kind 1 is blocked only when alsoRanged is set, and kind 3 is never
        /// blocked.
        /// </summary>
        public override void OnHolderHurt(MC_MeleeRuntime rt, ref float damage, Unit damager, int kind)
        {
            if (damager == null || damager.data == null || damager.data.mainRig == null)
                return;
            if (kind == 1 && !alsoRanged) return;
            // The chance roll comes before the direction test, so a roll can succeed and still
            // fail the facing check.
            if (kind == 3 || !Roll(chance)) return;
            Transform forward = rt.Holder.characterForwardObject;
            Vector3 dir = MC_PQ2.Flat(damager.data.mainRig.position - rt.HolderPos);
            // A hit passes when it lands within half of angle on either side of the holder's flat
            // forward; the default 120 allows 60° each way. With no forward object, every
            // direction passes.
            if (forward != null
                && Vector3.Angle(MC_PQ2.Flat(forward.forward), dir) > angle * 0.5f)
                return; // not from the front
            // The percentage is clamped to 0–100. For example, 80% reduction turns 50 damage into
            // 10.
            damage = damage * (1f - Mathf.Clamp01(reductionPercent / 100f));
            // Spark burst, floating text and a block event for listeners.
            Vector3 spot = rt.HolderPos + Vector3.up * 1f + dir.normalized * 0.5f;
            MC_MeleeFx.Play(0, spot, dir, new Color(1f, 0.9f, 0.6f), 1f);
            MC_FloatText.Show(rt.Holder.mainRig.transform, "BLOCK", new Color(0.8f, 0.9f, 1f));
            MC_BlockEvents.Fire(rt.Holder, damager, spot, false);
        }
    }

    /// <summary>Parry or block: your next swing is ready at once and hits harder within a short window.</summary>
    public class MC_GuardRiposte : MC_GuardBase
    {
        public float multiplier = 2f;
        public float window = 2f;
        float until;

        protected override void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry)
        {
            // Pushing the weapon's counter one past its cooldown is how the next swing becomes
            // ready at once. The window also begins here.
            until = Time.time + window;
            if (rt.weapon != null) rt.weapon.internalCounter = rt.weapon.internalCooldown + 1f;
            MC_Traits.ArmLook(rt.TipWorld);
        }
        public override void Modify(MC_MeleeHit h)
        {
            // Only the first hit inside the window is boosted, because setting until to zero ends
            // the window. For example, a multiplier of 2 doubles that one hit.
            if (Time.time <= until) { until = 0f; h.mult *= multiplier; MC_Traits.CounterHit(h.target, "RIPOSTE"); }
        }
    }

    /// <summary>Parry or block: reflect a burst of damage back at the attacker.</summary>
    public class MC_GuardReflect : MC_GuardBase
    {
        public float damagePercent = 60f;
        public float range = 6f;
        public Vector3 colour = new Vector3(1f, 0.85f, 0.4f);
        protected override void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry)
        {
            // The reaction happens only when a live attacker is within range of the holder. Damage
            // is a percentage of the weapon's damage, so 60% of 40 deals 24.
            if (attacker == null || Vector3.Distance(attacker.mainRig.position, rt.HolderPos) > range) return;
            MC_Traits.ReflectLook(point, attacker, C(colour, 1f));
            using (MC_MeleeRuntime.HitFrom(attacker.mainRig.position, 1f))
                rt.Hurt(attacker, rt.WeaponDamage * damagePercent / 100f,
                    (attacker.mainRig.position - rt.HolderPos).normalized, "Reflect");
        }
    }

    /// <summary>Parry or block: the attacker staggers (shove + optional stun).</summary>
    public class MC_GuardStagger : MC_GuardBase
    {
        public float force = 8f;
        public float stunSeconds = 1f;
        protected override void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry)
        {
            if (attacker == null) return;
            // The shove is horizontal, directly away from the holder, plus a fixed upward push of
            // 2.
            Vector3 away = MC_PQ2.Flat(attacker.mainRig.position - rt.HolderPos).normalized;
            MC_UnitOps.Impulse(attacker, away * force + Vector3.up * 2f);
            // A stun length of zero or below leaves only the shove. With ?., the buff is skipped
            // when no timed-buff holder is found, but the marker and text still show.
            if (stunSeconds <= 0f) return;
            MC_TimedBuff.For(attacker)?.Set("mc_stun", 0.02f, -0.95f, 0f, stunSeconds);
            MC_StatusRunner.Mark(attacker, stunSeconds, new Color(1f, 1f, 0.3f, 0.9f));
            MC_FloatText.Show(attacker.mainRig.transform, "STAGGERED", new Color(1f, 1f, 0.4f));
        }
    }

    /// <summary>Parry or block: a shield-bash ring shoves and hurts nearby enemies.</summary>
    public class MC_GuardBash : MC_GuardBase
    {
        public float radius = 3f;
        public float angle = 100f;
        public float force = 9f;
        public float damagePercent = 30f;
        protected override void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry)
        {
            Vector3 origin = rt.HolderPos;
            // The cone faces the attacker when one is known. Otherwise it faces the runtime's
            // direction to its target.
            Vector3 facing = attacker != null
                ? MC_PQ2.Flat(attacker.mainRig.position - origin).normalized : rt.ToTarget;
            // The visual arc is drawn at 70% of the real radius, one unit above the holder.
            MC_MeleeFx.Arc(origin + Vector3.up, facing, radius * 0.7f, angle,
                new Color(0.9f, 0.9f, 1f, 0.8f), 0.12f, 0.25f);
            foreach (DataHandler d in rt.Foes(origin, radius))
            {
                Vector3 fromMe = MC_PQ2.Flat(d.mainRig.position - origin);
                // Foes within radius but outside half the angle on either side of facing are
                // skipped. The default 100 allows 50° each way.
                if (Vector3.Angle(facing, fromMe) > angle * 0.5f) continue;
                rt.Hurt(d, rt.WeaponDamage * damagePercent / 100f, fromMe.normalized, "Shield Bash");
                MC_UnitOps.Impulse(d, fromMe.normalized * force + Vector3.up * 2.5f);
            }
        }
    }

    /// <summary>Parry: the attacker drops what they're holding.</summary>
    public class MC_GuardDisarm : MC_GuardBase
    {
        public float chance = 30f;
        protected override void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry)
        {
            if (attacker == null || !Roll(chance)) return;
            // Only the first holdable still held is released, so at most one "DISARMED" text
            // appears per reaction.
            Holdable[] holds = attacker.unit.GetComponentsInChildren<Holdable>();
            foreach (Holdable held in holds)
                if (held.held)
                {
                    held.LetGoOfall();
                    MC_FloatText.Show(attacker.mainRig.transform, "DISARMED", new Color(1f, 0.6f, 0.2f));
                    break;
                }
        }
    }

    /// <summary>Parry or block: heal a flat amount plus a share of max health.</summary>
    public class MC_GuardHeal : MC_GuardBase
    {
        public float amount = 20f;
        public float percentOfMax = 5f;
        protected override void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry)
        {
            // The heal happens whether or not an attacker was passed. Example: maxHealth 300 with
            // the defaults heals 20 + 15 = 35.
            DataHandler me = rt.Holder;
            MC_PFx.Heal(me, amount + me.maxHealth * percentOfMax / 100f);
            MC_Vfx.Burst(me.mainRig.position, new Color(0.4f, 1f, 0.5f), 8, 2f, 0.12f, 0.6f, -0.4f, 0.3f);
        }
    }
}
