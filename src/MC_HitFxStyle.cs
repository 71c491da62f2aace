using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using TFBGames;
using HarmonyLib;
using UnityEngine;
using GarneNo.Fields;

namespace GarneNo
{
    // UC++ - Effect Keeper: restyles a weapon's hit effect per weapon.
    //
    // MeleeWeaponSpawn.DoEffect is prefixed: if the weapon has been styled, the hit effect
    // is spawned here instead, then recoloured, resized and otherwise adjusted right after
    // the copy is made.
    //
    // The colour can be a tint (multiply) or a replace (hue shift). The hue shift keeps the
    // shading: each colour keeps its brightness and takes the chosen hue and saturation.
    //
    // The style is stored on the weapon's MeleeWeaponSpawn object, so it only applies to
    // hits from that weapon.
    //
    // Errors while styling are only warned about once; a failed style falls back to the
    // plain effect.
    public class MC_HitFxStyle : MonoBehaviour
    {
        // ---- Editor --------------------------------------------------------------------

        public const string Prefix = "MCHitFx:";
        private static bool warned;

        public static void AddGroups(MC_UIGroup hitFx)
        {
            MC_UIGroup colour = hitFx.AddGroup("HitFxColour", "Colour and Brightness", false, true);
            // The order of these options follows the values Style reads: 0 off, 1 tint, 2 replace.
            colour.AddData(UI_FieldType.DROPDOWN, Prefix + "colourMode", "Colour Mode:Off/Tint (multiply)/Replace (hue shift)", AssetType.UNIT, false, true);
            colour.AddData(UI_FieldType.VECTOR3, Prefix + "colour", "Colour R,G,B (0-1)", AssetType.UNIT, false, true);
            colour.AddData(UI_FieldType.FLOAT, Prefix + "brightness", "Brightness x", AssetType.UNIT, false, true);
            colour.AddData(UI_FieldType.FLOAT, Prefix + "alpha", "Opacity x (0-1)", AssetType.UNIT, false, true);

            MC_UIGroup shape = hitFx.AddGroup("HitFxShape", "Size, Lifetime and Particles", false, true);
            shape.AddData(UI_FieldType.FLOAT, Prefix + "lifetime", "Lifetime x (2 = lasts twice as long)", AssetType.UNIT, false, true);
            shape.AddData(UI_FieldType.FLOAT, Prefix + "particles", "Particle Count x", AssetType.UNIT, false, true);
            shape.AddData(UI_FieldType.FLOAT, Prefix + "sizeMin", "Random Size Min x", AssetType.UNIT, false, true);
            shape.AddData(UI_FieldType.FLOAT, Prefix + "sizeMax", "Random Size Max x", AssetType.UNIT, false, true);
            shape.AddData(UI_FieldType.BOOL, Prefix + "randomRoll", "Random Roll (spin around its aim)", AssetType.UNIT, false, true);

            MC_UIGroup spawn = hitFx.AddGroup("HitFxSpawn", "Placement, Chance and Sound", false, true);
            spawn.AddData(UI_FieldType.VECTOR3, Prefix + "offset", "Offset X,Y,Z (world space)", AssetType.UNIT, false, true);
            spawn.AddData(UI_FieldType.FLOAT, Prefix + "chance", "Spawn Chance %", AssetType.UNIT, false, true);
            spawn.AddData(UI_FieldType.INT, Prefix + "maxAlive", "Max Alive At Once (0 = no limit)", AssetType.UNIT, false, true);
            spawn.AddData(UI_FieldType.FLOAT, Prefix + "soundVolume", "Sound Volume x (0 = mute)", AssetType.UNIT, false, true);
        }

        // ---- Inspector hooks -----------------------------------------------------------

        private static FieldInfo FieldOf(string paramName) =>
            typeof(MC_HitFxLook).GetField(paramName.Substring(Prefix.Length), BindingFlags.Public | BindingFlags.Instance);

        private static MC_HitFxStyle Find(GameObject weapon)
        {
            MeleeWeaponSpawn spawn = weapon != null ? weapon.GetComponentInChildren<MeleeWeaponSpawn>(true) : null;
            return spawn != null ? spawn.GetComponent<MC_HitFxStyle>() : null;
        }

