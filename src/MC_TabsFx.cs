// MC_TabsFx.cs -- an OPT-IN low-poly look for explosions and slashes.
//
// Two effects, both drawn ON TOP of whatever the other effect modules already do:
//   TabsExplosion -- coloured, SOLID (untextured) icospheres and cubes that pop out
//     hot and scale to zero, plus grey smoke puffs, ground debris and falling embers.
//   TabsSlash -- a tapered crescent swept through the attack's own sector: the ring
//     sits at the attack radius, spans the attack's degrees, and its band is
//     thickest in the middle and tapers to points at both ends.
//   and TabsLook -- the master switch, the "Effects Style" setting.
//
// DESIGN INVARIANTS:
//   - Only ADDS GameObjects. No stock prefab or shader is changed.
//   - Does nothing at all while the setting is off.
//   - Every spawned object is registered with the effect budget.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Rendering;

namespace GarneNo
{
    /// <summary>The opt-in low-poly look for explosions and slashes: SOLID shapes --
    /// little spheres of fire that pop out hot and scale to nothing, boxes that burst
    /// off the impact, and a crescent swept through the attack's own arc. OFF by
    /// default, and off means nothing is spawned.</summary>
    public static class MC_TabsFx
    {
        private static ConfigEntry<bool> preview;
        private static bool bound;

        //  Meshes and materials, built once and shared by every instance.
        private static Mesh ball;           // flat-shaded ICOSPHERE, unit diameter
        private static Mesh cube;           // unit box
        private static Material solid;      // Standard, untextured
        private static Material glow;       // same, emissive: the bright core particles
        private static Material sheet;      // "Sprites/Default": vertex-coloured, two-sided

        //  ---------------------------------------------------------------- setting

        /// <summary>Whether explosions and slashes get the solid low-poly shapes on
        /// top of the other effects. OFF by default.</summary>
        public static ConfigEntry<bool> Preview
        {
            get
            {
                // The flag is set before binding, so a throwing Bind is tried only once; preview
                // then stays null and On reports false.
                if (!bound) { bound = true; try
                {
                    using (MC_Cfg.Quiet())
                        preview = MC_Cfg.File.Bind("Effects Style", "TabsLookPreview", false,
                            "Preview of the TABS look: slash crescents and explosions drawn like the base game's effects " +
                            "(solid low-poly shapes that pop out and shrink away). Off by default.");
                }
                catch (Exception exc) { Debug.LogWarning("UC++ : TABS look setting: " + exc.Message); } }
                return preview;
            }
        }

        /// <summary>
        /// False when the setting could not be bound, so Explosion and Slash spawn nothing.
        /// </summary>
        public static bool On { get { var c = Preview; return c != null && c.Value; } }

        //  ---------------------------------------------------------- explosion

