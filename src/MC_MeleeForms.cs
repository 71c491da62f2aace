using System.Collections;
using Landfall.TABS;
using UnityEngine;

// Advanced melee forms.
//   * Rage/berserk  : under X% health (or after Y hits) the attack power, speed and size
//                     spike for a while.
//   * Stretch       : every few swings the weapon grows and reaches further for a moment.
//   * Charge-up     : the longer between swings, the harder the next one hits.
//   * Element       : burns / freezes / shocks / pushes / lifts / weakens / heals / poisons
//                     on every landed hit.

namespace GarneNo
{
// ---------------------------------------------------------------
// Berserker rage.
// ---------------------------------------------------------------
public class MC_MeleeForm : MC_MeleeBase
{
    /// <summary>
    /// Hits are counted even while raging, and On zeroes the count, so only hits after a trigger
    /// count toward the next one.
    /// </summary>
    public int trigger = 0;               // 0 = at low health, 1 = after enough hits, 2 = either
    public float healthBelow = 40f;
    public int hitsNeeded = 10;
    public float seconds = 12f;
    public float damageMultiplier = 1.8f;
    public float speedPercent = 40f;
    public float weaponScale = 1.3f;
    public Vector3 colour = new Vector3(0.6f, 0.1f, 0.15f);
    public bool once = true;

    private bool on, used;
    private float until;
    private int hits;
    private Vector3 baseScale;

    public override void Tick(MC_MeleeRuntime rt, float dt)
    {
        var h = rt.Holder;
        if (h == null) return;
        // With seconds at 0 or below the rage has no timer and Off is never reached from here.
        if (on && seconds > 0f && Time.time > until) Off();
        // When once is false the form can fire again after Off as soon as a condition holds again.
        if (on || (once && used)) return;
        // With maxHealth 500 and healthBelow 40 this fires at 200 health or less.
        bool low = (trigger == 0 || trigger == 2) && h.health <= h.maxHealth * healthBelow / 100f;
        // Max(1, ...) makes a hitsNeeded of 0 or less still need one landed hit.
        bool kills = (trigger == 1 || trigger == 2) && hits >= Mathf.Max(1, hitsNeeded);
        if (low || kills) On(h);
    }

    public override void OnHit(MC_MeleeHit h) { hits++; }

    public override void Modify(MC_MeleeHit h) { if (on) h.mult *= damageMultiplier; }

    public override float SpeedBonus(MC_MeleeRuntime rt) { return on ? speedPercent / 100f : 0f; }

    private void On(DataHandler d)
    {
        on = true; used = true; hits = 0;
        until = Time.time + seconds;
        // The pre-rage scale is stored so Off can put it back.
        baseScale = transform.localScale;
        // The clamp keeps the scale between 0.5x and 3x whatever the setting.
        transform.localScale = baseScale * Mathf.Clamp(weaponScale, 0.5f, 3f);
        Color c = C(colour);
        MC_FloatText.Show(d.mainRig.transform, "POWERED UP", c);
        // An untimed rage gets a 600 s aura in place of a duration.
        MC_Vfx.AuraStyle(d.mainRig.transform, c, seconds > 0f ? seconds : 600f, 1);
        MC_Vfx.Flash(d.mainRig.position, c, 10f, 6f, 0.4f);
        // full-body form pop at the feet
        var ground = MC_PFx.Ground(d.mainRig.position);
        MC_FxForms.FormBurst(ground, d.mainRig.transform, c, 1f);
    }
    private void Off() { on = false; transform.localScale = baseScale; }
}

// ---------------------------------------------------------------
// Stretch. Every few swings the blade physically reaches out - the weapon grows and the
// attack's reach rises for a moment, then snaps back.
// ---------------------------------------------------------------
public class MC_MeleeStretch : MC_MeleeBase
{
    public int every = 3;            // stretch every Nth swing (0 = off)
    public float multiplier = 2.5f;  // how far it reaches
    public float holdSeconds = 0.45f;

    private bool stretched;

    public override void OnSwing(MC_MeleeRuntime rt)
    {
        // With every = 3 this fires on swings 3, 6, 9 and so on. The stretched guard stops a
        // second coroutine from storing the already grown scale and range as its base, which would
        // leave the weapon large.
        if (!stretched && every > 0 && rt.swings % Mathf.Max(1, every) == 0)
            StartCoroutine(Stretch(rt));
    }

