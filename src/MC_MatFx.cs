using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Drives the live part of custom materials (MC_MatSpec.NeedsDriver): the animation (pulse
    /// glow, rainbow, flicker) and the team colour mixed into a slot. It works through each
    /// renderer's property block, so the shared materials and their names stay as they are.
    /// </summary>
    public class MC_MatFx : MonoBehaviour
    {
        static readonly List<MC_MatFx> live = new List<MC_MatFx>();
        static readonly Color RedTint = new Color(0.9f, 0.15f, 0.1f), BlueTint = new Color(0.1f, 0.3f, 0.95f);

        class Slot { public Renderer r; public int index; public MC_MatSpec spec; public float seed; }

        readonly List<Slot> slots = new List<Slot>();
        MaterialPropertyBlock block;
        Team team = Team.Blue;
        bool animated, dirty;

        /// <summary>Drives the object's custom materials; adds nothing when none of them needs it.</summary>
        public static void Attach(GameObject go)
        {
            if (go == null) return;
            MC_MatFx fx = go.GetComponent<MC_MatFx>();
            if (fx == null) fx = go.AddComponent<MC_MatFx>();
            fx.Rescan();
        }

        /// <summary>Re-reads every driven object's materials, after a spec was edited.</summary>
        public static void RescanAll()
        {
            foreach (MC_MatFx fx in live.ToArray())
                if (fx != null) fx.Rescan();
        }

        /// <summary>The unit switched sides: its team colour slots take the new team's colour.</summary>
        public static void TeamChanged(GameObject go)
        {
            if (go == null) return;
            foreach (MC_MatFx fx in go.GetComponentsInChildren<MC_MatFx>(true))
            {
                fx.ReadTeam();
                fx.dirty = true;
            }
        }

        void OnEnable() { if (!live.Contains(this)) live.Add(this); }
        void OnDisable() { live.Remove(this); }
        void OnDestroy() { live.Remove(this); }

        /// <summary>
        /// Finds the slots whose material needs driving. Slots no longer driven get their own
        /// material's look back; with none left the component removes itself.
        /// </summary>
        public void Rescan()
        {
            if (block == null) block = new MaterialPropertyBlock();
            Clear();
            animated = false;
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                // A part under another driver is that driver's.
                if (r.GetComponentInParent<MC_MatFx>() != this) continue;
                Material[] mats = r.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    MC_MatSpec spec = MC_MatSpec.Of(mats[i]);
                    if (spec == null || !spec.NeedsDriver || spec.hidden) continue;
                    slots.Add(new Slot { r = r, index = i, spec = spec, seed = Random.value * 100f });
                    if (spec.anim != 0) animated = true;
                }
            }
            if (slots.Count == 0) { Destroy(this); return; }
            ReadTeam();
            dirty = true;
        }

        void ReadTeam()
        {
            Team t;
            team = MC_InfinityGuard.TeamOf(gameObject, out t) ? t : MC_UnitEditorExtras.PreviewTeam;
        }

        void Clear()
        {
            foreach (Slot s in slots)
            {
                if (s.r == null) continue;
                block.Clear();
                s.r.SetPropertyBlock(block, s.index);
            }
            slots.Clear();
        }

        void Update()
        {
            if (!animated && !dirty) return;
            dirty = false;
            float now = Time.unscaledTime;
            foreach (Slot s in slots)
            {
                if (s.r == null) continue;
                MC_MatSpec spec = s.spec;
                bool pattern = spec.pattern > 0, heat = spec.shader == 3;
                // The pattern is drawn from its own colours, so only a plain colour takes the team's.
                Color c = pattern ? Color.white : spec.color;
                if (!pattern && spec.teamStrength > 0.001f)
                    c = Color.Lerp(c, team == Team.Red ? RedTint : BlueTint, spec.teamStrength);
                float t = now * spec.animSpeed, pulse = 1f;
                switch (spec.anim)
                {
                    case 1: // pulse glow: the glow rises and falls once a second at speed 1
                        pulse = 0.5f + 0.5f * Mathf.Sin(t * Mathf.PI * 2f);
                        break;
                    case 2: // rainbow: the hue goes round every four seconds at speed 1
                        float h, sat, v;
                        Color.RGBToHSV(c, out h, out sat, out v);
                        c = Color.HSVToRGB(Mathf.Repeat(h + t * 0.25f, 1f), Mathf.Max(sat, 0.6f), Mathf.Max(v, 0.6f));
                        break;
                    case 3: // flicker: the brightness jitters
                        c *= Mathf.Lerp(0.55f, 1.15f, Mathf.PerlinNoise(t * 6f, s.seed));
                        break;
                }
                // As MC_MatSpec.Apply: heat and glow emit, and pulse glow emits even at glow 0.
                Color em = spec.glow > 0f || heat || spec.anim == 1 ? c * (1f + spec.glow) * pulse : Color.black;
                em.a = 1f;
                s.r.GetPropertyBlock(block, s.index);
                if (!heat) block.SetColor("_Color", new Color(c.r, c.g, c.b, spec.color.a));
                block.SetColor("_EmissionColor", em);
                s.r.SetPropertyBlock(block, s.index);
            }
        }
    }
}