        /// <summary>An explosion of solid shapes: a BRIGHT CENTRE-MASS flash, HOT cores
        /// that burn down to embers, grey SMOKE that drifts up, debris EXPLODING off the
        /// ground, and dark bits that are thrown up and fall back. ADDITIVE to whatever
        /// the effect already did.</summary>
        public static bool Explosion(Vector3 at, float radius, Color col)
        {
            // Returns false when off or when spawning failed, true only once every part was
            // spawned.
            if (!On) return false;
            //                                                  FAILURE-MODE: one bad spawn must never poison the explosion hook -- caught, logged.
            try
            {
                // The clamp bounds every size, count and speed below that scales with the radius.
                radius = Mathf.Clamp(radius, 0.5f, 15f);
                // The core colours are SIGN-BASED (red >= blue on a bright colour = fire);
                // anything else keeps the element's own tint.
                bool hot = MC_FxPlus.Bright(col) && col.r >= col.b;
                Color flare = hot ? new Color(1.00f, 0.92f, 0.45f) : Color.Lerp(col, Color.white, 0.55f);   // the centre-mass flash
                Color heat = hot ? new Color(1.00f, 0.55f, 0.12f) : col;                                     // hot fire
                Color smoke = hot ? new Color(0.75f, 0.18f, 0.06f) : Color.Lerp(col, Color.black, 0.45f);    // ...and the ember they burn down to
                // Density scales every count; the clamp keeps a minimum spread and caps the total.
                float density = Mathf.Clamp(MC_CombatHooks.Particles, 0.3f, 1.5f);

                // BRIGHT CENTRE-MASS FLASH -- a WHITE, 0.16s glowing ball almost the
                // size of the blast.                   PERF: once, not per poof.
                Puff(at, Vector3.zero, Color.white, Color.white, radius * 0.95f, 0.16f, 0f, true, 0.15f);

                // HOT CORE -- glowing balls pushed OUTWARD and slightly up, then held
                //   back by drag. Colour by SIGN: fire goes from flare to heat and burns
                //   down to ember; cold/electric stay in their own hue.
                int coreN = Mathf.Clamp(Mathf.RoundToInt((7f + radius * 1.5f) * density), 5, 26);
                // Count example: radius 4 at density 1 gives 7 + 6 = 13 cores, always within
                // 5..26.
                for (int i = 0; i < coreN; i++)
                {
                    // The vertical part is forced into 0.1..0.9, so every core leaves upward; dir
                    // is not renormalized, so the speed varies slightly with direction.
                    Vector3 dir = UnityEngine.Random.onUnitSphere; dir.y = Mathf.Abs(dir.y) * 0.8f + 0.1f;
                    Vector3 spawn = at + dir * radius * UnityEngine.Random.Range(0.05f, 0.3f);
                    float size = radius * UnityEngine.Random.Range(0.32f, 0.55f);
                    var flash = Puff(spawn, dir * radius * UnityEngine.Random.Range(1.6f, 3f),
                        flare, heat, size, UnityEngine.Random.Range(0.35f, 0.6f), UnityEngine.Random.Range(0f, 0.05f), true, 0.12f);
                    // The end colour passed in is replaced by the ember colour, so cores burn from
                    // flare to ember; drag 5 stops the outward push within a fraction of a second.
                    if (flash != null) { flash.colourEnd = smoke; flash.drag = 5f; }   // burns down to ember
                }

                // SMOKE -- grey, unlit-by-emission puffs that spread out over the upper
                //   half, drift upward and linger a little longer than the core.
                int flashN = Mathf.Clamp(Mathf.RoundToInt((8f + radius * 1.6f) * density), 5, 28);
                Color dust = new Color(0.36f, 0.35f, 0.34f);
                for (int i = 0; i < flashN; i++)
                {
                    Vector3 dir = UnityEngine.Random.onUnitSphere; dir.y = Mathf.Abs(dir.y);
                    Vector3 spawn = at + dir * radius * UnityEngine.Random.Range(0.2f, 0.6f);
                    Vector3 vel = dir * radius * UnityEngine.Random.Range(0.4f, 0.9f) +
                        Vector3.up * UnityEngine.Random.Range(1f, 2.2f);           // a little lift with the cloud
                    float dim = UnityEngine.Random.Range(0.75f, 1.15f);
                    var puff = Puff(spawn, vel, dust * dim, dust * dim, radius * UnityEngine.Random.Range(0.35f, 0.6f),
                        UnityEngine.Random.Range(1f, 1.7f), UnityEngine.Random.Range(0.06f, 0.18f), false, 0.2f);
                    if (puff != null) { puff.drag = 2f; puff.rise = 0.6f; }
                }

                // DEBRIS -- puffs EXPLODING sideways off the impact, low over the ground,
                //   only when the blast is near enough to the ground.
                Vector3 gnd = MC_PFx.Ground(at);
                // Debris spawns only when the centre is less than 1.5 radii above the ground:
                // radius 4 allows up to 6 m.
                bool nearGround = at.y - gnd.y < radius * 1.5f;
                if (nearGround)
                {
                    // Radius 4 at density 1 gives 16 chunks, within 6..24.
                    int nChunks = Mathf.Clamp(Mathf.RoundToInt((8f + radius * 2f) * density), 6, 24);
                    Color grit = new Color(0.52f, 0.45f, 0.36f);
                    for (int i = 0; i < nChunks; i++)
                    {
                        // Angles are evenly spaced around the circle with up to half a step of
                        // jitter, so debris rings out without clumping or leaving a gap.
                        float dir = (i + UnityEngine.Random.value * 0.5f) / nChunks * Mathf.PI * 2f;
                        Vector3 hor = new Vector3(Mathf.Cos(dir), 0f, Mathf.Sin(dir));
                        var chunk = Puff(gnd + hor * radius * 0.3f + Vector3.up * 0.15f,
                            hor * radius * UnityEngine.Random.Range(2.2f, 3.2f), grit, grit,
                            radius * UnityEngine.Random.Range(0.18f, 0.3f), UnityEngine.Random.Range(0.55f, 0.85f), 0.02f, false, 0.15f, false);
                        if (chunk != null) chunk.drag = 4f;     // they do not slide around the whole map
                    }
                }

                // EMBERS -- small dark cubes thrown up and out that fall back under
                //   gravity, tumbling as they go.
                int smokeN = Mathf.Clamp(Mathf.RoundToInt((3f + radius * 0.8f) * density), 2, 12);
                // Radius 4 at density 1 gives 3 + 3.2, rounded to 6 embers, within 2..12.
                for (int i = 0; i < smokeN; i++)
                {
                    // Adding 0.6 before normalizing biases every ember upward; none are thrown
                    // into the ground.
                    Vector3 dir = UnityEngine.Random.onUnitSphere; dir.y = Mathf.Abs(dir.y) + 0.6f;
                    // Ember size is 0.09 of the radius held to 0.08..0.6: radius 4 gives 0.36.
                    var smk = Puff(at, dir.normalized * radius * UnityEngine.Random.Range(2.5f, 4.5f),
                        new Color(0.22f, 0.2f, 0.18f), new Color(0.22f, 0.2f, 0.18f),
                        Mathf.Clamp(radius * 0.09f, 0.08f, 0.6f), UnityEngine.Random.Range(0.9f, 1.4f), 0f, false, 0.02f, true);
                    // Gravity 18 outweighs the zero rise, so embers arc back down; the spin is up
                    // to 540 degrees per second about a random axis.
                    if (smk != null) { smk.gravity = 18f; smk.spin = UnityEngine.Random.onUnitSphere * 540f; }
                }

                // A scorch mark on the ground, a light flicker and a small camera shake.
                MC_Feel.Scar(gnd, radius * 0.6f, hot ? MC_Element.Fire : MC_Element.Cold);
                MC_Feel.Flicker(at + Vector3.up, heat, false, 0.5f, radius * 4f);
                // Radius 4 gives a shake of 0.2; the clamp keeps small blasts felt and large ones
                // bounded.
                MC_CamShake.Shake(Mathf.Clamp(radius * 0.05f, 0.06f, 0.45f), 0.30f);
                return true;
            }
            catch (Exception exc) { MC_Debug.Caught("tabs explosion", exc); return false; }
        }