        public static object DataFromAsset(string paramName, GameObject weapon)
        {
            FieldInfo field = FieldOf(paramName);
            if (field == null) return null;
            MC_HitFxStyle fx = Find(weapon);
            // A weapon with no style shows the default values in the inspector.
            return field.GetValue(fx != null ? (object)fx.look : (object)Defaults);
        }

        public static bool DataToAsset(string paramName, GameObject weapon, object value)
        {
            FieldInfo field = FieldOf(paramName);
            MeleeWeaponSpawn spawn = weapon != null ? weapon.GetComponentInChildren<MeleeWeaponSpawn>(true) : null;
            if (field == null || spawn == null) return true;
            // A value that cannot be converted is dropped and the field keeps its old value.
            if (!Convert(field.FieldType, value, out object v)) return true;
            MC_HitFxStyle fx = spawn.GetComponent<MC_HitFxStyle>();
            if (fx == null)
            {   // a weapon with none started gets one the moment the author changes something
                // An unstyled weapon stays unstyled while refresh is paused or while the new value
                // equals the default. Setting brightness to 1 on such a weapon adds nothing.
                if (MCCreatorController._instance.PauseRefresh || Same(v, field.GetValue(Defaults))) return true;
                fx = spawn.gameObject.AddComponent<MC_HitFxStyle>();
            }
            field.SetValue(fx.look, v);
            return true;
        }

        private static bool Same(object a, object b)
        {
            // A float counts as the default when it is approximately equal to it.
            if (a is float x && b is float y) return Mathf.Approximately(x, y);
            return object.Equals(a, b);
        }

        private static bool Convert(Type type, object value, out object result)
        {
            result = null;
            try
            {
                if (value is string s) return MC_ValueText.TryParse(type, s, out result);
                if (type == typeof(float)) result = System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
                else if (type == typeof(int)) result = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                else if (type == typeof(bool)) result = System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                else if (type == typeof(Vector3) && value is Vector3) result = value;
                // Any type other than float, int, bool or Vector3 leaves result null and is
                // rejected.
                return result != null;
            }
            catch (Exception) { return false; }
        }

        // ---- Save / response handlers --------------------------------------------------

        public static string[] Collect(GameObject weapon)
        {
            MC_HitFxStyle fx = Find(weapon);
            // A weapon whose style is not active saves no lines at all.
            if (fx == null || !fx.look.Active) return null;
            var lines = new List<string>();
            foreach (FieldInfo field in typeof(MC_HitFxLook).GetFields(BindingFlags.Public | BindingFlags.Instance))
                lines.Add(field.Name + "\t" + MC_ValueText.Format(field.GetValue(fx.look)));
            return lines.ToArray();
        }

        public static void Apply(GameObject weapon, string[] lines)
        {
            // No lines means no component is added, so the weapon stays unstyled.
            if (lines == null || lines.Length == 0) return;
            MeleeWeaponSpawn spawn = weapon.GetComponentInChildren<MeleeWeaponSpawn>(true);
            if (spawn == null) return;
            // An existing style is reused, so fields missing from the lines keep their current
            // values.
            MC_HitFxStyle fx = spawn.GetComponent<MC_HitFxStyle>() ?? spawn.gameObject.AddComponent<MC_HitFxStyle>();
            foreach (string line in lines)
            {
                try
                {
                    string[] p = line.Split('\t');
                    // A line with no tab, or with more than one, is skipped, as is a field name
                    // the look does not have.
                    FieldInfo field = p.Length == 2 ?
                        typeof(MC_HitFxLook).GetField(p[0], BindingFlags.Public | BindingFlags.Instance) : null;
                    if (field != null && MC_ValueText.TryParse(field.FieldType, p[1], out object v))
                        field.SetValue(fx.look, v);
                }
                catch (Exception e) { Debug.LogWarning("UC++ : bad hit effect style line '" + line + "': " + e.Message); }
            }
        }

        // ---- Preview -------------------------------------------------------------------

