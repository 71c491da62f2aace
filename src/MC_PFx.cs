using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Landfall.TABS;

namespace GarneNo
{
    /// <summary>
    /// Small helpers for projectile behaviours.
    /// </summary>
    public static class MC_PFx
    {
        /// <summary>Every living unit in the arena.</summary>
        static readonly List<DataHandler> units = MC_BattleReset.Track(new List<DataHandler>());
        /// <summary>How many times each UC++ projectile behaviour has run since the last report.</summary>
        static readonly Dictionary<string, int> activity = new Dictionary<string, int>();
        /// <summary>
        /// Zero means no report is pending. Note and ReportActivity both rely on that.
        /// </summary>
        static float nextReport;
        public static void Note(string what)
        {
            MC_ShootingRange.Noted(what);
            // TryGetValue leaves c at 0 for a new key, so a behaviour's first note counts as 1.
            int c; activity.TryGetValue(what, out c); activity[what] = c + 1;
            // A pending report is not pushed back by later notes. For example, a first note at 100
            // s makes the report due at 104 s, and notes at 101 s or 103 s keep it there. It is
            // rescheduled only when none is pending or the stored time lies more than 10 s ahead.
            if (nextReport == 0f || UnityEngine.Time.unscaledTime < nextReport - 10f) nextReport = UnityEngine.Time.unscaledTime + 4f;
        }
        /// <summary>Logs what ran, a few seconds after the first behaviour noted since the last report.</summary>
        public static void ReportActivity()
        {
            // Nothing is logged until the due time, or when nothing was noted.
            if (activity.Count == 0 || UnityEngine.Time.unscaledTime < nextReport) return;
            var bits = new List<string>();
            foreach (KeyValuePair<string, int> kv in activity) bits.Add(kv.Key + " x" + kv.Value);
            // Clearing the counts and zeroing nextReport lets the next Note start a fresh
            // four-second window.
            activity.Clear(); nextReport = 0f;
            MC_Log.Info("UC++ projectile behaviours: " + String.Join(", ", bits.ToArray()));
        }
        static float nextRefresh;

        /// <summary>Living units, in the order the game has them in.
        /// Not refreshed more than four times a second, so that busy projectiles don't repeat the search for every shot.</summary>
        public static List<DataHandler> Units()
        {
            // Also refreshes when the clock has gone back, as after a scene load.
            if (UnityEngine.Time.time >= nextRefresh || UnityEngine.Time.time < nextRefresh - 1f)
            {
                // For example, a refresh at 10.0 s holds the list until 10.25 s. A time of 9.0 s
                // after a scene load is below 10.25 − 1, so it refreshes at once.
                nextRefresh = UnityEngine.Time.time + 0.25f;
                // The list is cleared in place. Every caller holds this same object, so its
                // contents change under them at the next refresh.
                units.Clear();
                if (MC_UnitRegistry.Tracking) MC_UnitRegistry.FillData(units);
                else units.AddRange(UnityEngine.Object.FindObjectsOfType<DataHandler>());
            }
            // The same list is returned each time and is not checked with Alive here. Units may
            // have died since the last refresh.
            return units;
        }

        /// <summary>Units that still count as alive until the given time while their own kit runs, though the game has marked them dead.</summary>
        public static readonly Dictionary<DataHandler, float> DyingCast = MC_BattleReset.Track(new Dictionary<DataHandler, float>());

        /// <summary>Whether a unit is alive, ignoring the brief window in which the game's own kit animation has flagged it as collapsed.</summary>
        public static bool Alive(DataHandler d)
        {
            // A unit without a main rig never counts as alive.
            if (d == null || d.mainRig == null) return false;
            // A unit marked Dead counts as alive only while its own kit is running and its
            // DyingCast time has not passed. The Count check skips the lookup when nothing is
            // listed.
            if (!d.Dead) return true;
            return DyingCast.Count > 0
                && MC_KitRunner.Owner == d
                && DyingCast.TryGetValue(d, out float until)
                && UnityEngine.Time.time < until;
        }