        /// <summary>One solid shape that pops out and scales to nothing. The pop is a
        /// fast ease-out that overshoots a little and lands on full size over the first
        /// popFrac of its life, then a cubic collapse to zero over the rest.</summary>
        private static TabsPuff Puff(Vector3 pos, Vector3 vel, Color from, Color to, float size, float life,
                                     float delay, bool glowing, float popFrac, bool chunk = false)
        {
            Build();
            var go = new GameObject(chunk ? "MC_TabsChunk" : "MC_TabsPuff");
            go.transform.SetPositionAndRotation(pos, UnityEngine.Random.rotation);    // a random orientation for every shape
            // Scale stays zero through any delay until the first LateUpdate after it, so nothing
            // shows at full size before the pop.
            go.transform.localScale = Vector3.zero;                                    // born hidden -- no flash at 0,0,0
            go.AddComponent<MeshFilter>().sharedMesh = chunk ? cube : ball;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = glowing ? glow : solid;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            var puff = go.AddComponent<TabsPuff>();
            puff.vel = vel; puff.colourStart = from; puff.colourEnd = to;
            // A minimum life keeps age/life from dividing by zero or ending on the first frame.
            puff.size = size; puff.life = Mathf.Max(0.05f, life); puff.delay = delay;
            // The lower bound keeps u/popFrac finite; the upper bound leaves at least half of the
            // life for the collapse and keeps 1 - popFrac nonzero.
            puff.glowing = glowing; puff.popFrac = Mathf.Clamp(popFrac, 0.01f, 0.5f);
            MC_FxBudget.Track(go);
            return puff;
        }

        //  ------------------------------------------------------------ slash