        // The style of the weapon, or null when it has none or it is not active.
        public static MC_HitFxStyle ForPreview(GameObject weapon)
        {
            MC_HitFxStyle fx = Find(weapon);
            return fx != null && fx.look.Active ? fx : null;
        }

        // ---- Patching ------------------------------------------------------------------

        private static readonly FieldInfo CounterField = AccessTools.Field(typeof(MeleeWeaponSpawn), "counter");
        private static readonly FieldInfo UnitField = AccessTools.Field(typeof(MeleeWeaponSpawn), "unit");
        private static readonly FieldInfo TeamField = AccessTools.Field(typeof(MeleeWeaponSpawn), "rootTeamHolder");
        private static readonly FieldInfo SoundPathField = AccessTools.Field(typeof(PlaySoundEffect), "soundPathData");
        private static readonly MC_HitFxLook Defaults = new MC_HitFxLook();

        public static void Install(Harmony h)
        {
            // The game calls MeleeWeaponSpawn.DoEffect to make every hit effect it spawns.
            MethodInfo doEffect = AccessTools.Method(typeof(MeleeWeaponSpawn), "DoEffect");
            // If any member looked up by name is missing, nothing is patched and every hit effect
            // stays plain.
            if (doEffect == null || CounterField == null || UnitField == null || TeamField == null) return;
            h.Patch(doEffect, prefix: new HarmonyMethod(typeof(MC_HitFxStyle), nameof(PreDoEffect)));
        }

        // No styled weapon means the call goes straight in, as it did for everyone else.
        // With one styled, the effect is spawned here and the original DoEffect is skipped;
        // if that fails, the original runs instead.
        private static bool PreDoEffect(MeleeWeaponSpawn __instance, Transform hitTransform, Collision collision)
        {
            MC_HitFxStyle fx = __instance.GetComponent<MC_HitFxStyle>();
            if (fx == null || !fx.look.Active || __instance.objectToSpawn == null) return true;
            // Returning false skips the original even when Spawn stops early on cooldown, chance
            // or cap, because Spawn applies those rules itself.
            try { fx.Spawn(__instance, hitTransform, collision); return false; }
            catch (Exception e)
            {
                // One flag is shared by every weapon and by both failure points, so only the first
                // failure of the session is logged.
                if (!warned) { warned = true; Debug.LogWarning("UC++ : styled hit effect failed, using the plain one: " + e.Message); }
                return true;
            }
        }

        // Everything DoEffect would have done, plus the restyling: the cooldown, the chance
        // and the cap, the copy placed the way the game places it, its team, then the look.
        private void Spawn(MeleeWeaponSpawn w, Transform hitTransform, Collision collision)
        {
            // This is the same cooldown the game's DoEffect keeps. The counter is reset further
            // down only when a copy is really made, so a hit lost to chance or to the cap does not
            // restart the cooldown.
            if ((float)CounterField.GetValue(w) < w.cd) return;
            // Random.value can return exactly 1, which would make a 100% chance fail now and then,
            // so a chance near 100 skips the roll. A chance of 0 or less never spawns.
            if (look.chance < 99.99f && UnityEngine.Random.value * 100f >= look.chance) return;
            // Destroyed copies compare equal to null in Unity, so they drop out before the cap is
            // counted.
            alive.RemoveAll(g => g == null);
            if (look.maxAlive > 0 && alive.Count >= look.maxAlive) return;
            // The reset comes after every check that can refuse the spawn.
            CounterField.SetValue(w, 0f);

            Quaternion rot = Quaternion.identity;
            // This rotation and the HIT position read the first contact, so the collision must
            // have at least one.
            if (w.rot == MeleeWeaponSpawn.Rot.HITNORMAL) rot = Quaternion.LookRotation(collision.GetContact(0).normal);
            else if (w.rot == MeleeWeaponSpawn.Rot.HITNORMALREV) rot = Quaternion.LookRotation(-collision.GetContact(0).normal);
            else if (w.rot == MeleeWeaponSpawn.Rot.HITTOWEAPON) rot = Quaternion.LookRotation(hitTransform.position - w.transform.position);

            Vector3 pos = Vector3.zero;
            if (w.pos == MeleeWeaponSpawn.Pos.WEAPON) pos = w.transform.position;
            else if (w.pos == MeleeWeaponSpawn.Pos.HIT) pos = collision.GetContact(0).point;

            // The offset is in world space and is added after the game's placement, so it does not
            // turn with the effect.
            pos += look.offset;
            // The roll is multiplied on the right, so it turns about the copy's own forward axis,
            // which is the aim LookRotation set.
            if (look.randomRoll) rot *= Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward);