    private IEnumerator Stretch(MC_MeleeRuntime rt)
    {
        stretched = true;
        // The floor of 1 means a stretch never shrinks the weapon. The ceiling is 5x.
        float grow = Mathf.Clamp(multiplier, 1f, 5f);
        Vector3 baseScale = transform.localScale;
        // The base reach is captured before growing, so a maxRange of 2 with multiplier 2.5
        // reaches 5 and then returns to 2.
        float baseRange = rt.weapon != null ? rt.weapon.maxRange : 0f;
        transform.localScale = baseScale * grow;
        if (rt.weapon != null) rt.weapon.maxRange = baseRange * grow;   // the reach goes with it
        yield return new WaitForSeconds(holdSeconds);
        transform.localScale = baseScale;
        if (rt.weapon != null) rt.weapon.maxRange = baseRange;
        stretched = false;
    }
}

// ---------------------------------------------------------------
// Charge-up heavy. Hold back: the blade glows brighter and hits harder each passing second;
// the swing that lets go is the hardest hit of the chain.
// ---------------------------------------------------------------
public class MC_MeleeChargeUp : MC_MeleeBase
{
    public float chargeSeconds = 3f;
    public float maxMultiplier = 3f;
    public Vector3 colour = new Vector3(1f, 0.9f, 0.5f);

    /// <summary>
    /// Starting far in the past makes the very first hit count as fully charged.
    /// </summary>
    private float last = -99f;
    private float nextGlow;

    /// <summary>
    /// This is the fraction of chargeSeconds since the last hit, capped at 1. The 0.2 floor avoids
    /// dividing by zero. With chargeSeconds 3, 1.5 s of rest gives 0.5.
    /// </summary>
    private float Charge { get { return Mathf.Clamp01((Time.time - last) / Mathf.Max(0.2f, chargeSeconds)); } }

    public override void Modify(MC_MeleeHit h)
    {
        float c = Charge;
        // At charge 0.5 and maxMultiplier 3 the hit does 2x. The floor of 1 keeps a low setting
        // from weakening hits.
        h.mult *= Mathf.Lerp(1f, Mathf.Max(1f, maxMultiplier), c);
        if (c >= 0.99f) h.heavy = true;     // only a full charge releases the shock combo
        // The reset happens here rather than in OnHit, so the heavy flag set above is what OnHit
        // reads for this hit.
        last = Time.time;                   // the swing spends it; the next blow starts small
    }

    public override void OnHit(MC_MeleeHit h)
    {
        if (!h.heavy) return;
        MC_FloatText.Show(h.target.mainRig.transform, "CHARGED!", C(colour));
        MC_MeleeFx.Play(5, h.point, h.dir, C(colour), 1.4f);   // shock
    }

    public override void Tick(MC_MeleeRuntime rt, float dt)
    {
        // the glow builds with the charge
        if (Time.time < nextGlow) return;
        // The glow is refreshed at most every 0.2 s, not every frame.
        nextGlow = Time.time + 0.2f;
        float c = Charge;
        if (c <= 0.15f) return;
        // Opacity rises from 0.4 to 1 and size from 0.2 to 1.0 with charge. The last flag is set
        // only at full charge.
        MC_FxPlus.Glow(transform.position, C(colour, 0.4f + 0.6f * c), 0.2f + 0.8f * c, 0.25f, c >= 0.99f);
    }
}

// ---------------------------------------------------------------
// Element blade.
// Gives the weapon fire, ice, lightning, water, wind, dark, holy or poison power.
// ---------------------------------------------------------------
public class MC_MeleeElement : MC_MeleeBase
{
    /// <summary>
    /// The indexes used by element, Colour and Visual follow this order.
    /// </summary>
    public static readonly string[] Names = { "Fire", "Ice", "Lightning", "Water", "Wind", "Dark", "Holy", "Poison" };

    public int element;
    public float strength = 1f;        // 1 = normal

