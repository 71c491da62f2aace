/*
 * Builds, once, a table of pose templates keyed by archetype. Each template is a series of steps
 * at increasing time values from 0.00 to 2.00, and each step gives chosen limbs (hands, torso,
 * head, feet) a three-number offset and a weight. Build returns at once if the table already
 * exists; otherwise it fills the table entry by entry. It then adds default foot entries to ten of
 * the archetypes wherever a step leaves a foot without weight, and finally calls BuildSignatures.
 * That last call comes after the foot pass, so the table it runs alongside is complete.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    /// <summary>Pose templates for ability casting animations, one per archetype.
    /// Every <see cref="MC_Pose.Key"/> is a stance delta (see <see cref="MC_Pose"/>).</summary>
    public static partial class MC_PoseLib
    {
        /// <summary>
        /// Lazily fills the shared templates table and then runs BuildSignatures. Inside, the
        /// variable a is reused for every archetype: it is replaced by a new Template before each
        /// block and stored under its Arch key at the end of that block. The chained At(limb,
        /// value, weight) calls take the same arguments as the key At used in the foot pass below.
        /// Each step's last argument is that limb's weight, between 0.3 and 1 throughout this
        /// method.
        /// </summary>
        private static void Build()
        {
            // A non-null table means Build has already run, so a repeat call does nothing and
            // returns before any template is rebuilt or BuildSignatures is called again.
            if (templates != null) return;
            // The table is assigned before any entry is added, and entries are stored with the
            // indexer, so writing the same Arch twice would replace the earlier template instead
            // of throwing.
            templates = new Dictionary<Arch, Template>();

            // PUNCH — a quick jab across the body: pull back, snap forward, recover
            var a = new Template(0.25f, 0.18f);
            // In most templates HandR takes a positive first number and HandL a negative one, so
            // the two hands mirror each other. Here HandR's first step is (0.25, 0.05, -0.15) at
            // full weight, while HandL is weighted 0.7 and Torso 0.5.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f,  0.05f, -0.15f), 1f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.15f, 0.35f), 0.7f).At(MC_Pose.Limb.Torso, V(0f, -0.03f, -0.03f), 0.5f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.28f,  0.03f, -0.28f), 1f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.15f, 0.38f), 0.7f).At(MC_Pose.Limb.Torso, V(0f, -0.05f, -0.05f), 0.5f);
            // Only 0.35 of time value after the 1.00 step, HandR's third number swings from -0.28
            // to 0.70, a change of 0.98. This step is also the first in the template to weight
            // Head.
            a.At(1.35f).At(MC_Pose.Limb.HandR, V( 0.05f,  0.13f,  0.70f), 1f).At(MC_Pose.Limb.HandL, V(-0.22f, 0.05f, 0.05f), 0.7f).At(MC_Pose.Limb.Torso, V(0f, -0.02f,  0.08f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0f, 0.05f), 0.4f);
            // The closing step lowers HandR to weight 0.6 and HandL to 0.5 and leaves Torso and
            // Head unset. Feet are unset in every Punch step, so the foot pass later gives each
            // step both default feet.
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.08f,  0.10f, 0.60f), 0.6f).At(MC_Pose.Limb.HandL, V(-0.18f, 0.08f, 0.15f), 0.5f);
            templates[Arch.Punch] = a;

            // RUSH — guard up, then a flurry of alternating punches
            a = new Template(0.60f, 0.15f);
            // In the opening step both hands sit mirrored at (±0.12, 0.15, 0.30) with full weight.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.15f, 0.30f), 1f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.15f, 0.30f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.04f, 0.02f), 0.5f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.14f, 0.12f, 0.20f), 1f).At(MC_Pose.Limb.HandL, V(-0.14f, 0.12f, 0.20f), 1f);
            // From 1.12 to 1.84 the steps come every 0.18. The hand with third number 0.70
            // alternates: HandR at 1.12, 1.48 and 1.84, and HandL at 1.30 and 1.66, which makes
            // three right strikes and two left.
            a.At(1.12f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.15f, 0.70f), 1f).At(MC_Pose.Limb.HandL, V(-0.16f, 0.10f, 0.15f), 1f);
            a.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.16f, 0.10f, 0.15f), 1f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.17f, 0.70f), 1f);
            a.At(1.48f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.18f, 0.70f), 1f).At(MC_Pose.Limb.HandL, V(-0.16f, 0.10f, 0.15f), 1f);
            a.At(1.66f).At(MC_Pose.Limb.HandR, V( 0.16f, 0.10f, 0.15f), 1f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.14f, 0.70f), 1f);
            a.At(1.84f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.15f, 0.70f), 1f).At(MC_Pose.Limb.HandL, V(-0.16f, 0.10f, 0.15f), 1f);
            // The final step returns both hands to the opening third number of 0.30 at half
            // weight.
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.12f, 0.30f), 0.5f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.12f, 0.30f), 0.5f);
            templates[Arch.Rush] = a;

            // OVERHEAD — both hands lifted high, then brought down in a heavy strike
            a = new Template(0.30f, 0.22f);
            // Both hands start level at second number 0.45 with their third number at zero.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.45f,  0.00f), 1f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.45f, 0.00f), 1f).At(MC_Pose.Limb.Torso, V(0f, 0.02f, -0.03f), 0.5f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.58f, -0.12f), 1f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.58f, -0.12f), 1f).At(MC_Pose.Limb.Torso, V(0f, 0.03f, -0.07f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.02f, -0.04f), 0.4f);
            // Between 1.00 and 1.30 the hands' second number drops from 0.58 to -0.25 and the
            // third rises from -0.12 to 0.50. Torso weight climbs to 0.7 on this step.
            a.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.08f, -0.25f, 0.50f), 1f).At(MC_Pose.Limb.HandL, V(-0.08f, -0.25f, 0.50f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.10f, 0.10f), 0.7f).At(MC_Pose.Limb.Head, V(0f, -0.06f, 0.08f), 0.5f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f, -0.20f, 0.45f), 0.5f).At(MC_Pose.Limb.HandL, V(-0.10f, -0.20f, 0.45f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, -0.06f, 0.06f), 0.4f);
            templates[Arch.Overhead] = a;

            // BEAM — both hands pulled back to one side, then thrust forward together
            a = new Template(0.60f, 0.20f);
            // HandL's first number is positive here (0.18), unlike its mirrored use in most
            // templates, so both hands start on the HandR side.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.26f, -0.10f, -0.02f), 1f).At(MC_Pose.Limb.HandL, V( 0.18f, -0.06f, 0.00f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.04f, -0.04f), 0.5f);
            // This step sets FootR itself, so the foot pass keeps its value and gives this step
            // only the default FootL.
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.28f, -0.12f, -0.06f), 1f).At(MC_Pose.Limb.HandL, V( 0.20f, -0.08f, -0.03f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.06f, -0.05f), 0.6f).At(MC_Pose.Limb.FootR, V(0f, 0f, -0.10f), 0.3f);
            // At 1.20 the hands meet near the middle, at first numbers ±0.04, with their third
            // number at 0.66.
            a.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.12f, 0.66f), 1f).At(MC_Pose.Limb.HandL, V(-0.04f, 0.12f, 0.66f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.03f,  0.06f), 0.6f).At(MC_Pose.Limb.FootR, V(0f, 0f, -0.12f), 0.3f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.12f, 0.62f), 1f).At(MC_Pose.Limb.HandL, V(-0.04f, 0.12f, 0.62f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.03f,  0.05f), 0.5f);
            templates[Arch.Beam] = a;

            // THROW — one-armed wind-up, snap forward, follow through
            a = new Template(0.25f, 0.18f);
            // HandR opens raised and drawn back at (0.25, 0.35, -0.20), while HandL is held out in
            // front at weight 0.7.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0.35f, -0.20f), 1f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.15f, 0.40f), 0.7f).At(MC_Pose.Limb.Torso, V(0f, 0f, -0.04f), 0.5f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0.42f, -0.32f), 1f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.18f, 0.45f), 0.7f).At(MC_Pose.Limb.Torso, V(0f, 0f, -0.07f), 0.6f);
            // HandR swings to third number 0.65 as HandL drops to (-0.25, 0, 0) at weight 0.6.
            a.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.00f, 0.12f, 0.65f), 1f).At(MC_Pose.Limb.HandL, V(-0.25f, 0.00f, 0.00f), 0.6f).At(MC_Pose.Limb.Torso, V(0f, -0.04f, 0.08f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0f, 0.05f), 0.4f);
            // The second numbers turn slightly negative here (-0.05) for both hands, and their
            // weights fall to 0.5 and 0.4.
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.05f,-0.05f, 0.50f), 0.5f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.05f, 0.05f), 0.4f);
            templates[Arch.Throw] = a;

            // CAST — the casting hand rises and sweeps up and out, the other held low
            a = new Template(0.45f, 0.18f);
            // Only the hands are weighted at the start. HandL stays near (-0.12 to -0.15, 0.05 to
            // 0.08, 0.20 to 0.25) across all four steps at weight 0.5 or less.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.30f, 0.30f), 1f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.05f, 0.20f), 0.5f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.45f, 0.35f), 1f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.05f, 0.22f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0.02f, 0.00f), 0.3f);
            // HandR's second number climbs from 0.30 at 0.00, to 0.45 at 1.00, to 0.60 at 1.30.
            a.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.60f, 0.50f), 1f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.08f, 0.25f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0.03f, -0.02f), 0.4f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.55f, 0.48f), 0.6f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.06f, 0.22f), 0.4f);
            templates[Arch.Cast] = a;

            // POINT — one arm swings up and straight out; the gaze follows it
            a = new Template(0.45f, 0.15f);
            // HandL is held low with a negative second number and weight 0.4 throughout.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.20f, 0.40f), 1f).At(MC_Pose.Limb.HandL, V(-0.20f, -0.12f, 0.00f), 0.4f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.25f, 0.50f), 1f).At(MC_Pose.Limb.HandL, V(-0.20f, -0.15f, 0.00f), 0.4f);
            // This template uses 1.25 instead of 1.30 as its peak step.
            a.At(1.25f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.26f, 0.66f), 1f).At(MC_Pose.Limb.HandL, V(-0.20f, -0.15f, 0.00f), 0.4f).At(MC_Pose.Limb.Head, V(0f, 0f, 0.03f), 0.3f);
            // The last step sets only HandR, so HandL, Torso and Head have no entry here. The foot
            // pass still gives this step both default feet, because Point is in its list.
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.25f, 0.62f), 0.7f);
            templates[Arch.Point] = a;

            // STOMP — raise one knee with the arms out, then stamp down and slam the fists low
            a = new Template(0.30f, 0.20f);
            // FootR is set in every step but the last, and FootL never is. Stomp is not in the
            // foot pass list, so its FootL stays unset.
            a.At(0.00f).At(MC_Pose.Limb.FootR, V( 0.00f, 0.15f, 0.05f), 0.5f).At(MC_Pose.Limb.HandR, V( 0.30f,  0.20f, 0.10f), 0.6f).At(MC_Pose.Limb.HandL, V(-0.30f,  0.20f, 0.10f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,  0.03f, 0f), 0.4f);
            a.At(1.00f).At(MC_Pose.Limb.FootR, V( 0.00f, 0.25f, 0.06f), 0.6f).At(MC_Pose.Limb.HandR, V( 0.32f,  0.28f, 0.10f), 0.6f).At(MC_Pose.Limb.HandL, V(-0.32f,  0.28f, 0.10f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,  0.04f, 0f), 0.4f);
            // FootR's second number falls from 0.25 to -0.04 as both hands drop from 0.28 to
            // -0.28. Torso weight rises to 0.7.
            a.At(1.25f).At(MC_Pose.Limb.FootR, V( 0.00f,-0.04f, 0.06f), 0.7f).At(MC_Pose.Limb.HandR, V( 0.25f, -0.28f, 0.20f), 0.7f).At(MC_Pose.Limb.HandL, V(-0.25f, -0.28f, 0.20f), 0.7f).At(MC_Pose.Limb.Torso, V(0f, -0.10f, 0.05f), 0.7f).At(MC_Pose.Limb.Head, V(0f, -0.05f, 0.04f), 0.4f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.25f, -0.22f, 0.18f), 0.4f).At(MC_Pose.Limb.HandL, V(-0.25f, -0.22f, 0.18f), 0.4f).At(MC_Pose.Limb.Torso, V(0f, -0.06f, 0.03f), 0.4f);
            templates[Arch.Stomp] = a;

            // UPPERCUT — fist dropped low, then driven up high
            a = new Template(0.28f, 0.18f);
            // HandR starts low, with second number -0.28, while HandL stays out in front at weight
            // 0.6.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, -0.28f,  0.15f), 1f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.15f, 0.30f), 0.6f).At(MC_Pose.Limb.Torso, V(0f, -0.07f, 0.02f), 0.6f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.20f, -0.36f,  0.12f), 1f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.15f, 0.30f), 0.6f).At(MC_Pose.Limb.Torso, V(0f, -0.10f, 0.02f), 0.6f).At(MC_Pose.Limb.Head, V(0f, -0.03f, 0.03f), 0.4f);
            // HandR's second number jumps from -0.36 at 1.00 to 0.60 here, a change of 0.96 over
            // 0.30 of time value.
            a.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.10f,  0.60f,  0.35f), 1f).At(MC_Pose.Limb.HandL, V(-0.18f,  0.00f, 0.10f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.05f, 0.04f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.03f, -0.02f), 0.4f);
            // The last step weights only HandR and Torso. The foot pass then adds both default
            // feet.
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f,  0.50f,  0.30f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,  0.02f), 0.3f);
            templates[Arch.Uppercut] = a;

            // LUNGE — lean in with both hands drawn back, then drive one hand forward in a long lunge
            a = new Template(0.30f, 0.15f);
            // Torso is listed first here, but the order of limbs within a chain does not matter,
            // because each call names its limb. FootR is set in this first step, so the foot pass
            // adds only FootL to it.
            a.At(0.00f).At(MC_Pose.Limb.Torso, V(0f, -0.06f, 0.08f), 0.6f).At(MC_Pose.Limb.HandR, V( 0.25f, -0.08f, -0.20f), 1f).At(MC_Pose.Limb.HandL, V(-0.25f, -0.08f, -0.20f), 1f).At(MC_Pose.Limb.FootR, V(0f, 0f, -0.10f), 0.3f);
            a.At(1.00f).At(MC_Pose.Limb.Torso, V(0f, -0.09f, 0.12f), 0.6f).At(MC_Pose.Limb.HandR, V( 0.25f, -0.10f, -0.26f), 1f).At(MC_Pose.Limb.HandL, V(-0.25f, -0.10f, -0.26f), 1f).At(MC_Pose.Limb.Head, V(0f, -0.03f, 0.06f), 0.4f);
            // Here the hands split: HandR reaches third number 0.70 while HandL stays drawn back
            // at -0.15 with its weight cut to 0.6.
            a.At(1.30f).At(MC_Pose.Limb.Torso, V(0f, -0.05f, 0.12f), 0.6f).At(MC_Pose.Limb.HandR, V( 0.10f,  0.15f,  0.70f), 1f).At(MC_Pose.Limb.HandL, V(-0.26f, -0.05f, -0.15f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0f, 0.07f), 0.4f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f,  0.12f,  0.60f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, -0.03f,  0.06f), 0.4f);
            templates[Arch.Lunge] = a;

            // SLASH — one arm raised across the body, then sliced diagonally down and out
            a = new Template(0.28f, 0.18f);
            // HandR's first number is negative here (-0.12), so it starts on the HandL side.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V(-0.12f, 0.38f, 0.18f), 1f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.18f, 0.25f), 0.6f).At(MC_Pose.Limb.Torso, V(0f, -0.02f, -0.02f), 0.4f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V(-0.20f, 0.45f, 0.15f), 1f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.20f, 0.25f), 0.6f).At(MC_Pose.Limb.Torso, V(0f, -0.03f, -0.03f), 0.5f);
            // HandR crosses from first number -0.20 to 0.40 and from second number 0.45 to -0.10
            // within 0.30 of time value.
            a.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.40f, -0.10f,  0.38f), 1f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.00f, 0.20f), 0.6f).At(MC_Pose.Limb.Torso, V(0f, -0.05f, 0.08f), 0.6f).At(MC_Pose.Limb.Head, V(0f, -0.02f, 0.04f), 0.3f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.38f, -0.12f,  0.32f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, -0.03f,  0.04f), 0.3f);
            templates[Arch.Slash] = a;

            // DRAW — hand low at the opposite hip, then drawn up and out across the body
            a = new Template(0.25f, 0.20f);
            // Both hands start with negative first numbers, on the HandL side, and low, with
            // negative second numbers.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V(-0.12f, -0.18f,  0.10f), 1f).At(MC_Pose.Limb.HandL, V(-0.20f, -0.20f, 0.05f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.06f, 0.03f), 0.6f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V(-0.15f, -0.20f,  0.12f), 1f).At(MC_Pose.Limb.HandL, V(-0.20f, -0.22f, 0.05f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.09f, 0.04f), 0.6f).At(MC_Pose.Limb.Head, V(0f, -0.03f, 0.03f), 0.4f);
            // The step at 1.20, not 1.30, carries HandR from (-0.15, -0.20, 0.12) to (0.38, 0.15,
            // 0.60).
            a.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.38f,  0.15f,  0.60f), 1f).At(MC_Pose.Limb.HandL, V(-0.20f, -0.16f, 0.05f), 0.6f).At(MC_Pose.Limb.Torso, V(0f, -0.05f, 0.08f), 0.6f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.38f,  0.10f,  0.50f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, -0.03f, 0.05f), 0.3f);
            templates[Arch.Draw] = a;

            // GUARD — classic two-hand guard held out, pushed slightly forward and held
            a = new Template(0.70f, 0.15f);
            // This is the only template with no step at 1.00. Its steps are 0.00, 1.20 and 2.00,
            // and all its hand weights stay at 1.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.14f, 0.18f, 0.40f), 1f).At(MC_Pose.Limb.HandL, V(-0.14f, 0.18f, 0.40f), 1f).At(MC_Pose.Limb.Head, V(0f, -0.02f, 0.00f), 0.3f);
            // The hands' third number rises from 0.40 to 0.56, then eases to 0.54 in the last
            // step.
            a.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.13f, 0.20f, 0.56f), 1f).At(MC_Pose.Limb.HandL, V(-0.13f, 0.20f, 0.56f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.03f, 0.03f), 0.4f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.13f, 0.20f, 0.54f), 1f).At(MC_Pose.Limb.HandL, V(-0.13f, 0.20f, 0.54f), 1f);
            templates[Arch.Guard] = a;

            // SIGN — small, contained gesture with the hands close together, head tilted down
            a = new Template(0.50f, 0.20f);
            // The hands sit at first numbers ±0.06 and narrow to ±0.025 from 1.00 on. There are
            // three steps, at 0.00, 1.00 and 2.00.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.10f, 0.28f), 1f).At(MC_Pose.Limb.HandL, V(-0.06f, 0.10f, 0.28f), 1f).At(MC_Pose.Limb.Head, V(0f, -0.02f, 0.01f), 0.3f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.025f,0.14f,  0.30f), 1f).At(MC_Pose.Limb.HandL, V(-0.025f,0.14f,  0.30f), 1f).At(MC_Pose.Limb.Head, V(0f, -0.03f, 0.02f), 0.4f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.025f,0.16f,  0.30f), 1f).At(MC_Pose.Limb.HandL, V(-0.025f,0.16f,  0.30f), 1f).At(MC_Pose.Limb.Head, V(0f, -0.02f, 0.02f), 0.3f);
            templates[Arch.Sign] = a;

            // DOMAIN — both hands held close together in front and slowly raised; gaze follows the hands
            a = new Template(0.80f, 0.30f);
            // This template passes the largest first constructor argument in the table, 0.80.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.22f, 0.26f), 1f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.22f, 0.26f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.02f, 0.00f), 0.4f);
            // The hands hold first numbers ±0.025 while their second number rises from 0.22 to
            // 0.30, and reaches 0.32 in the last step.
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.025f,0.30f,  0.27f), 1f).At(MC_Pose.Limb.HandL, V(-0.025f,0.30f,  0.27f), 1f).At(MC_Pose.Limb.Head, V(0f, -0.04f, 0.02f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, -0.03f, 0.00f), 0.4f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.025f,0.32f,  0.27f), 1f).At(MC_Pose.Limb.HandL, V(-0.025f,0.32f,  0.27f), 1f).At(MC_Pose.Limb.Head, V(0f, -0.03f, 0.02f), 0.4f);
            templates[Arch.Domain] = a;

            // FLEX — hunch in, then burst outward
            a = new Template(0.55f, 0.25f);
            // Both hands start close in, at (±0.15, 0.05, 0.20), with Torso and Head lowered.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.05f, 0.20f), 1f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.05f, 0.20f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.06f, 0.02f), 0.6f).At(MC_Pose.Limb.Head, V(0f, -0.03f, 0.02f), 0.4f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.02f, 0.22f), 1f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.02f, 0.22f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.09f, 0.03f), 0.6f).At(MC_Pose.Limb.Head, V(0f, -0.04f, 0.03f), 0.5f);
            // The hands' first number widens from ±0.12 to ±0.38, and Torso and Head switch from
            // negative to positive second numbers.
            a.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.38f, -0.15f, 0.05f), 1f).At(MC_Pose.Limb.HandL, V(-0.38f, -0.15f, 0.05f), 1f).At(MC_Pose.Limb.Torso, V(0f,  0.04f, -0.02f), 0.6f).At(MC_Pose.Limb.Head, V(0f,  0.03f, -0.04f), 0.5f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.36f, -0.18f, 0.05f), 0.6f).At(MC_Pose.Limb.HandL, V(-0.36f, -0.18f, 0.05f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,  0.02f, -0.01f), 0.4f);
            templates[Arch.Flex] = a;

            // GRAB — both hands held out, then reach forward together to seize
            a = new Template(0.40f, 0.15f);
            // The first two steps weight only the hands, mirrored at first number ±0.16 and then
            // ±0.15.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.16f, 0.10f, 0.35f), 1f).At(MC_Pose.Limb.HandL, V(-0.16f, 0.10f, 0.35f), 1f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.10f, 0.38f), 1f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.10f, 0.38f), 1f);
            // Both hands reach third number 0.75, the largest in the table, and Head is weighted
            // 0.5 on this step.
            a.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.05f, 0.75f), 1f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.05f, 0.75f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.02f, 0.06f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0f, 0.08f), 0.5f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.05f, 0.70f), 0.7f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.05f, 0.70f), 0.7f);
            templates[Arch.Grab] = a;

            // SPIN — crouch with the feet apart, then both arms swing out and around in a full circle
            a = new Template(0.60f, 0.18f);
            // Spin sets its own feet at 1.00 and is not in the foot pass list, so its other steps
            // keep no foot entries.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.05f, 0.15f), 1f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.05f, 0.15f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.05f, 0f), 0.5f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.02f, 0.10f), 1f).At(MC_Pose.Limb.HandL, V(-0.20f, 0.02f, 0.10f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.08f, 0f), 0.6f).At(MC_Pose.Limb.FootR, V( 0.06f, 0f, 0f), 0.3f).At(MC_Pose.Limb.FootL, V(-0.06f, 0f, 0f), 0.3f);
            // From 1.15 to 1.75, every 0.20, HandR visits four points at distance 0.55 from the
            // centre in the first and third numbers: (0.55, 0), (0, 0.55), (-0.55, 0), then (0,
            // -0.55). HandL always takes the opposite point.
            a.At(1.15f).At(MC_Pose.Limb.HandR, V( 0.55f, 0.10f, 0.00f), 1f).At(MC_Pose.Limb.HandL, V(-0.55f, 0.10f, 0.00f), 1f);
            // HandL's third number is negative here (-0.55), the mirror of HandR's 0.55, as the
            // pair rotates.
            a.At(1.35f).At(MC_Pose.Limb.HandR, V( 0.00f, 0.10f, 0.55f), 1f).At(MC_Pose.Limb.HandL, V( 0.00f, 0.10f,-0.55f), 1f);
            a.At(1.55f).At(MC_Pose.Limb.HandR, V(-0.55f, 0.10f, 0.00f), 1f).At(MC_Pose.Limb.HandL, V( 0.55f, 0.10f, 0.00f), 1f);
            a.At(1.75f).At(MC_Pose.Limb.HandR, V( 0.00f, 0.10f,-0.55f), 1f).At(MC_Pose.Limb.HandL, V( 0.00f, 0.10f, 0.55f), 1f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.50f, 0.05f, 0.05f), 0.5f).At(MC_Pose.Limb.HandL, V(-0.50f, 0.05f, 0.05f), 0.5f);
            templates[Arch.Spin] = a;

            // LEAP — crouch with the arms swung back, then spring up with the arms raised and the feet lifted
            a = new Template(0.40f, 0.20f);
            // Both hands start back and low at (±0.22, -0.15, -0.20) with Torso weighted 0.6.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.22f, -0.15f, -0.20f), 1f).At(MC_Pose.Limb.HandL, V(-0.22f, -0.15f, -0.20f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.08f, 0.04f), 0.6f).At(MC_Pose.Limb.Head, V(0f, -0.03f, 0.04f), 0.4f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.24f, -0.20f, -0.30f), 1f).At(MC_Pose.Limb.HandL, V(-0.24f, -0.20f, -0.30f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.12f, 0.05f), 0.7f);
            // The hands' second number jumps from -0.20 to 0.60, and both feet lift to second
            // number 0.22 in the same step.
            a.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.15f,  0.60f,  0.15f), 1f).At(MC_Pose.Limb.HandL, V(-0.15f,  0.60f,  0.15f), 1f).At(MC_Pose.Limb.Torso, V(0f, 0.04f, 0f), 0.5f).At(MC_Pose.Limb.FootR, V(0f, 0.22f,  0.08f), 0.5f).At(MC_Pose.Limb.FootL, V(0f, 0.22f,  0.08f), 0.5f);
            // The feet stay weighted at 0.3 in the last step, with second number 0.12.
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.20f,  0.30f,  0.20f), 0.5f).At(MC_Pose.Limb.HandL, V(-0.20f,  0.30f,  0.20f), 0.5f).At(MC_Pose.Limb.FootR, V(0f, 0.12f,  0.05f), 0.3f).At(MC_Pose.Limb.FootL, V(0f, 0.12f,  0.05f), 0.3f);
            templates[Arch.Leap] = a;

            // DIVE — arms lifted, then the body pitches forward with both hands out and the feet kicking back
            a = new Template(0.40f, 0.15f);
            // The hands start mirrored at (±0.12, 0.15, 0.20), and Torso is weighted lightly at
            // 0.4.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.12f,  0.15f,  0.20f), 1f).At(MC_Pose.Limb.HandL, V(-0.12f,  0.15f,  0.20f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.03f, 0.02f), 0.4f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.12f,  0.25f,  0.15f), 1f).At(MC_Pose.Limb.HandL, V(-0.12f,  0.25f,  0.15f), 1f).At(MC_Pose.Limb.Torso, V(0f, 0f, -0.03f), 0.5f);
            // Both feet are set to (0, 0.12, -0.15) at weight 0.4, while Torso's third number
            // reaches 0.14 at weight 0.7.
            a.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.06f, -0.20f,  0.65f), 1f).At(MC_Pose.Limb.HandL, V(-0.06f, -0.20f,  0.65f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.08f, 0.14f), 0.7f).At(MC_Pose.Limb.Head, V(0f, -0.05f, 0.10f), 0.5f).At(MC_Pose.Limb.FootR, V(0f, 0.12f, -0.15f), 0.4f).At(MC_Pose.Limb.FootL, V(0f, 0.12f, -0.15f), 0.4f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.06f, -0.20f,  0.60f), 0.5f).At(MC_Pose.Limb.HandL, V(-0.06f, -0.20f,  0.60f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, -0.05f, 0.08f), 0.4f);
            templates[Arch.Dive] = a;

            // TWO-HANDED — both hands raised high together, then swung down and forward with a step
            a = new Template(0.30f, 0.22f);
            // The hands are not mirrored here: HandR is at first number 0.05 and HandL at -0.02,
            // with HandL set slightly lower.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.05f,  0.45f,  0.00f), 1f).At(MC_Pose.Limb.HandL, V(-0.02f,  0.40f,  0.00f), 1f).At(MC_Pose.Limb.Torso, V(0f, 0.02f, -0.03f), 0.5f);
            // The feet split: FootL's third number is positive (0.12) and FootR's negative
            // (-0.10). The gap widens to 0.16 and -0.14 at 1.30.
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.05f,  0.55f, -0.18f), 1f).At(MC_Pose.Limb.HandL, V(-0.02f,  0.50f, -0.16f), 1f).At(MC_Pose.Limb.Torso, V(0f, 0.03f, -0.07f), 0.6f).At(MC_Pose.Limb.FootL, V(0f, 0f, 0.12f), 0.35f).At(MC_Pose.Limb.FootR, V(0f, 0f, -0.10f), 0.35f);
            a.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.04f, -0.10f,  0.55f), 1f).At(MC_Pose.Limb.HandL, V(-0.02f, -0.06f,  0.45f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.10f, 0.12f), 0.7f).At(MC_Pose.Limb.Head, V(0f, -0.05f, 0.08f), 0.5f).At(MC_Pose.Limb.FootL, V(0f, 0f, 0.16f), 0.4f).At(MC_Pose.Limb.FootR, V(0f, 0f, -0.14f), 0.4f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.05f, -0.08f,  0.50f), 0.5f).At(MC_Pose.Limb.HandL, V(-0.02f, -0.05f,  0.42f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, -0.06f, 0.07f), 0.4f);
            templates[Arch.TwoHand] = a;

            // THRUST — both hands drawn back at one side, then a forward stab with a long step
            a = new Template(0.30f, 0.18f);
            // Both hands have positive or zero first numbers, so they sit on the HandR side, with
            // HandL ahead of HandR.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, -0.08f, -0.12f), 1f).At(MC_Pose.Limb.HandL, V( 0.02f, -0.05f,  0.10f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.04f, -0.03f), 0.5f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.22f, -0.10f, -0.22f), 1f).At(MC_Pose.Limb.HandL, V( 0.02f, -0.06f,  0.05f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.06f, -0.05f), 0.6f).At(MC_Pose.Limb.FootR, V(0f, 0f, -0.12f), 0.35f);
            // FootL reaches third number 0.20 at weight 0.45, the largest foot offset and weight
            // in the table.
            a.At(1.25f).At(MC_Pose.Limb.HandR, V( 0.08f,  0.05f,  0.72f), 1f).At(MC_Pose.Limb.HandL, V( 0.00f,  0.03f,  0.48f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.06f, 0.12f), 0.7f).At(MC_Pose.Limb.FootL, V(0f, 0f, 0.20f), 0.45f).At(MC_Pose.Limb.FootR, V(0f, 0f, -0.15f), 0.4f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.08f,  0.04f,  0.62f), 0.5f).At(MC_Pose.Limb.HandL, V( 0.00f,  0.02f,  0.42f), 0.5f);
            templates[Arch.Thrust] = a;

            // SEALS — the hands weave through small alternating seals, head lowered, then push forward
            a = new Template(0.35f, 0.40f);
            // This is the only template with steps between 0.00 and 1.00, at 0.25, 0.50 and 0.75.
            // Its second constructor argument of 0.40 is also the largest in the table.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.10f, 0.28f), 1f).At(MC_Pose.Limb.HandL, V(-0.04f, 0.10f, 0.28f), 1f).At(MC_Pose.Limb.Head, V(0f, -0.02f, 0.02f), 0.3f);
            // Across these steps the hands trade height: the raised hand alternates between HandR
            // and HandL, with second numbers between 0.08 and 0.20.
            a.At(0.25f).At(MC_Pose.Limb.HandR, V(-0.02f, 0.16f, 0.27f), 1f).At(MC_Pose.Limb.HandL, V( 0.02f, 0.08f, 0.30f), 1f);
            a.At(0.50f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.08f, 0.31f), 1f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.16f, 0.26f), 1f);
            a.At(0.75f).At(MC_Pose.Limb.HandR, V( 0.01f, 0.20f, 0.25f), 1f).At(MC_Pose.Limb.HandL, V(-0.01f, 0.12f, 0.29f), 1f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.025f,0.14f,  0.30f), 1f).At(MC_Pose.Limb.HandL, V(-0.025f,0.14f,  0.30f), 1f).At(MC_Pose.Limb.Head, V(0f, -0.03f, 0.03f), 0.4f);
            // Both hands move from third number 0.30 to 0.48 and Torso is added at weight 0.4.
            a.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.03f, 0.15f, 0.48f), 1f).At(MC_Pose.Limb.HandL, V(-0.03f, 0.15f, 0.48f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.02f, 0.05f), 0.4f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.03f, 0.14f,  0.40f), 0.6f).At(MC_Pose.Limb.HandL, V(-0.03f, 0.14f,  0.40f), 0.6f);
            templates[Arch.Seals] = a;

            // SPRINT — arms swept back, body and head leaning forward, held
            a = new Template(0.30f, 0.12f);
            // Hands are swept back with negative third numbers in every step, and Torso is
            // weighted 0.75, rising to 0.8.
            a.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.28f, 0.00f, -0.30f), 1f).At(MC_Pose.Limb.HandL, V(-0.28f, 0.00f, -0.30f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.10f, 0.12f), 0.75f).At(MC_Pose.Limb.Head, V(0f, -0.03f, 0.10f), 0.5f);
            a.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.00f, -0.34f), 1f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.00f, -0.34f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.12f, 0.14f), 0.8f).At(MC_Pose.Limb.Head, V(0f, -0.04f, 0.10f), 0.5f);
            // The 1.50 step repeats the hand and Torso values of 1.00 but drops Head, so the pose
            // is held between the two steps.
            a.At(1.50f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.00f, -0.34f), 1f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.00f, -0.34f), 1f).At(MC_Pose.Limb.Torso, V(0f, -0.12f, 0.14f), 0.8f);
            a.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.28f, 0.00f, -0.30f), 0.5f).At(MC_Pose.Limb.HandL, V(-0.28f, 0.00f, -0.30f), 0.5f);
            templates[Arch.Sprint] = a;

            // Plug the default foot limbs into Punch / Beam / Slash / Lunge / Draw / Throw / Overhead / Uppercut / Point / Rush
            foreach (var set in new[] { Arch.Punch, Arch.Beam, Arch.Slash, Arch.Lunge,
                Arch.Draw, Arch.Throw, Arch.Overhead, Arch.Uppercut, Arch.Point, Arch.Rush })
                foreach (var st in templates[set].Steps)
                {
                    // A foot whose weight is zero or less counts as unset, and an explicit foot
                    // entry is kept. For example, Beam's step at 1.00 has FootR (0, 0, -0.10) at
                    // 0.3, so it gains only the FootL default (-0.02, 0, 0.12). The weight array
                    // is indexed by the limb's enum value.
                    if (st.key.weight[(int)MC_Pose.Limb.FootL] <= 0f)
                        st.key.At(MC_Pose.Limb.FootL, V(-0.02f, 0f, 0.12f), 0.3f);
                    // The FootR default (0.02, 0, -0.10) mirrors the FootL default in its first
                    // number but takes a negative third number. Both defaults are weighted 0.3.
                    if (st.key.weight[(int)MC_Pose.Limb.FootR] <= 0f)
                        st.key.At(MC_Pose.Limb.FootR, V( 0.02f, 0f, -0.10f), 0.3f);
                }

            // Called last, after every template and the foot defaults are in place, and only on
            // the call that created the table.
            BuildSignatures();
        }
    }
}