            GameObject fx = UnityEngine.Object.Instantiate(w.objectToSpawn, pos, rot);
            // The team goes on before Decorate, so a styling failure cannot leave the copy without
            // a team.
            TeamHolder.AddTeamHolder(fx, (Landfall.TABS.Unit)UnitField.GetValue(w), (TeamHolder)TeamField.GetValue(w));
            // If styling fails, the copy is still kept, counted toward the cap and announced
            // through SpawnEvent, with whatever parts were applied before the failure.
            try { Decorate(fx); }
            catch (Exception e)
            {
                if (!warned) { warned = true; Debug.LogWarning("UC++ : hit effect style could not be applied: " + e.Message); }
            }

            alive.Add(fx);
            w.SpawnEvent.Invoke();
        }

        // ---- The recolouring itself ----------------------------------------------------

        // Applies size, lifetime, particle count, colour and sound volume to a spawned copy,
        // each only when it differs from the default.
        public void Decorate(GameObject fx)
        {
            MC_HitFxLook l = look;
            float lo = Mathf.Max(0.01f, Mathf.Min(l.sizeMin, l.sizeMax));
            // Sizes are floored at 0.01 so that 0 or a negative value never collapses the copy. A
            // min of 2 and a max of 0.5 roll between 0.5 and 2.
            float hi = Mathf.Max(0.01f, Mathf.Max(l.sizeMin, l.sizeMax));   // a player's swapped range is still a range, not a constant
            if (!Mathf.Approximately(l.sizeMin, 1f) || !Mathf.Approximately(l.sizeMax, 1f))
                fx.transform.localScale *= UnityEngine.Random.Range(lo, hi);

            // The lifetime is held between 0.05 and 20. At 2, simulation and animation speeds
            // halve and the removal timer doubles.
            if (!Mathf.Approximately(l.lifetime, 1f)) ApplyLifetime(fx, Mathf.Clamp(l.lifetime, 0.05f, 20f));
            if (!Mathf.Approximately(l.particles, 1f)) ApplyParticles(fx, Mathf.Max(0f, l.particles));
            if (l.colourMode != 0 || !Mathf.Approximately(l.brightness, 1f) || !Mathf.Approximately(l.alpha, 1f))
                ApplyColour(fx, new Style(l));
            if (!Mathf.Approximately(l.soundVolume, 1f)) ApplyVolume(fx, Mathf.Max(0f, l.soundVolume));
        }

        // Modules are structs read through a getter, so each is read into a local and
        // written through that.
        private static void ApplyLifetime(GameObject fx, float m)
        {
            // A slower simulation makes everything in the system last m times as long.
            foreach (ParticleSystem ps in fx.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = ps.main; main.simulationSpeed /= m;
            }
            foreach (Animator a in fx.GetComponentsInChildren<Animator>(true)) a.speed /= m;
            foreach (Animation a in fx.GetComponentsInChildren<Animation>(true))
                foreach (AnimationState state in a) state.speed /= m;
            // The object that takes the effect away again keeps its clock in its own fields though.
            foreach (RemoveAfterSeconds r in fx.GetComponentsInChildren<RemoveAfterSeconds>(true))
            {
                // The random extra is stretched too, so the spread of removal times scales along
                // with the base time.
                r.seconds *= m; r.extraRandom *= m;
            }
        }

        // A count can be a constant, two constants to roll between, or a curve of its own.
        private static ParticleSystem.MinMaxCurve Scale(ParticleSystem.MinMaxCurve c, float m)
        {
            switch (c.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    return new ParticleSystem.MinMaxCurve(c.constant * m);
                case ParticleSystemCurveMode.TwoConstants:
                    return new ParticleSystem.MinMaxCurve(c.constantMin * m, c.constantMax * m);
                default:
                    // Curve modes keep their shape; the multiplier scales both curves at once.
                    c.curveMultiplier *= m; return c;
            }
        }