    public override void OnHit(MC_MeleeHit h)
    {
        DataHandler t = h.target;
        if (!MC_PFx.Alive(t)) return;
        Color c = Colour(element);
        // hit visuals per element
        MC_ImpactKit.Hit(t, h.point, h.dir, 0.35f, Visual(element), c, null);
        // The 0.1 floor keeps a zero or negative strength from cancelling or reversing the
        // effects.
        float s = Mathf.Max(0.1f, strength);
        switch (element)
        {
            case 0: // fire
            case 7: // poison - a damage-over-time patch
                // Each tick deals 8% of the hit every 0.5 s for 3 s, about six ticks. At strength
                // 1 that is roughly 48% of the hit on top.
                StartCoroutine(Dot(h.rt, t, h.Dealt * 0.08f * s, 3f, c));
                // Poison shares the damage patch, but only fire adds the burn.
                if (element == 0) MC_FxRework.OnBurn(t, 3f);
                break;
            case 1: // ice
                MC_StatusRunner.Apply(t, MC_StatusRunner.Kind.Freeze, 0.8f * s, 0f, h.point,
                    new Color(0.7f, 0.95f, 1f), Team.Red);
                break;
            case 2: // lightning
                // The break after the first match limits the arc to one other unit.
                foreach (DataHandler n in MC_PQ.Within(t.mainRig.position, 5f, true, h.rt.Team, false))
                    if (n != t)
                    {
                        MC_Vfx.Lightning(t.mainRig.position, n.mainRig.position, c, 0.08f, 0.25f, 10, 0.5f);
                        h.rt.Hurt(n, h.Dealt * 0.4f * s, Vector3.up, "Lightning");
                        break;
                    }
                break;
            case 3: // water
                MC_UnitOps.Impulse(t, MC_UnitOps.Flat(h.dir) * 8f * s);
                MC_TimedBuff.For(t)?.Set("mc_el_water", 0.7f, 0f, 0f, 2f);   // slowed
                break;
            case 4: // wind
                MC_UnitOps.Impulse(t, Vector3.up * 7f * s + MC_UnitOps.Flat(h.dir) * 3f);
                break;
            case 5: // dark
                MC_TimedBuff.For(t)?.Set("mc_el_dark", 1f, -0.3f * s, 0f, 3f);
                break;
            case 6: // holy
                // Holy heals the holder for 15% of the damage dealt, scaled by strength.
                MC_PFx.Heal(h.rt.Holder, h.Dealt * 0.15f * s);
                break;
        }
    }

    /// <summary>
    /// This runs on this component, so it stops if the component or its object is destroyed or
    /// deactivated.
    /// </summary>
    private static IEnumerator Dot(MC_MeleeRuntime rt, DataHandler d, float perTick, float seconds, Color c)
    {
        float end = Time.time + seconds;
        while (Time.time < end && MC_PFx.Alive(d))
        {
            yield return new WaitForSeconds(0.5f);
            rt.Hurt(d, perTick, Vector3.up, "Element");
            MC_Vfx.Burst(d.mainRig.position, c, 5, 2f, 0.1f, 0.4f, 0.3f, 0.2f);
        }
    }

    // colour per element (order matches Names above)
    public static Color Colour(int e)
    {
        switch (e)
        {
            case 0: return new Color(1f, 0.5f, 0.1f);
            case 1: return new Color(0.7f, 0.95f, 1f);
            case 2: return new Color(0.6f, 0.8f, 1f);
            case 3: return new Color(0.2f, 0.55f, 1f);
            case 4: return new Color(0.75f, 1f, 0.8f);
            case 5: return new Color(0.4f, 0.1f, 0.6f);
            case 6: return new Color(1f, 0.95f, 0.6f);
            // Poison (7) and any out-of-range index fall through to green.
            default: return new Color(0.4f, 0.9f, 0.2f);
        }
    }

    // map slider index -> matching MC_Element visual (order matches Names above)
    private static MC_Element Visual(int e)
    {
        switch (e)
        {
            case 0: return MC_Element.Fire;
            case 1: return MC_Element.Ice;
            case 2: return MC_Element.Lightning;
            case 3: return MC_Element.Water;
            case 4: return MC_Element.Wind;
            // Dark and poison share the dark visual. Holy and any out-of-range index get the holy
            // visual.
            case 5:
            case 7: return MC_Element.Dark;
            default: return MC_Element.Holy;
        }
    }
}
}