        /// <summary>The team of the shooter, if there is one.</summary>
        public static bool TryTeam(UnityEngine.GameObject projectile, out Team team)
        {
            TeamHolder th = projectile != null ? projectile.GetComponent<TeamHolder>() : null;
            // Team.Red is only a placeholder when there is no TeamHolder, so the return value must
            // be checked before using team.
            team = th != null ? th.team : Team.Red;
            return th != null;
        }

        /// <summary>The unit that fired this projectile, if any.</summary>
        public static Unit Shooter(UnityEngine.GameObject projectile)
        {
            TeamHolder th = projectile != null ? projectile.GetComponent<TeamHolder>() : null;
            if (th == null || th.spawner == null) return null;
            // The search starts at the spawner's root, so a spawner that is a child of the unit
            // still finds the Unit.
            return th.spawner.transform.root.GetComponentInChildren<Unit>();
        }

        /// <summary>Damages a unit, marking the damage as coming from Powers when no ability is set.</summary>
        public static void Damage(DataHandler target, float amount, UnityEngine.Vector3 direction, Unit by)
        {
            // A dead target, a missing health handler, or a zero or negative amount does nothing.
            if (!Alive(target) || target.healthHandler == null || amount <= 0f) return;
            // The label is set only when none is set, and only the label set here is cleared, so
            // an outer caller's ability survives. The finally block clears it even if TakeDamage
            // throws.
            bool set = MC_CombatHooks.CurrentAbility == null;
            if (set) MC_CombatHooks.CurrentAbility = "Powers";
            try { target.healthHandler.TakeDamage(amount, direction, by, default(DamageType)); }
            finally { if (set) MC_CombatHooks.CurrentAbility = null; }
        }

        /// <summary>Heals a unit.</summary>
        public static void Heal(DataHandler target, float amount)
        {
            if (!Alive(target) || amount <= 0f) return;
            // A maxHealth of zero or below is treated as no cap. For example, health 80, max 100,
            // heal 50 gives 100.
            float max = target.maxHealth > 0f ? target.maxHealth : float.MaxValue;
            target.health = UnityEngine.Mathf.Min(max, target.health + amount);
        }

        /// <summary>Shoves a unit.</summary>
        public static void Push(DataHandler target, UnityEngine.Vector3 acceleration)
        {
            if (!Alive(target) || target.allRigs == null || target.allRigs.AllRigs == null) return;
            // ForceMode.Acceleration ignores mass, so every rigidbody of the unit gets the same
            // acceleration and the body moves as one.
            acceleration = acceleration * MC_FxLease.FrameShare();
            foreach (UnityEngine.Rigidbody rb in target.allRigs.AllRigs)
                if (rb != null) rb.AddForce(acceleration, UnityEngine.ForceMode.Acceleration);
        }

        /// <summary>Applies a unit effect.</summary>
        public static void ApplyEffect(UnitEffectBase prefab, DataHandler target, Unit by)
        {
            if (prefab == null || !Alive(target)) return;
            UnityEngine.GameObject go = target.transform.root.gameObject;
            UnitEffectBase existing = UnitEffectBase.AddEffectToTarget(go, prefab);
            // A non-null result is pinged, and no second instance is made.
            if (existing != null) { existing.Ping(); return; }
            UnitEffectBase e = UnityEngine.Object.Instantiate(prefab, go.transform);
            e.transform.position = go.transform.position;
            TeamHolder th = e.gameObject.AddComponent<TeamHolder>();
            // Without a shooter, the added TeamHolder keeps its default team and has no spawner.
            if (by != null) { th.team = by.Team; th.spawner = by.gameObject; }
            e.DoEffect();
        }