        private static void ApplyParticles(GameObject fx, float m)
        {
            foreach (ParticleSystem ps in fx.GetComponentsInChildren<ParticleSystem>(true))
            {
                var e = ps.emission;
                e.rateOverTime = Scale(e.rateOverTime, m);
                e.rateOverDistance = Scale(e.rateOverDistance, m);
                int n = e.burstCount;
                if (n > 0)
                {
                    var bursts = new ParticleSystem.Burst[n];
                    e.GetBursts(bursts);
                    for (int i = 0; i < n; i++) bursts[i].count = Scale(bursts[i].count, m);
                    e.SetBursts(bursts);
                }
                // Denser than the prefab ever meant to be, needs room in the pool to show it.
                if (m > 1f)
                {
                    var main = ps.main;
                    // Example: a pool of 100 with a particle multiplier of 1.5 becomes 150. A
                    // lower multiplier leaves the pool alone.
                    main.maxParticles = Mathf.CeilToInt(main.maxParticles * m);
                }
            }
        }

        // A new gradient with every colour key mapped and every alpha key scaled.
        private static Gradient MapGradient(Gradient g, Func<Color, Color> colourKey, float alphaMul)
        {
            if (g == null) return g;
            GradientColorKey[] colours = g.colorKeys;
            for (int i = 0; i < colours.Length; i++) colours[i].color = colourKey(colours[i].color);
            GradientAlphaKey[] alphas = g.alphaKeys;
            // Opacity can push key alphas past 1 or below 0, so they are clamped.
            for (int i = 0; i < alphas.Length; i++) alphas[i].alpha = Mathf.Clamp01(alphas[i].alpha * alphaMul);
            var r = new Gradient();
            r.SetKeys(colours, alphas);
            // The new gradient is made with the default blend mode, so the source mode is copied
            // across.
            r.mode = g.mode;
            return r;
        }

        // A colour behaviour is a colour, a span between two colours, a gradient, two
        // gradients or a random colour from a gradient. mode is not part of the
        // constructor and is put back afterwards.
        private static ParticleSystem.MinMaxGradient MapGradient(ParticleSystem.MinMaxGradient g, Func<Color, Color> f, float alphaMul)
        {
            switch (g.mode)
            {
                case ParticleSystemGradientMode.Color: return new ParticleSystem.MinMaxGradient(f(g.color));
                case ParticleSystemGradientMode.TwoColors: return new ParticleSystem.MinMaxGradient(f(g.colorMin), f(g.colorMax));
                case ParticleSystemGradientMode.Gradient: return new ParticleSystem.MinMaxGradient(MapGradient(g.gradient, f, alphaMul));
                case ParticleSystemGradientMode.TwoGradients: return new ParticleSystem.MinMaxGradient(MapGradient(g.gradientMin, f, alphaMul), MapGradient(g.gradientMax, f, alphaMul));
                case ParticleSystemGradientMode.RandomColor:
                    var rc = new ParticleSystem.MinMaxGradient(MapGradient(g.gradient, f, alphaMul));
                    // This constructor yields Gradient mode, so RandomColor is set afterwards.
                    rc.mode = ParticleSystemGradientMode.RandomColor; return rc;
                default: return g;
            }
        }

        private static readonly Dictionary<Shader, string[]> colourProps = new Dictionary<Shader, string[]>();

        // A material can be one the game has shared between several weapons and effects, so it is
        // never recoloured in place. The copy is registered on the effect.
        private static Material StyledMaterial(GameObject root, Material src, Func<Color, Color> f)
        {
            Material m = MC_OwnedMaterial.On(root, new Material(src));
            foreach (string name in ColourProps(m.shader))
                if (m.HasProperty(name)) m.SetColor(name, f(m.GetColor(name)));
            return m;
        }