        /// <summary>A crescent slash through the ATTACK'S OWN sector: same arc, same
        /// forward, as the attack's hitbox. The crescent lies in the plane given by
        /// normal, is centred on forward and spans degrees; its band hangs inward from
        /// the radius, and its thickness is an input.</summary>
        public static bool Slash(Vector3 centre, Vector3 forward, Vector3 normal, float radius,
                                 float degrees, Color colour, float life, float thickness)
        {
            if (!On) return false;
            //                                                  FAILURE-MODE: caught inside, no effect that frame.
            try
            {
                Build();
                normal = normal.sqrMagnitude > 0.0001f ? normal.normalized : Vector3.up;
                Vector3 fwd = Vector3.ProjectOnPlane(forward, normal);
                // A forward parallel to the normal has no direction in the slash plane; nothing is
                // created for it.
                if (fwd.sqrMagnitude < 0.0001f) return false;

                // The object is created only after both checks, so a rejected slash leaves nothing
                // behind.
                var go = new GameObject("MC_TabsSlash") { transform = { position = centre } };
                go.AddComponent<MeshFilter>();                  // mesh is built by the component
                var mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = sheet;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;

                var slash = go.AddComponent<TabsSlash>();
                float r = Mathf.Clamp(radius, 0.2f, 4f);
                slash.forward = fwd.normalized;
                // Normal and forward are unit and perpendicular here, so side is unit too;
                // positive angles in the sweep turn toward it.
                slash.side = Vector3.Cross(normal, slash.forward).normalized;
                slash.radius = r;
                // The upper bound keeps the crescent from closing into a full ring.
                slash.degrees = Mathf.Clamp(degrees, 20f, 340f);
                // Example: radius 2 and thickness 0.1 give max(0.1, 0.44) = 0.44. The radius floor
                // of 0.2 keeps r*0.6 at or above 0.12, so the clamp range is never inverted.
                slash.width = Mathf.Clamp(Mathf.Max(thickness, r * 0.22f), 0.12f, r * 0.6f);
                slash.tint = colour;
                slash.life = Mathf.Clamp(life, 0.2f, 0.6f);
                // Sampled once at spawn, 5 cm above the ground; the slash does not follow terrain
                // as it plays.
                slash.floor = MC_PFx.Ground(centre).y + 0.05f;
                MC_FxBudget.Track(go);                                      // counts toward the particle cap
                return true;
            }
            catch (Exception exc) { MC_Debug.Caught("tabs slash", exc); return false; }
        }

        //  ------------------------------------------------------------ build

        private static void Build()
        {
            // Only ball and solid are checked; cube, glow and sheet are always built in the same
            // pass.
            if (ball != null && solid != null) return;
            ball = FlatIco();
            cube = FlatCube();

            // "Standard", so the low-poly shapes are lit -- flat facets. NOT vertex-
            // coloured, so the tint comes from _Color and the _EmissionColor set
            // per object through a property block.
            Shader opaque = Shader.Find("Standard");
            solid = new Material(opaque);
            solid.SetFloat("_Glossiness", 0.05f);
            solid.SetFloat("_Metallic", 0f);
            glow = new Material(opaque);
            glow.SetFloat("_Glossiness", 0.05f);
            glow.SetFloat("_Metallic", 0f);
            // The keyword is needed for the Standard shader to draw the per-object _EmissionColor.
            glow.EnableKeyword("_EMISSION");
            glow.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;

            // Translucent sheet, TWO-SIDED and vertex-coloured. Sprites/Default is in
            // every Unity build.
            sheet = new Material(MC_FxPlus.FindShader("Sprites/Default"));
            // The sheet is drawn after the regular transparent queue.
            sheet.renderQueue = 3100; // drawn after the regular transparent queue
        }