        /// <summary>
        /// This is null when ProjectileHit has no private unitsHit field, and ClearUnitsHit then
        /// does nothing.
        /// </summary>
        static readonly System.Reflection.FieldInfo UnitsHitField =
            typeof(ProjectileHit).GetField("unitsHit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        /// <summary>Clears the record of what this projectile has already hit, so that it can hit the same unit again.</summary>
        public static void ClearUnitsHit(ProjectileHit hit)
        {
            if (hit == null || UnitsHitField == null) return;
            // The list is cleared through IList, so the element type doesn't matter.
            System.Collections.IList list = UnitsHitField.GetValue(hit) as System.Collections.IList;
            if (list != null) list.Clear();
        }

        /// <summary>Removes a projectile, returning it to its pool when there is one.</summary>
        public static void Kill(UnityEngine.GameObject projectile)
        {
            if (projectile == null) return;
            ProjectileHit hit = projectile.GetComponent<ProjectileHit>();
            // done is set before any release, so even a pooled projectile stops hitting. The
            // return keeps a released projectile from also being destroyed.
            if (hit != null) { hit.done = true; if (hit.IsManagedByPool && hit.ReleaseSelf != null) { hit.ReleaseSelf(); return; } }
            PooledProjectile pool = projectile.GetComponent<PooledProjectile>();
            if (pool != null && pool.IsManagedByPool && pool.ReleaseSelf != null) { pool.ReleaseSelf(); return; }
            UnityEngine.Object.Destroy(projectile);
        }

        /// <summary>Spawns an effect prefab and labels it as belonging to the same team as the source.</summary>
        public static UnityEngine.GameObject SpawnFx(UnityEngine.GameObject template, UnityEngine.Vector3 position,
                                                     UnityEngine.Quaternion rotation, UnityEngine.GameObject source, float scale = 1f)
        {
            if (template == null) return null;
            UnityEngine.GameObject fx = UnityEngine.Object.Instantiate(template, position, rotation);
            // scale multiplies the template's own scale rather than replacing it.
            fx.transform.localScale = fx.transform.localScale * scale;
            TeamHolder src = source != null ? source.GetComponent<TeamHolder>() : null;
            if (src != null)
            {
                TeamHolder th = fx.GetComponent<TeamHolder>();
                if (th == null) th = fx.AddComponent<TeamHolder>();
                // Without a TeamHolder on the source, the effect keeps whatever team data the
                // template carries.
                th.team = src.team; th.spawner = src.spawner;
            }
            return fx;
        }

        /// <summary>The ground surface under a point, falling back to the point itself.</summary>
        public static UnityEngine.Vector3 Ground(UnityEngine.Vector3 point)
        {
            // With no "Map" layer the mask is 0, and the point is returned unchanged.
            int map = UnityEngine.LayerMask.GetMask("Map");
            UnityEngine.RaycastHit hit;
            // The ray starts 2 m above the point and reaches 28 m below it. Ground outside that
            // span falls back to the point.
            if (map != 0 && UnityEngine.Physics.Raycast(point + UnityEngine.Vector3.up * 2f, UnityEngine.Vector3.down, out hit, 30f, map))
                return hit.point + UnityEngine.Vector3.up * 0.05f;
            return point;
        }

        /// <summary>A colour from RGB values, each 0 to 1.</summary>
        public static Color ToColor(Vector3 rgb, float alpha = 1f)
        {
            return new Color(UnityEngine.Mathf.Clamp01(rgb.x), UnityEngine.Mathf.Clamp01(rgb.y),
                             UnityEngine.Mathf.Clamp01(rgb.z), alpha);
        }

        /// <summary>The material for lines, made once.</summary>
        static UnityEngine.Material lineMaterial;

        /// <summary>A Sprites/Default material, or the weapon trail material when that shader is missing.</summary>
        static UnityEngine.Material LineMaterial()
        {
            if (lineMaterial == null)
            {
                UnityEngine.Shader s = UnityEngine.Shader.Find("Sprites/Default");
                lineMaterial = s != null ? new UnityEngine.Material(s) : GarneNo.MC_WeaponFx.TrailMaterial();
            }
            return lineMaterial;
        }

        /// <summary>Creates a line renderer in one colour.</summary>
        public static LineRenderer NewLine(string name, Color colour, float width, int points, bool loop)
        {
            UnityEngine.GameObject go = new UnityEngine.GameObject(name);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            // A loop lies flat on the ground rather than facing the camera.
            if (loop) { go.transform.rotation = UnityEngine.Quaternion.Euler(90f, 0f, 0f); lr.alignment = UnityEngine.LineAlignment.TransformZ; }
            lr.sharedMaterial = MC_FxPlus.Mat(MC_FxPlus.SoftLine, MC_FxPlus.Bright(colour));
            lr.textureMode = UnityEngine.LineTextureMode.Stretch;
            lr.useWorldSpace = true;
            lr.loop = loop;
            lr.positionCount = points;
            // For example, a width of 0.2 draws 0.3 wide.
            lr.widthMultiplier = width * 1.5f;
            lr.startColor = colour;
            lr.endColor = colour;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            // Rounded end caps with few vertices.
            lr.numCapVertices = 2;
            return lr;
        }

        /// <summary>The material shared by discs: the first particle shader found, made once.</summary>
        static UnityEngine.Material DiscMaterial()
        {
            if (discMaterial == null)
            {
                UnityEngine.Shader shader = null;
                // The names are tried in order, and the first shader found wins.
                foreach (string n in new[] { "Legacy Shaders/Particles/Alpha Blended", "Particles/Alpha Blended", "Sprites/Default", "Particles/Standard Unlit" })
                {
                    shader = UnityEngine.Shader.Find(n);
                    if (shader != null) break;
                }
                discMaterial = shader != null ? new UnityEngine.Material(shader) : new UnityEngine.Material(LineMaterial());
                // 3000 is Unity's Transparent queue, so discs draw with transparent geometry.
                discMaterial.renderQueue = 3000;
                // This runs only when the material is first made, so it logs once.
                MC_Log.Info("UC++ fx: ground disc shader " + discMaterial.shader.name + ", line shader " + LineMaterial().shader.name);
            }
            return discMaterial;
        }

        static UnityEngine.Material discMaterial;

        /// <summary>One shared disc mesh: built once, used by every disc.</summary>
        static UnityEngine.Mesh discMesh;

        /// <summary>A circular disc, tinted by colour. The centre vertex is fainter than the rim, so the disc fills towards its edge.</summary>
        public static UnityEngine.MeshRenderer NewDisc(string name, Color colour)
        {
            if (discMesh == null)
            {
                // Vertex 0 is the centre, and vertices 1 to 48 form the rim of a unit circle.
                const int n = 48;
                Vector3[] verts = new Vector3[n + 1];
                Color[] cols = new Color[n + 1];
                int[] tris = new int[n * 3];
                verts[0] = Vector3.zero; cols[0] = new Color(1f, 1f, 1f, 0.35f);
                for (int i = 0; i < n; i++)
                {
                    float a = i / (float)n * (float)System.Math.PI * 2f;
                    verts[i + 1] = new Vector3(UnityEngine.Mathf.Cos(a), 0f, UnityEngine.Mathf.Sin(a));
                    cols[i + 1] = UnityEngine.Color.white;
                    // Each triangle is centre, next rim vertex, this rim vertex, so the faces
                    // point up. The modulo wraps the last triangle back to vertex 1.
                    tris[i * 3] = 0; tris[i * 3 + 1] = ((i + 1) % n) + 1; tris[i * 3 + 2] = i + 1;
                }
                discMesh = new UnityEngine.Mesh();
                // The mesh is shared by every disc, so changing it changes them all.
                discMesh.name = "MC_Disc"; discMesh.vertices = verts; discMesh.colors = cols; discMesh.triangles = tris;
                discMesh.RecalculateBounds();
            }
            UnityEngine.GameObject go = new UnityEngine.GameObject(name);
            go.AddComponent<UnityEngine.MeshFilter>().sharedMesh = discMesh;
            UnityEngine.MeshRenderer r = go.AddComponent<UnityEngine.MeshRenderer>();
            // Its own copy, tinted, so that discs don't share one colour.
            r.material = MC_OwnedMaterial.On(go, new UnityEngine.Material(DiscMaterial()));
            SetMaterialColour(r.material, colour);
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return r;
        }

        /// <summary>Places a disc flat on the ground.</summary>
        public static void SetDisc(UnityEngine.MeshRenderer disc, Vector3 centre, float radius, Color colour)
        {
            // This is 0.02 m above the centre, on top of the 0.05 m lift that Ground adds.
            disc.transform.position = centre + UnityEngine.Vector3.up * 0.02f;
            // The mesh has radius 1, so the x and z scale equal the radius in metres.
            disc.transform.localScale = new UnityEngine.Vector3(radius, 1f, radius);
            SetMaterialColour(disc.material, colour);
        }

        /// <summary>The particle shader's tint is brighter than its colour suggests, so it gets half the colour.</summary>
        static void SetMaterialColour(UnityEngine.Material m, Color c)
        {
            UnityEngine.Material material = m;
            // For example, (1, 0.6, 0.2, 0.8) becomes (0.5, 0.3, 0.1, 0.8). Alpha is kept.
            if (material.HasProperty("_TintColor")) material.SetColor("_TintColor", new Color(c.r * 0.5f, c.g * 0.5f, c.b * 0.5f, c.a));
            else material.color = c;
        }

        /// <summary>Points a ring lying flat at a centre. spin turns where the first vertex starts.</summary>
        public static void SetRing(LineRenderer lr, Vector3 centre, float radius, float spin = 0f)
        {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                // Dividing by n rather than n − 1 keeps the last point from repeating the first,
                // which matters because the ring is drawn as a loop. With 48 points the step is
                // 7.5°.
                float a = spin + (i / (float)n) * (float)Math.PI * 2f;
                lr.SetPosition(i, centre + new Vector3(UnityEngine.Mathf.Cos(a), 0f, UnityEngine.Mathf.Sin(a)) * radius);
            }
        }