        // The names a shader has for colour, read off its own property table and cached per shader.
        private static string[] ColourProps(Shader sh)
        {
            if (sh == null) return new string[0];
            if (!colourProps.TryGetValue(sh, out var names))
            {
                var list = new List<string>();
                for (int i = 0; i < sh.GetPropertyCount(); i++)
                    if (sh.GetPropertyType(i) == UnityEngine.Rendering.ShaderPropertyType.Color) list.Add(sh.GetPropertyName(i));
                names = list.ToArray();
                colourProps[sh] = names;
            }
            return names;
        }

        private static void ApplyColour(GameObject fx, Style st)
        {
            foreach (ParticleSystem ps in fx.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = ps.main;
                main.startColor = MapGradient(main.startColor, st.Start, st.alpha);

                // Replace also reshades colour over lifetime, colour by speed and the trails;
                // a tint leaves them alone.
                if (st.mode == 2)
                {
                    var col = ps.colorOverLifetime;
                    // An alpha multiplier of 1 means opacity is applied only once, through the
                    // start colour.
                    if (col.enabled) col.color = MapGradient(col.color, st.ReplaceOnly, 1f);
                    var colBySpeed = ps.colorBySpeed;
                    if (colBySpeed.enabled) colBySpeed.color = MapGradient(colBySpeed.color, st.ReplaceOnly, 1f);
                    var trails = ps.trails;
                    if (trails.enabled)
                    {
                        trails.colorOverLifetime = MapGradient(trails.colorOverLifetime, st.ReplaceOnly, 1f);
                        trails.colorOverTrail = MapGradient(trails.colorOverTrail, st.ReplaceOnly, 1f);
                    }
                }
            }

            // The start colour already carries brightness up to x1, so particle materials
            // only get what goes above it.
            float extra = Mathf.Max(1f, st.bright);
            Func<Color, Color> fxFx = c =>
            {
                Color y = st.ReplaceOnly(c);
                return new Color(y.r * extra, y.g * extra, y.b * extra, y.a);
            };
            foreach (Renderer r in fx.GetComponentsInChildren<Renderer>(true))
            {
                // Sprites are coloured through the renderer and get no material copies.
                if (r is SpriteRenderer sr) { sr.color = st.Full(sr.color); continue; }
                bool particle = r is ParticleSystemRenderer;
                // In off or tint mode with no brightness above x1, fxFx would return every
                // material colour unchanged, so no material copies are made for particle
                // renderers.
                if (particle && st.mode != 2 && extra <= 1f) continue;   // the start colour is enough
                // Renderers other than particles get the full style on their materials, including
                // brightness and opacity.
                var tint = particle ? fxFx : (Func<Color, Color>)st.Full;
                Material[] mats = r.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < mats.Length; i++)
                    if (mats[i] != null) { mats[i] = StyledMaterial(fx, mats[i], tint); changed = true; }
                // The array is written back only when a slot was replaced, and it must be assigned
                // back for the renderer to pick up the copies.
                if (changed) r.sharedMaterials = mats;
                if (r is ParticleSystemRenderer psr && psr.trailMaterial != null)
                    psr.trailMaterial = StyledMaterial(fx, psr.trailMaterial, tint);
                if (st.mode == 2)
                {
                    if (r is TrailRenderer tr) tr.colorGradient = MapGradient(tr.colorGradient, st.ReplaceOnly, 1f);
                    else if (r is LineRenderer lr) lr.colorGradient = MapGradient(lr.colorGradient, st.ReplaceOnly, 1f);
                }
            }