        /// <summary>A FLAT-SHADED icosphere: 80 triangles sharing nothing, one normal
        /// per face. Smooth normals over 42 vertices read as a football at these sizes.</summary>
        private static Mesh FlatIco()
        {
            // Golden ratio: the twelve points below are the corners of an icosahedron.
            float p = (1f + Mathf.Sqrt(5f)) / 2f;
            var v = new List<Vector3>
            {
                new Vector3(-1,p,0),new Vector3(1,p,0),new Vector3(-1,-p,0),new Vector3(1,-p,0),
                new Vector3(0,-1,p),new Vector3(0,1,p),new Vector3(0,-1,-p),new Vector3(0,1,-p),
                new Vector3(p,0,-1),new Vector3(p,0,1),new Vector3(-p,0,-1),new Vector3(-p,0,1),
            };
            // Twenty faces, three indices each.
            int[] f = {
                0,11,5, 0,5,1, 0,1,7, 0,7,10, 0,10,11,
                1,5,9, 5,11,4, 11,10,2, 10,7,6, 7,1,8,
                3,9,4, 3,4,2, 3,2,6, 3,6,8, 3,8,9,
                4,9,5, 2,4,11, 6,2,10, 8,6,7, 9,8,1,
            };
            // Subdivide ONCE (80 faces): at these sizes the icosphere reads as a round
            // BALL rather than an obvious rock, at 80 faces and 240 verts -- still cheap.
            var tris = new List<Vector3>();   // unit sphere, one normal per face, ready to scale
            for (int i = 0; i < f.Length; i += 3)
            {
                // Each face becomes four, with midpoints pushed back onto the unit sphere: 20 * 4
                // = 80 triangles, 240 vertices.
                Vector3 a = v[f[i]].normalized, b = v[f[i + 1]].normalized, c = v[f[i + 2]].normalized;
                Vector3 ab = ((a + b) * 0.5f).normalized, bc = ((b + c) * 0.5f).normalized, ca = ((c + a) * 0.5f).normalized;
                tris.Add(a); tris.Add(ab); tris.Add(ca);
                tris.Add(b); tris.Add(bc); tris.Add(ab);
                tris.Add(c); tris.Add(ca); tris.Add(bc);
                tris.Add(ab); tris.Add(bc); tris.Add(ca);
            }
            // Scale 0.5 turns the unit sphere into a unit-diameter ball, so size in TabsPuff is
            // the diameter.
            return FlatMesh("MC_TabsBall", tris, 0.5f);
        }

        private static Mesh FlatCube()
        {
            Vector3[] p = {
                new Vector3(-1,-1,-1), new Vector3(1,-1,-1), new Vector3(1,1,-1), new Vector3(-1,1,-1),
                new Vector3(-1,-1,1), new Vector3(1,-1,1), new Vector3(1,1,1), new Vector3(-1,1,1),
            };
            // Six quads, four corners each; each becomes two triangles, 36 vertices in all; the ±1
            // box scaled by 0.5 is a unit box.
            int[] f = { 0,3,2,1, 4,5,6,7, 0,1,5,4, 3,7,6,2, 0,4,7,3, 1,2,6,5 };
            var tris = new List<Vector3>();
            for (int i = 0; i < f.Length; i += 4)
            {
                tris.Add(p[f[i]]); tris.Add(p[f[i + 1]]); tris.Add(p[f[i + 2]]);
                tris.Add(p[f[i]]); tris.Add(p[f[i + 2]]); tris.Add(p[f[i + 3]]);
            }
            return FlatMesh("MC_TabsChunk", tris, 0.5f);
        }

        /// <summary>Every three points are one triangle; each gets its OWN three
        /// vertices and its face normal, so nothing blends into its neighbour.</summary>
        private static Mesh FlatMesh(string name, List<Vector3> tris, float scale)
        {
            var verts = new Vector3[tris.Count];
            var norms = new Vector3[tris.Count];
            var ind = new int[tris.Count];
            for (int i = 0; i < tris.Count; i += 3)
            {
                Vector3 a = tris[i] * scale, b = tris[i + 1] * scale, c = tris[i + 2] * scale;
                Vector3 n = Vector3.Cross(b - a, c - a).normalized;
                // The winding is flipped whenever the face normal points toward the origin; this
                // holds only because both meshes are convex and centred on the origin.
                if (Vector3.Dot(n, a + b + c) < 0f) { var t = b; b = c; c = t; n = -n; }  // outward
                verts[i] = a; verts[i + 1] = b; verts[i + 2] = c;
                norms[i] = norms[i + 1] = norms[i + 2] = n;
                ind[i] = i; ind[i + 1] = i + 1; ind[i + 2] = i + 2;
            }
            var m = new Mesh { name = name };
            m.vertices = verts; m.normals = norms; m.triangles = ind;
            m.RecalculateBounds();
            return m;
        }
    }

    /// <summary>Pops a solid shape out, moves it, and scales it to nothing while its
    /// colour burns from start to end. Paused whenever the effects are frozen for its
    /// owner, using its own clock rather than the game clock.</summary>
    public class TabsPuff : MonoBehaviour
    {
        public Vector3 vel;
        public Color colourStart, colourEnd;
        public float size, life, delay, popFrac = 0.15f;
        public bool glowing;
        public float drag;              // per-second damping on the outward push
        public float rise;              // upward acceleration, m/s2
        public float gravity;           // downward acceleration, m/s2
        public Vector3 spin;            // tumble rate, degrees per second