        /// <summary>Sets the one colour used along a line.</summary>
        public static void SetColour(LineRenderer lr, Color c) { lr.startColor = c; lr.endColor = c; }

        /// <summary>Draws a jagged bolt that fades out.</summary>
        public static void Bolt(Vector3 from, Vector3 to, Color colour, float width, float life)
        {
            // The budget is checked before anything is created.
            if (!MC_FxBudget.Allow()) return;
            // 11 points, indexed 0 to 10 in the loop below.
            LineRenderer lr = NewLine("MC_Bolt", colour, width, 11, false);
            MC_FxBudget.Track(lr.gameObject);
            Vector3 along = to - from;
            Vector3 side = Vector3.Cross(along, UnityEngine.Vector3.up).normalized;
            // For a vertical bolt the cross product with up is zero, so a fixed side axis is used.
            if (side.sqrMagnitude < 0.01f) side = UnityEngine.Vector3.right;
            Vector3 up = Vector3.Cross(side, along).normalized;
            // For example, a 5 m bolt jitters by up to 0.4 m. Short bolts keep at least 0.1 m and
            // long ones at most 0.8 m.
            float jag = UnityEngine.Mathf.Clamp(along.magnitude * 0.08f, 0.1f, 0.8f);
            for (int i = 0; i <= 10; i++)
            {
                float t = i / 10f;
                Vector3 p = from + along * t;
                // Both end points stay exact, so the bolt meets from and to.
                if (i > 0 && i < 10)
                    p += side * UnityEngine.Random.Range(-jag, jag) + up * UnityEngine.Random.Range(-jag, jag);
                lr.SetPosition(i, p);
            }
            MC_FadeLine fl = lr.gameObject.AddComponent<MC_FadeLine>();
            fl.Init(life, 0f, 0f, Vector3.zero).flicker = true;
        }

        /// <summary>A ring that expands and fades.</summary>
        public static void Pulse(Vector3 centre, float fromRadius, float toRadius, Color colour, float width, float life)
        {
            if (!MC_FxBudget.Allow()) return;
            // Bright colours are drawn in a hotter shade.
            LineRenderer lr = NewLine("MC_Pulse", MC_FxPlus.Bright(colour) ? MC_FxPlus.Hot(colour, 0.25f) : colour, width, 48, true);
            SetRing(lr, centre, fromRadius);
            MC_FadeLine fl = lr.gameObject.AddComponent<MC_FadeLine>();
            fl.Init(life, fromRadius, toRadius, centre);
            MC_FxBudget.Track(lr.gameObject);
            // A ring that grows a lot also gets a ground shockwave.
            if (toRadius > fromRadius * 1.5f && toRadius >= 1f)
            {
                // The shockwave uses 80% of the ring's alpha and lasts 10% longer than the ring.
                Color ring = colour; ring.a *= 0.8f;
                MC_FxPlus.Shockwave(centre, fromRadius, toRadius, ring, life * 1.1f);
            }
        }
    }
}