            // Lights take the colour and have their intensity scaled by the brightness.
            foreach (Light l in fx.GetComponentsInChildren<Light>(true))
            {
                Color c = st.Hue(l.color); c.a = 1f;   // a coloured light rather than a see-through one
                l.color = c;
                // A brightness of 0 turns the light off.
                l.intensity *= st.bright;
            }
        }

        private static void ApplyVolume(GameObject fx, float v)
        {
            foreach (AudioSource a in fx.GetComponentsInChildren<AudioSource>(true))
            {
                // Anything at or below 0.001 counts as mute.
                if (v <= 0.001f) { a.mute = true; a.Stop(); }
                else a.volume = Mathf.Clamp01(a.volume * v);
            }
            // A sound queued to play on awake is turned off here and played instead through
            // the game's sound player at the chosen volume; muted ones are removed.
            foreach (PlaySoundEffect play in fx.GetComponentsInChildren<PlaySoundEffect>(true))
            {
                // A muted sound's player is removed outright instead of being played quietly.
                if (v <= 0.001f) { UnityEngine.Object.Destroy(play); continue; }
                if (play.PlayOnAwake && SoundPathField != null)
                {
                    AudioPathData path = SoundPathField.GetValue(play) as AudioPathData;
                    if (path != null && !string.IsNullOrEmpty(path.Effect))
                    {
                        play.PlayOnAwake = false;
                        // The volume passed here is not capped at 1, unlike the AudioSource
                        // volumes above.
                        ServiceLocator.GetService<SoundPlayer>().PlaySoundEffectNonAlloc(path, v, play.transform.position,
                            SoundEffectVariations.MaterialType.Default, null, 1f);
                    }
                }
            }
        }

        // ---- State ---------------------------------------------------------------------

        public MC_HitFxLook look = new MC_HitFxLook();
        /// <summary>
        /// Tracked per component, so the cap applies to each weapon on its own.
        /// </summary>
        private readonly List<GameObject> alive = new List<GameObject>();

        // ---- The colour ----------------------------------------------------------------

        // Mode 1 is a tint, multiplied in over the existing colour.
        // Mode 2 keeps each colour's brightness and takes the chosen hue and saturation,
        // so dark stays dark. The brightness multiplier goes on afterwards.
        private struct Style
        {
            public int mode;
            public Color tint;
            public float tintH, tintS;
            public float bright, alpha;

            public Style(MC_HitFxLook l)
            {
                // An out-of-range mode acts as off below 0 and as replace above 2.
                mode = Mathf.Clamp(l.colourMode, 0, 2);
                // Components are floored at 0 but not capped, so in tint mode a value above 1
                // brightens the channel.
                tint = new Color(Mathf.Max(0f, l.colour.x), Mathf.Max(0f, l.colour.y), Mathf.Max(0f, l.colour.z), 1f);
                // The tint's own value is discarded, so in replace mode (0.5, 0, 0) and (1, 0, 0)
                // give the same result. A grey or black colour has saturation 0 and turns every
                // colour grey.
                Color.RGBToHSV(tint, out tintH, out tintS, out float _);
                bright = Mathf.Max(0f, l.brightness);
                // Opacity can only lower alpha, never raise it.
                alpha = Mathf.Clamp01(l.alpha);
            }

            public Color Hue(Color c)
            {
                if (mode == 1) return new Color(c.r * tint.r, c.g * tint.g, c.b * tint.b, c.a);
                if (mode == 2)
                {
                    Color.RGBToHSV(c, out float _, out float s, out float v);
                    // The true argument allows HDR output, so a value above 1 survives. Example: c
                    // = (0.2, 0.4, 0.2) has v = 0.4; with a pure red chosen (H 0, S 1) it becomes
                    // (0.4, 0, 0).
                    Color o = Color.HSVToRGB(tintH, tintS, v, true);
                    o.a = c.a;
                    return o;
                }
                return c;
            }

            // For colours that already shade the effect: only the hue is swapped, and only
            // in replace mode.
            public Color ReplaceOnly(Color c)
            {
                return mode == 2 ? Hue(c) : c;
            }

            // A particle's starting colour.
            public Color Start(Color c)
            {
                Color h = Hue(c);
                // Only up to x1 of the brightness goes into the start colour; anything above it is
                // put on the particle materials through fxFx. With brightness 2.5 the start colour
                // is scaled by 1 and the materials by 2.5. With brightness 0.5 the start colour is
                // scaled by 0.5 and extra stays 1.
                float m = Mathf.Min(bright, 1f);   // extra brightness goes on the renderer
                return new Color(h.r * m, h.g * m, h.b * m, h.a * alpha);
            }

            public Color Full(Color c)
            {
                Color h = Hue(c);
                return new Color(h.r * bright, h.g * bright, h.b * bright, h.a * alpha);
            }
        }
    }
}