        // The owner at spawn time, used to pause the effect while it is frozen.
        [NonSerialized] public DataHandler owner = MC_KitRunner.Owner;

        private float age;
        private Renderer rend;
        private MaterialPropertyBlock mpb;

        private void Awake()
        {
            rend = GetComponent<Renderer>();
            mpb = new MaterialPropertyBlock();
        }

        private void LateUpdate()
        {
            // The freeze check runs before any clock advances, so a frozen shape neither ages,
            // moves nor counts down its delay.
            if (MC_Hooks.FxFrozen != null && MC_Hooks.FxFrozen.Invoke(owner, transform.position, null)) return;
            // Delta time is at least a quarter of the unscaled delta, so with the time scale at or
            // near zero the shape still ages and is eventually destroyed instead of hanging in the
            // scene.
            float dt = Mathf.Max(Time.deltaTime, Time.unscaledDeltaTime * 0.25f);
            // The delay counts down before age starts, so the life is measured from the end of the
            // delay.
            if (delay > 0f) { delay -= dt; return; }          // stay hidden: scale 0 until its beat
            age += dt;
            float u = age / life;
            if (u >= 1f) { Destroy(gameObject); return; }

            // PUSH then STOP: v' = v * (1 - drag*dt), so the shape slows down
            // instead of coasting its whole life away.
            vel *= Mathf.Max(0f, 1f - drag * dt);
            vel += Vector3.up * (rise - gravity) * dt;        // embers fall, smoke rises
            transform.position += vel * dt;
            if (spin != Vector3.zero) transform.Rotate(spin * dt, Space.Self);

            float scale;
            // At half of popFrac the scale is sin(0.31*PI)/sin(0.62*PI), about 0.89; it peaks near
            // 1.075 at about 0.81 of popFrac and is exactly 1 at popFrac, so the collapse starts
            // without a jump.
            if (u < popFrac)
            {
                // Pop: ease-OUT along a sine that overshoots to ~1.07 and lands on 1.
                scale = Mathf.Sin(u / popFrac * Mathf.PI * 0.62f) / Mathf.Sin(Mathf.PI * 0.62f);
            }
            else
            {
                // Collapse: a cubic tail, hard to zero.
                float t = (u - popFrac) / (1f - popFrac);
                // Halfway through the collapse the scale is still 0.875; most of the shrink
                // happens near the end.
                scale = 1f - t * t * t;
            }
            transform.localScale = Vector3.one * size * Mathf.Max(0f, scale);

            // Colour burns along a sqrt curve from start to end.
            Color c = Color.Lerp(colourStart, colourEnd, Mathf.Sqrt(u));
            // The block is read back first so values set by anything else on this renderer
            // survive; only _Color and, when glowing, _EmissionColor are overwritten.
            rend.GetPropertyBlock(mpb);
            mpb.SetColor("_Color", c);
            // Emission runs from 1.6 times the colour down to 0.4, so the cores are brightest at
            // birth.
            if (glowing) mpb.SetColor("_EmissionColor", c * Mathf.Lerp(1.6f, 0.4f, u));
            rend.SetPropertyBlock(mpb);
        }
    }

    /// <summary>The crescent slash: a RING of points across the sector at the radius,
    /// with a band hanging inward from it whose THICKNESS follows width, so a wide
    /// sweep is a band and a thrust is a lance rather than one scar. Both ends taper
    /// to a point and the middle is fattest. It is ONE vertex-coloured sheet: white
    /// along the outer edge, tinted along the inner edge.</summary>
    public class TabsSlash : MonoBehaviour
    {
        public Vector3 forward;     // the direction the crescent is centred on
        public Vector3 side;        // in the slash plane, perpendicular to forward
        public float radius;        // outer radius of the sweep, m
        public float degrees;       // the arc of the sweep
        public float width;         // how fat the crescent is, m
        public Color tint;
        public float life;
        public float floor;         // never sink through the terrain

        /// <summary>
        /// 28 segments give 29 points, two vertices each: 58 vertices and 168 triangle indices.
        /// </summary>
        private const int Segments = 28;
        private const float SweepTime = 0.06f;   // time for the sector to reveal across its arc

        [NonSerialized] public DataHandler owner = MC_KitRunner.Owner;

        private float age;
        private Mesh mesh;
        // Preallocated per-vertex buffers: LateUpdate rewrites these in place and
        // assigns, instead of allocating a fresh Vector3[] and Color[] every frame.
        // 2 verts per point, 29 points -> 58 vertices.
        private readonly Vector3[] verts = new Vector3[(Segments + 1) * 2];
        private readonly Color[] cols = new Color[(Segments + 1) * 2];

        private void Awake()
        {
            mesh = new Mesh { name = "MC_TabsSlash" };
            mesh.MarkDynamic();          // rewritten every frame
            // Two triangles per segment join point i's pair of vertices to point i+1's.
            var tris = new int[Segments * 6];
            for (int i = 0; i < Segments; i++)
            {
                int a = i * 2;
                tris[i * 6] = a; tris[i * 6 + 1] = a + 1; tris[i * 6 + 2] = a + 2;
                tris[i * 6 + 3] = a + 2; tris[i * 6 + 4] = a + 1; tris[i * 6 + 5] = a + 3;
            }
            // Vertices go in before triangles so the indices are valid; every vertex is still at
            // zero, so nothing shows until the first LateUpdate.
            mesh.vertices = verts; mesh.colors = cols; mesh.triangles = tris;
            GetComponent<MeshFilter>().sharedMesh = mesh;
        }

        private void LateUpdate()
        {
            if (MC_Hooks.FxFrozen != null && MC_Hooks.FxFrozen.Invoke(owner, transform.position, null)) return;
            age += Mathf.Max(Time.deltaTime, Time.unscaledDeltaTime * 0.25f);
            float u = age / life;
            if (u >= 1f) { Destroy(gameObject); return; }

            // Two phases: first the sector SNAPS in across its arc; after that the
            // trailing end is eaten away and the rest thins and fades.
            float reveal = Mathf.Clamp01(age / SweepTime);
            // The tail starts eating in at 35% of the life: at u 0.675, head is 0.5, thickness 0.7
            // and fade 0.75.
            float head = Mathf.Clamp01((u - 0.35f) / 0.65f);
            float thick = 1f - head * 0.6f;                       // the last of the swing trails off thin
            float fade = 1f - head * head;

            Vector3 c0 = transform.position;
            for (int i = 0; i <= Segments; i++)
            {
                // A point shows once reveal has passed t and while head is still behind it; at age
                // 0.03 reveal is 0.5, so the far half is still hidden.
                float t = i / (float)Segments;
                // Visible only between the already-revealed front and the consumed
                // tail, with a one-segment soft edge on each side.
                float played = Mathf.Clamp01((reveal - t) * Segments) * Mathf.Clamp01((t - head) * Segments);
                float a = (t - 0.5f) * degrees * Mathf.Deg2Rad;   // -half .. +half
                Vector3 dir = forward * Mathf.Cos(a) + side * Mathf.Sin(a);   // unit sector ring
                // The band hangs inward from the radius; its thickness is width,
                // tapered so the ends come to points and the middle is fattest.
                float dist = width * thick * Mathf.Pow(Mathf.Sin(Mathf.PI * t), 0.7f)
                             * (0.85f + 0.3f * t) * played;       // ends taper, middle fat; a bit thicker toward the end
                // The point named inner sits on the radius; outer sits dist inward, never closer
                // than 0.02 to the centre.
                Vector3 inner = c0 + dir * radius, outer = c0 + dir * Mathf.Max(0.02f, radius - dist);
                inner.y = Mathf.Max(inner.y, floor); outer.y = Mathf.Max(outer.y, floor);
                // Vertices are stored relative to the object's position; the object is created
                // with identity rotation and scale and nothing shown changes them.
                verts[i * 2] = inner - c0; verts[i * 2 + 1] = outer - c0;
                // TWO colours per point: the radius edge stays white and the inner
                // edge takes the element colour -- a white-hot rim into a coloured sweep.
                cols[i * 2] = new Color(1f, 1f, 1f, 0.95f * fade * played);
                Color edge = Color.Lerp(tint, Color.white, 0.25f);
                edge.a = 0.75f * fade * played;
                cols[i * 2 + 1] = edge;
            }
            mesh.vertices = verts;
            mesh.colors = cols;
            mesh.RecalculateBounds();
        }

        private void OnDestroy()
        {
            // Each slash builds its own mesh, so it is destroyed with the object; otherwise every
            // slash would leave a mesh behind.
            if (mesh != null) Destroy(mesh);
        }
    }
}
