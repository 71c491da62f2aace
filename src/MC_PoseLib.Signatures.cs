/*
 * Fills the static `signatures` dictionary with named `Template` values, each built in its own
 * braced block around a local `_t`. Each block makes one `new Template` from two float arguments.
 * It then adds rows: each row calls `_t.At` with one float and chains further `At` calls, each
 * passing an `MC_Pose.Limb`, the result of `V` on three floats, and one more float. The finished
 * `_t` is stored under one or more names. Keys are compared with
 * `StringComparer.OrdinalIgnoreCase`, so lookups ignore letter case. Each call replaces
 * `signatures` with a fresh dictionary, so entries from an earlier call are discarded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    #region Move signature library
    public static partial class MC_PoseLib
    {
        /// <summary>
        /// Takes no input and returns nothing; its whole effect is the new contents of
        /// `signatures`. The braces around each block give it its own scope, which is what lets
        /// every block declare `var _t` again without a name clash. To add an entry, copy a block,
        /// keep its braces, and end it with a `signatures[...] = _t` assignment. In these comments,
        /// a limb's first, second and third argument are the three floats passed to `V` for it, and
        /// its weight is the float after that.
        /// </summary>
        private static void BuildSignatures()
        {
            // The new dictionary starts empty, and the indexer setter used below overwrites an
            // existing key instead of throwing. If a name is assigned twice, the later block's
            // `_t` wins. Because keys ignore letter case, "chidori" and "Chidori" count as the
            // same key.
            signatures = new Dictionary<string, Template>(StringComparer.OrdinalIgnoreCase);
            { var _t = new Template(0.6f, 0.35f);
                // In every block the single-float `_t.At` calls rise from 0.00 to 2.00; here the
                // rows are 0.00, 0.60, 1.00, 1.25 and 2.00. In the first three rows HandR and
                // HandL are sign-mirrored: same second and third arguments, negated first argument
                // (0.42/-0.42, 0.45/-0.45, 0.03/-0.03). Both hands have weight 1.0.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.42f, 0.12f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.42f, 0.12f, 0.20f), 1.0f).At(MC_Pose.Limb.Head, V(0f,0.01f,0f), 0.3f);
                // Torso enters at this row with weight 0.4, and Head, set at 0.00, is not listed.
                // A row names only the limbs it sets; it does not have to repeat all six.
                _t.At(0.60f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.15f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.45f, 0.15f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,0.02f,-0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.03f, 0.15f, 0.38f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.03f, 0.15f, 0.38f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f,0.02f), 0.4f);
                // The mirror breaks at 1.25. HandR's third argument jumps from 0.38 to 0.66, while
                // HandL drops back to (-0.15, 0.05, 0.20) with weight 0.6.
                _t.At(1.25f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.20f, 0.66f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.05f, 0.20f), 0.6f).At(MC_Pose.Limb.Head, V(0f,0f,0.03f), 0.3f);
                // The closing row keeps HandR near its 1.25 value (third argument 0.66 to 0.62)
                // and lowers HandL's weight again, from 0.6 to 0.5.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.20f, 0.62f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.05f, 0.20f), 0.5f);
                signatures["Hollow Purple"] = _t; }
            { var _t = new Template(0.6f, 0.3f);
                // Rows at 0.00, 1.00, 1.20 and 2.00. Every row lists both feet, mirrored in the
                // third argument: 0.16/-0.16 at 0.00, rising to 0.20/-0.20 at 1.20. The feet have
                // weight 0.5 until the last row lowers it to 0.4.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.28f,-0.12f,-0.05f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.20f,-0.08f,-0.02f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f,-0.05f), 0.6f).At(MC_Pose.Limb.FootL, V(-0.08f,0f, 0.16f), 0.5f).At(MC_Pose.Limb.FootR, V(0.08f,0f,-0.16f), 0.5f);
                // At 0.00 and 1.00 both hands have positive first arguments (HandR 0.28 then 0.32,
                // HandL 0.20 then 0.24) and negative third ones. This differs from the
                // sign-mirrored pairs of Hollow Purple.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.32f,-0.16f,-0.12f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.24f,-0.12f,-0.08f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.10f,-0.08f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.03f,-0.02f), 0.4f).At(MC_Pose.Limb.FootL, V(-0.08f,0f, 0.18f), 0.5f).At(MC_Pose.Limb.FootR, V(0.08f,0f,-0.18f), 0.5f);
                // Only 0.20 after the previous row, HandR's third argument goes from -0.12 to
                // 0.68, a change of 0.80. The hands also switch to a mirrored pair at 0.03/-0.03.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.03f, 0.10f, 0.68f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.03f, 0.10f, 0.68f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.05f, 0.08f), 0.7f).At(MC_Pose.Limb.Head, V(0f,0f, 0.04f), 0.4f).At(MC_Pose.Limb.FootL, V(-0.08f,0f, 0.20f), 0.5f).At(MC_Pose.Limb.FootR, V(0.08f,0f,-0.20f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.03f, 0.10f, 0.64f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.03f, 0.10f, 0.64f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.06f), 0.6f).At(MC_Pose.Limb.FootL, V(-0.08f,0f, 0.18f), 0.4f).At(MC_Pose.Limb.FootR, V(0.08f,0f,-0.18f), 0.4f);
                // Both names receive this block's `_t`. A lookup of "Kamehameha" or "Galick Gun",
                // in any letter case, yields the Template built from the rows above, and editing
                // those rows changes both.
                signatures["Kamehameha"] = _t; signatures["Galick Gun"] = _t; }
            { var _t = new Template(0.6f, 0.3f);
                // In all four rows the hands are sign-mirrored in the first argument (0.50, 0.55,
                // 0.04, 0.04), so HandL is HandR with that argument negated. Keep the pair in step
                // when editing.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.50f, 0.20f, 0.00f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.50f, 0.20f, 0.00f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,0.02f,-0.04f), 0.5f).At(MC_Pose.Limb.Head, V(0f,0.02f,-0.03f), 0.4f);
                // The feet appear in this row only, at weight 0.4. They are not listed at 1.20 or
                // 2.00.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.55f, 0.22f,-0.08f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.55f, 0.22f,-0.08f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,0.03f,-0.06f), 0.6f).At(MC_Pose.Limb.FootL, V(-0.06f,0f, 0.14f), 0.4f).At(MC_Pose.Limb.FootR, V(0.06f,0f,-0.14f), 0.4f);
                // From 1.00 to 1.20 the hands' first argument falls from 0.55 to 0.04, while the
                // third rises from -0.08 to 0.65.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.15f, 0.65f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.04f, 0.15f, 0.65f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.07f), 0.6f);
                // The last row lists only the hands, with the third argument eased back from 0.65
                // to 0.62.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.15f, 0.62f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.04f, 0.15f, 0.62f), 1.0f);
                signatures["Final Flash"] = _t; }
            { var _t = new Template(0.3f, 0.35f);
                // Seven rows, four of them before 1.00, at 0.00 to 0.75 in steps of 0.25. Through
                // those four rows HandL repeats the same value (-0.02, 0.02, 0.38), while HandR's
                // first argument swings 0.08, -0.08, -0.04, 0.09.
                _t.At(0.00f).At(MC_Pose.Limb.HandL, V(-0.02f,0.02f, 0.38f), 1.0f).At(MC_Pose.Limb.HandR, V( 0.08f,0.14f, 0.36f), 1.0f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.03f), 0.4f);
                _t.At(0.25f).At(MC_Pose.Limb.HandL, V(-0.02f,0.02f, 0.38f), 1.0f).At(MC_Pose.Limb.HandR, V(-0.08f,0.12f, 0.44f), 1.0f);
                _t.At(0.50f).At(MC_Pose.Limb.HandL, V(-0.02f,0.02f, 0.38f), 1.0f).At(MC_Pose.Limb.HandR, V(-0.04f,0.13f, 0.30f), 1.0f);
                _t.At(0.75f).At(MC_Pose.Limb.HandL, V(-0.02f,0.02f, 0.38f), 1.0f).At(MC_Pose.Limb.HandR, V( 0.09f,0.12f, 0.42f), 1.0f);
                // At 1.00 HandL leaves its fixed value for (0.04, 0.04, 0.30). FootR is added with
                // third argument -0.12.
                _t.At(1.00f).At(MC_Pose.Limb.HandL, V( 0.04f,0.04f, 0.30f), 1.0f).At(MC_Pose.Limb.HandR, V( 0.18f,0.06f, 0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.04f), 0.6f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.12f), 0.4f);
                // This is the only row in the block that lists all six limbs. HandR's third
                // argument reaches 0.74 and HandL's weight falls to 0.6.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.10f, 0.74f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.02f, 0.00f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.14f), 0.7f).At(MC_Pose.Limb.Head, V(0f,0f, 0.07f), 0.5f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.20f), 0.5f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.16f), 0.4f);
                // The final row lowers HandR's weight from 1.0 to 0.6 and drops HandL, Head and
                // both feet.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.10f, 0.65f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.08f), 0.4f);
                signatures["Rasengan"] = _t; }
            { var _t = new Template(0.30f, 0.3f);
                // Rows at 0.00, 1.00, 1.25 and 2.00. In the first two, both hands have positive
                // first and negative second arguments (HandR 0.30/-0.28, then 0.32/-0.32). Torso's
                // weight rises from 0.6 to 0.7.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.28f,-0.12f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.22f,-0.24f,-0.04f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.04f), 0.6f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.04f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.32f,-0.32f,-0.20f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.24f,-0.27f,-0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.12f, 0.08f), 0.7f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.15f), 0.45f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.15f), 0.45f);
                // In the 0.25 between rows, HandR's third argument goes from -0.20 to 0.75. HandL
                // crosses to a negative first argument (-0.25) with weight 0.6, and all six limbs
                // are listed.
                _t.At(1.25f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.12f, 0.75f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f,-0.10f,-0.15f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.16f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.01f, 0.08f), 0.5f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.22f), 0.5f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.18f), 0.45f);
                // The closing row keeps only HandR at weight 0.6 and Torso at weight 0.5.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.12f, 0.66f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.10f), 0.5f);
                signatures["Chidori"] = _t; }
            { var _t = new Template(0.25f, 0.2f);
                // Four rows. HandL has weight 0.7 in every row it appears, below HandR's 1.0.
                // FootR never appears in this block, and FootL appears only at 1.30.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.28f,-0.10f,-0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.15f, 0.35f), 0.7f).At(MC_Pose.Limb.Torso, V(0f,-0.07f,-0.03f), 0.6f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.14f,-0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.15f, 0.40f), 0.7f).At(MC_Pose.Limb.Torso, V(0f,-0.10f,-0.05f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.02f), 0.4f);
                // HandR's third argument moves from -0.30 at 1.00 to 0.72 at 1.30, a change of
                // 1.02 over a gap of 0.30.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.02f, 0.20f, 0.72f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f,-0.05f,-0.05f), 0.7f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.12f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.01f, 0.06f), 0.5f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.18f), 0.45f);
                // HandL is dropped at 2.00, and HandR's weight falls to 0.6.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.18f, 0.60f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.06f), 0.4f);
                signatures["Black Flash"] = _t; }
            { var _t = new Template(0.40f, 0.35f);
                // Rows at 0.00, 1.00, 1.20 and 2.00. The feet are listed at 0.00 and 1.20 but not
                // at 1.00, so a row's limb list need not carry forward from the row before.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.22f, 0.00f,-0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.10f, 0.30f), 0.7f).At(MC_Pose.Limb.Torso, V(0f,-0.05f,-0.02f), 0.6f).At(MC_Pose.Limb.FootL, V(-0.05f,0f, 0.15f), 0.45f).At(MC_Pose.Limb.FootR, V(0.05f,0f,-0.15f), 0.45f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.24f,-0.02f,-0.36f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.10f, 0.34f), 0.7f).At(MC_Pose.Limb.Torso, V(0f,-0.08f,-0.04f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0f), 0.4f);
                // Over the 0.20 gap, HandR's third argument goes from -0.36 to 0.78, and HandL's
                // first argument falls from -0.10 to -0.24.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.03f, 0.12f, 0.78f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.24f, 0.00f,-0.08f), 0.7f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.12f), 0.7f).At(MC_Pose.Limb.FootL, V(-0.05f,0f, 0.20f), 0.5f).At(MC_Pose.Limb.FootR, V(0.05f,0f,-0.18f), 0.5f);
                // HandR keeps weight 1.0 in this last row, whereas the Chidori and Black Flash
                // blocks lower it to 0.6.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.03f, 0.12f, 0.72f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.08f), 0.5f);
                signatures["Serious Punch"] = _t; }
            { var _t = new Template(0.35f, 0.30f);
                // Four rows. HandR starts with second argument 0.35, rising to 0.45 at 1.00. At
                // 1.30 that argument drops to 0, while the third goes from -0.32 to 0.75.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.35f,-0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.18f, 0.10f, 0.35f), 0.7f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.05f), 0.6f);
                // FootR enters alone at 1.00 with third argument -0.15. FootL joins at 1.30.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.32f, 0.45f,-0.32f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.12f, 0.42f), 0.7f).At(MC_Pose.Limb.Torso, V(0f, 0.03f,-0.08f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.02f,-0.03f), 0.4f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.15f), 0.45f);
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.04f, 0f, 0.75f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.28f,-0.05f,-0.05f), 0.7f).At(MC_Pose.Limb.Torso, V(0f,-0.10f, 0.14f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.04f, 0.08f), 0.5f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.22f), 0.5f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.18f), 0.45f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0f, 0.68f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.08f), 0.5f);
                // "Detroit Smash" and "United States of Smash" both receive this block's `_t`, so
                // editing the rows above changes what both keys hold.
                signatures["Detroit Smash"] = _t; signatures["United States of Smash"] = _t; }
            { var _t = new Template(0.40f, 0.50f);
                // No row in this block lists a foot. Every row sets both hands as a mirrored pair
                // (first argument 0.14, 0.16, 0.10, 0.10). The hands' second argument peaks at
                // 0.70 at 1.00 and drops to 0.20 by 1.30.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.14f, 0.60f, 0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.14f, 0.60f, 0.05f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.04f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.16f, 0.70f, 0f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.16f, 0.70f, 0f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.05f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.03f,-0.04f), 0.5f);
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.20f, 0.62f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.20f, 0.62f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.10f), 0.6f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.06f), 0.4f);
                // Both hands fall to weight 0.6 in the closing row, and nothing else is listed.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.15f, 0.55f), 0.6f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.15f, 0.55f), 0.6f);
                signatures["Spirit Bomb"] = _t; }
            { var _t = new Template(0.35f, 0.25f);
                // The two hands share a sign in the first argument throughout. It is positive in
                // the first two rows (HandR 0.28 at 1.00, HandL 0.18 then 0.20) and negative in
                // both from 1.30 (-0.30 and -0.36).
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0.42f,-0.05f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.18f, 0.36f, 0f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f,-0.03f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.28f, 0.52f,-0.15f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.20f, 0.46f,-0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.06f), 0.6f).At(MC_Pose.Limb.FootL, V(-0.04f,0f, 0.14f), 0.4f).At(MC_Pose.Limb.FootR, V(0.04f,0f,-0.12f), 0.4f);
                // Across 1.00 to 1.30, HandR's first argument flips from 0.28 to -0.30 and its
                // second from 0.52 to -0.15. All six limbs are listed in this row.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V(-0.30f,-0.15f, 0.50f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.36f,-0.10f, 0.40f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.10f, 0.12f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.04f, 0.06f), 0.4f).At(MC_Pose.Limb.FootL, V(-0.04f,0f, 0.20f), 0.5f).At(MC_Pose.Limb.FootR, V(0.04f,0f,-0.15f), 0.45f);
                // The last row keeps both hands at the reduced weight 0.5.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V(-0.28f,-0.12f, 0.45f), 0.5f).At(MC_Pose.Limb.HandL, V(-0.34f,-0.08f, 0.36f), 0.5f);
                signatures["Getsuga"] = _t; }
            { var _t = new Template(0.60f, 0.40f);
                // HandL has weight 0.5 in each row it appears and stays close to one spot (first
                // argument -0.18 to -0.20). No feet are listed in this block.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.36f, 0.14f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.18f, 0f, 0.10f), 0.5f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.03f, 0.38f, 0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.18f, 0f, 0.10f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0f), 0.4f);
                // Between 1.00 and 1.20, HandR's third argument rises from 0.12 to 0.70 and its
                // second drops from 0.38 to 0.24.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.24f, 0.70f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.05f, 0.05f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.06f), 0.5f);
                // The 2.00 row lists HandR alone.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.24f, 0.66f), 1.0f);
                signatures["Special Beam Cannon"] = _t; }
            { var _t = new Template(0.30f, 0.35f);
                // Rows at 0.00, 1.00, 1.30 and 2.00. HandR opens with a high second argument
                // (0.60, then 0.65), and HandL has weight 0.6.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.60f, 0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.18f, 0.15f, 0.30f), 0.6f).At(MC_Pose.Limb.Torso, V(0f, 0.01f,-0.03f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.65f,-0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.18f, 0.38f), 0.6f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.07f), 0.6f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.14f), 0.4f);
                // Between 1.00 and 1.30, HandR's second argument drops from 0.65 to 0.15 and its
                // third goes from -0.12 to 0.68. FootL appears here, and FootR appears only at
                // 1.00.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.02f, 0.15f, 0.68f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.26f,-0.02f, 0f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.12f), 0.7f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.20f), 0.45f);
                // The closing row is HandR alone at weight 0.5.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.04f, 0f, 0.55f), 0.5f);
                signatures["Rasenshuriken"] = _t; }
            { var _t = new Template(0.25f, 0.35f);
                // The first row lists all six limbs. Both hands start with negative first and
                // second arguments, Torso has weight 0.7, and the feet are mirrored 0.20/-0.20 in
                // the third argument.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V(-0.10f,-0.22f, 0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.24f, 0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.12f, 0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.04f, 0.05f), 0.5f).At(MC_Pose.Limb.FootL, V(-0.06f,0f, 0.20f), 0.5f).At(MC_Pose.Limb.FootR, V(0.06f,0f,-0.20f), 0.5f);
                // Weights here are finer than tenths: Torso 0.75 and both feet 0.55, as the feet
                // widen to 0.22/-0.22.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V(-0.12f,-0.25f, 0.14f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.26f, 0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.15f, 0.08f), 0.75f).At(MC_Pose.Limb.FootL, V(-0.06f,0f, 0.22f), 0.55f).At(MC_Pose.Limb.FootR, V(0.06f,0f,-0.22f), 0.55f);
                // In the 0.15 gap to this row, HandR's first argument flips from -0.12 to 0.45 and
                // its second from -0.25 to 0.12.
                _t.At(1.15f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.12f, 0.55f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.18f, 0.02f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.10f, 0.14f), 0.7f);
                // The final row keeps HandR at weight 0.5 and Torso at 0.4.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.42f, 0.08f, 0.45f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.08f), 0.4f);
                signatures["Thunderclap"] = _t; }
            { var _t = new Template(0.25f, 0.18f);
                // The first row lists only the two hands. HandL repeats the same value (-0.15,
                // 0.00, 0.15) at 0.00 and 1.00, each time at weight 0.5.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.30f, 0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.00f, 0.15f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.35f, 0.38f, 0.08f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.00f, 0.15f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0f,-0.02f), 0.4f);
                // Over 0.20, HandR's first argument flips from 0.35 to -0.30 and its third goes
                // from 0.08 to 0.50.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V(-0.30f, 0.15f, 0.50f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.18f,-0.02f, 0.10f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.05f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V(-0.28f, 0.12f, 0.45f), 0.6f);
                // "Dismantle" and "Cleave" both get this block's `_t`. They are different keys
                // from "Sukuna Dismantle" and "Sukuna Cleave" further down, which have blocks of
                // their own.
                signatures["Dismantle"] = _t; signatures["Cleave"] = _t; }
            { var _t = new Template(0.90f, 0.35f);
                // There are only three rows (0.00, 1.00, 2.00), and the first Template argument,
                // 0.90, is the largest used in this method. HandL keeps weight 0.4 in all three
                // rows.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.30f, 0.22f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f,-0.05f, 0.05f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.34f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.16f,-0.08f, 0.03f), 0.4f).At(MC_Pose.Limb.Head, V(0f,0f,-0.01f), 0.4f);
                // The hand values here equal those at 1.00 exactly, so the 1.00 values hold
                // through 2.00. Head, listed at 1.00, is left out.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.34f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.16f,-0.08f, 0.03f), 0.4f);
                // "Infinite Void" and "Unlimited Void" both receive this block's `_t`.
                signatures["Infinite Void"] = _t; signatures["Unlimited Void"] = _t; }
            { var _t = new Template(0.90f, 0.35f);
                // Uses the same Template arguments (0.90, 0.35) and three-row layout as the Void
                // block above. Here the hands are mirrored with small first arguments (0.03/-0.03,
                // then 0.02/-0.02), and Head appears in every row.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.03f, 0.12f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.03f, 0.12f, 0.30f), 1.0f).At(MC_Pose.Limb.Head, V(0f,-0.04f, 0.03f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.02f, 0.14f, 0.34f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.02f, 0.14f, 0.34f), 1.0f).At(MC_Pose.Limb.Head, V(0f,-0.05f, 0.04f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.02f), 0.4f);
                // The hands repeat their 1.00 values, and Head's weight steps back from 0.5 to
                // 0.4.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.02f, 0.14f, 0.34f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.02f, 0.14f, 0.34f), 1.0f).At(MC_Pose.Limb.Head, V(0f,-0.04f, 0.03f), 0.4f);
                signatures["Malevolent Shrine"] = _t; }
            { var _t = new Template(0.55f, 0.20f);
                // Seven rows. The first lists all six limbs, and HandL has weight 1.0 here, unlike
                // the lower HandL weights in the Chidori or Serious Punch blocks.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.05f,-0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.38f, 0.20f, 0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.08f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.05f), 0.4f).At(MC_Pose.Limb.FootL, V(-0.03f,0f, 0.16f), 0.45f).At(MC_Pose.Limb.FootR, V(0.03f,0f,-0.14f), 0.45f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.32f,-0.08f,-0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.40f, 0.22f, 0.28f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.10f, 0.10f), 0.75f);
                // From 1.15 the hands alternate every 0.25. At 1.15 and 1.65, HandR takes (0.05,
                // 0.15, 0.72) and HandL (-0.30, 0.05, -0.12). At 1.40 and 1.90 the roles swap:
                // HandR (0.30, 0.00, -0.15) and HandL (-0.05, 0.14, 0.72).
                _t.At(1.15f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.15f, 0.72f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.05f,-0.12f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.14f), 0.7f);
                // Torso repeats its 1.15 value here and is then dropped, so the two later
                // alternating rows list only hands.
                _t.At(1.40f).At(MC_Pose.Limb.HandR, V( 0.30f, 0f,-0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.14f, 0.72f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.14f), 0.7f);
                _t.At(1.65f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.15f, 0.72f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.05f,-0.12f), 1.0f);
                _t.At(1.90f).At(MC_Pose.Limb.HandR, V( 0.30f, 0f,-0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.14f, 0.72f), 1.0f);
                // Only 0.10 after the last alternating row, both hands settle into a mirrored pair
                // (0.20/-0.20) at weight 0.5.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.05f, 0.20f), 0.5f).At(MC_Pose.Limb.HandL, V(-0.20f, 0.05f, 0.20f), 0.5f);
                signatures["Frame Rush"] = _t; }
            { var _t = new Template(0.30f, 0.10f);
                // The second Template argument, 0.10, is the smallest so far. The hands stay
                // mirrored in the first three rows (0.32, 0.36, 0.40), while Torso's weight goes
                // 0.6, 0.7, 0.6.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.32f, 0f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.32f, 0f, 0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.07f, 0.05f), 0.6f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.36f, 0.05f, 0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.36f, 0.05f, 0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.09f, 0.06f), 0.7f);
                // FootR here has a nonzero second argument (0.28) and weight 0.8. Every foot entry
                // in the blocks above has second argument 0.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.40f, 0.12f, 0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.40f, 0.12f, 0.12f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,0f,-0.06f), 0.6f).At(MC_Pose.Limb.FootR, V(0f,0.28f, 0.45f), 0.8f);
                // The last row is HandR alone at weight 0.5; HandL and FootR are not carried to
                // 2.00.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.05f, 0.10f), 0.5f);
                signatures["Snap Step"] = _t; }
            { var _t = new Template(0.30f, 0.30f);
                // The hands start with opposite signs in both the first and third arguments (HandR
                // 0.34 and -0.38, HandL -0.32 and 0.42), and both have weight 1.0.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.34f, 0.05f,-0.38f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.32f, 0.15f, 0.42f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.10f,-0.02f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.04f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.36f, 0.06f,-0.45f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.34f, 0.16f, 0.46f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.12f,-0.04f), 0.8f).At(MC_Pose.Limb.FootL, V(-0.05f,0f, 0.18f), 0.5f).At(MC_Pose.Limb.FootR, V(0.05f,0f,-0.18f), 0.5f);
                // Between 1.00 and 1.30 the hands trade signs in the third argument: HandR goes
                // from -0.45 to 0.82, HandL from 0.46 to -0.20. HandR's 0.82 is the largest third
                // argument so far.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.02f, 0.14f, 0.82f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0f,-0.20f), 0.7f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.18f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.08f), 0.5f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.24f), 0.5f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.20f), 0.5f);
                // The closing row keeps HandR at weight 0.6 and Torso at 0.5.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.12f, 0.72f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.10f), 0.5f);
                signatures["Brink Strike"] = _t; }
            { var _t = new Template(0.30f, 0.25f);
                // HandR opens with a negative second argument (-0.30, then -0.34 at 1.00). Torso's
                // weight is 0.7, rising to 0.8.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f,-0.30f, 0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f, 0.10f, 0.30f), 0.7f).At(MC_Pose.Limb.Torso, V(0f,-0.12f, 0.05f), 0.7f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.22f,-0.34f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.24f, 0.12f, 0.32f), 0.7f).At(MC_Pose.Limb.Torso, V(0f,-0.15f, 0.06f), 0.8f).At(MC_Pose.Limb.FootL, V(-0.04f,0f, 0.18f), 0.5f).At(MC_Pose.Limb.FootR, V(0.04f,0f,-0.18f), 0.5f);
                // At 1.30, HandR's second argument jumps from -0.34 to 0.60, a change of 0.94,
                // while its third rises from 0.10 to 0.50. The feet, set at 1.00, are not listed.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.60f, 0.50f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0f,-0.10f), 0.7f).At(MC_Pose.Limb.Torso, V(0f, 0.05f, 0.10f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.03f, 0.05f), 0.4f);
                // The last row is HandR alone at weight 0.6.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.50f, 0.45f), 0.6f);
                signatures["Break the Frame"] = _t; }
            { var _t = new Template(0.60f, 0.25f);
                // HandR's first argument is 0.06 in all four rows. HandL repeats (-0.15, -0.12,
                // -0.15) at weight 0.6 in the first three rows and is left out at 2.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.22f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f,-0.12f,-0.15f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.04f), 0.4f).At(MC_Pose.Limb.Torso, V(0f, 0.01f,-0.03f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.26f, 0.32f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f,-0.12f,-0.15f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.05f), 0.4f);
                // HandR's third argument moves from 0.32 to 0.56, a smaller swing than in blocks
                // such as Serious Punch. Head and Torso are not listed in this row.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.12f, 0.56f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f,-0.12f,-0.15f), 0.6f);
                // Head returns at 2.00 with the same value it had at 0.00, (0, 0.03, -0.04), at
                // weight 0.4.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.12f, 0.52f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.04f), 0.4f);
                signatures["Frame Check"] = _t; }
            { var _t = new Template(0.70f, 0.35f);
                // Five rows. HandL has the same value (-0.20, -0.12, -0.15) at weight 1.0 in every
                // row, so only HandR changes after 0.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f,-0.12f,-0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.12f,-0.15f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.05f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.04f), 0.5f);
                // From here HandR keeps first argument 0.24 and alternates its second between low
                // and high values: 0.05 at 1.00, 0.20 at 1.30, 0.04 at 1.60 and 0.18 at 2.00. Its
                // third argument alternates 0.55 and 0.50 in step.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.24f, 0.05f, 0.55f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.12f,-0.15f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.05f,-0.05f), 0.5f);
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.24f, 0.20f, 0.50f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.12f,-0.15f), 1.0f);
                _t.At(1.60f).At(MC_Pose.Limb.HandR, V( 0.24f, 0.04f, 0.55f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.12f,-0.15f), 1.0f);
                // Head comes back at 2.00 with weight 0.5 and the same value it had at 0.00, (0,
                // 0.04, -0.05).
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.24f, 0.18f, 0.50f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.12f,-0.15f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.05f), 0.5f);
                signatures["Contempt"] = _t; }
            { var _t = new Template(0.60f, 0.40f);
                // Rows at 0.00, 1.00, 1.25 and 2.00. All six limbs are listed at both 1.00 and
                // 1.25.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.22f, 0.15f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.18f,-0.10f, 0.05f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.04f), 0.5f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.05f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.24f, 0.32f, 0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.08f, 0f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0f,-0.02f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0.02f, 0.02f), 0.4f).At(MC_Pose.Limb.FootL, V(-0.06f,0f, 0.12f), 0.4f).At(MC_Pose.Limb.FootR, V(0.06f,0f,-0.12f), 0.4f);
                // Over 0.25, HandR's second argument goes from 0.32 to -0.60. Torso's second
                // argument goes from 0.00 to -0.24, and its weight rises to 0.8.
                _t.At(1.25f).At(MC_Pose.Limb.HandR, V( 0.16f,-0.60f, 0.42f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.30f, 0.10f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.24f, 0.16f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.08f, 0.10f), 0.5f).At(MC_Pose.Limb.FootL, V(-0.08f,0f, 0.20f), 0.5f).At(MC_Pose.Limb.FootR, V(0.08f,0f,-0.18f), 0.5f);
                // The closing row stays close to the 1.25 values (HandR second argument -0.58). It
                // keeps Head and Torso but drops HandL and the feet.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.16f,-0.58f, 0.40f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.22f, 0.14f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.06f, 0.08f), 0.4f);
                // Four keys, "Decay Wave", "Decay Pillars", "Sinkhole" and "Overhaul Merge", all
                // receive this block's `_t`, so a change to the rows above reaches all four.
                signatures["Decay Wave"] = _t; signatures["Decay Pillars"] = _t; signatures["Sinkhole"] = _t; signatures["Overhaul Merge"] = _t; }
            { var _t = new Template(0.70f, 0.20f);
                // HandL is absent from the first row and appears from 1.00 on, at weight 0.5.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.18f, 0.25f), 1.0f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.05f), 0.4f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.05f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.24f, 0.40f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.18f,-0.10f, 0f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.08f), 0.5f);
                // HandR's third argument rises from 0.40 to 0.70 here. FootL is listed in this row
                // and no other.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.30f, 0.70f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.12f,-0.05f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.14f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.08f), 0.5f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.20f), 0.5f);
                // The last row keeps HandR at weight 1.0 and Torso at 0.6.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.28f, 0.66f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.12f), 0.6f);
                signatures["Decay Grab"] = _t; }
            { var _t = new Template(0.50f, 0.25f);
                // HandL has weight 0.5 in the first two rows and 0.6 at 1.20. Each foot is listed
                // in one row only: FootR at 1.00 and FootL at 1.20.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.26f, 0.22f,-0.08f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.16f, 0f, 0.20f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.02f,-0.04f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.28f, 0.26f,-0.16f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.14f, 0f, 0.26f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.03f,-0.06f), 0.6f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.12f), 0.4f);
                // In 0.20, HandR's third argument jumps from -0.16 to 0.78.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.20f, 0.78f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.06f,-0.06f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.14f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.01f, 0.07f), 0.5f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.20f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.20f, 0.74f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.10f), 0.5f);
                // Three names map to this block: "Fingertip Spears", "Chain Decay" and "Black Whip
                // Tendrils". The last is a different key from "Blackwhip Grab" below.
                signatures["Fingertip Spears"] = _t; signatures["Chain Decay"] = _t; signatures["Black Whip Tendrils"] = _t; }
            { var _t = new Template(0.50f, 0.35f);
                // Both hands start with positive first arguments (HandR 0.26, HandL 0.10) and
                // negative third ones. HandL has weight 0.6 in every row it appears.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.26f,-0.05f,-0.15f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.10f,-0.05f,-0.05f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.05f,-0.05f), 0.6f).At(MC_Pose.Limb.FootL, V(-0.06f,0f, 0.14f), 0.4f).At(MC_Pose.Limb.FootR, V(0.06f,0f,-0.14f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.08f,-0.26f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.12f,-0.06f,-0.12f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.08f,-0.08f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.02f,-0.02f), 0.4f);
                // All six limbs are listed at 1.20. HandL crosses to first argument -0.26, and
                // HandR's third argument reaches 0.76.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.14f, 0.76f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.26f,-0.04f,-0.10f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.16f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.08f), 0.5f).At(MC_Pose.Limb.FootL, V(-0.06f,0f, 0.22f), 0.5f).At(MC_Pose.Limb.FootR, V(0.06f,0f,-0.20f), 0.5f);
                // The closing row keeps HandR at weight 1.0 and Torso at 0.5.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.14f, 0.70f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.10f), 0.5f);
                signatures["Decay Air Cannon"] = _t; }
            { var _t = new Template(0.35f, 0.15f);
                // HandR begins with a negative first argument (-0.15, then -0.20 at 1.00). HandL
                // is listed only at 1.30, at weight 0.5.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V(-0.15f, 0.20f, 0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V(-0.20f, 0.24f, 0.32f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.03f), 0.5f).At(MC_Pose.Limb.Head, V(0f,0f, 0.03f), 0.3f);
                // Over 0.30, HandR's first argument goes from -0.20 to 0.55 while its third stays
                // near 0.30.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.55f, 0.22f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.05f, 0f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.05f), 0.6f);
                // The last row is HandR alone at weight 0.6.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.50f, 0.15f, 0.25f), 0.6f);
                // "Decay Shield" and "Dust Storm" both receive this block's `_t`.
                signatures["Decay Shield"] = _t; signatures["Dust Storm"] = _t; }
            { var _t = new Template(0.25f, 0.12f);
                // The first row holds HandR alone, and HandL never appears in this block. The
                // second Template argument is 0.12.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.25f, 0.15f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.22f, 0.30f, 0.08f), 1.0f).At(MC_Pose.Limb.Head, V(0f,0f, 0.02f), 0.3f);
                // In 0.20, HandR's third argument rises from 0.08 to 0.55. Torso is listed in this
                // row only.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.32f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.06f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.14f, 0.28f, 0.50f), 0.6f);
                // "Decay Flick" and "Collapse" both receive this block's `_t`; "Mob Collapse"
                // further down is a separate key.
                signatures["Decay Flick"] = _t; signatures["Collapse"] = _t; }
            { var _t = new Template(0.40f, 0.10f);
                // Six rows. After 0.00 the rows list only hands and Head. From 1.00 on, both hands
                // keep fixed first and third arguments (0.08/-0.08 and 0.12), and only their
                // second arguments change.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.42f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.40f, 0.10f), 1.0f).At(MC_Pose.Limb.Head, V(0f,0f, 0.04f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.06f), 0.5f);
                // From 1.00 the hands alternate which has the higher second argument: 0.36/0.44,
                // then 0.46/0.35, 0.35/0.46, 0.46/0.36. Head's first argument flips 0.02, -0.02,
                // 0.02, -0.02 in step.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.36f, 0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.08f, 0.44f, 0.12f), 1.0f).At(MC_Pose.Limb.Head, V( 0.02f,-0.02f, 0.06f), 0.5f);
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.46f, 0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.08f, 0.35f, 0.12f), 1.0f).At(MC_Pose.Limb.Head, V(-0.02f, 0f, 0.06f), 0.5f);
                _t.At(1.40f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.35f, 0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.08f, 0.46f, 0.12f), 1.0f).At(MC_Pose.Limb.Head, V( 0.02f,-0.02f, 0.07f), 0.5f);
                _t.At(1.60f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.46f, 0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.08f, 0.36f, 0.12f), 1.0f).At(MC_Pose.Limb.Head, V(-0.02f, 0f, 0.06f), 0.5f);
                // The 2.00 row ends between the extremes (0.38 and 0.42), with Head's first
                // argument back at 0.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.38f, 0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.08f, 0.42f, 0.12f), 1.0f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.06f), 0.5f);
                signatures["Rage Scratch"] = _t; }
            { var _t = new Template(0.30f, 0.40f);
                // Both hands start as a mirrored pair (0.25/-0.25, later 0.28/-0.28) with shared
                // negative second and third arguments. Torso's second argument is -0.15 at weight
                // 0.7.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f,-0.15f,-0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f,-0.15f,-0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.15f, 0.08f), 0.7f);
                // All six limbs are listed at 1.00. Torso's second argument deepens to -0.22 at
                // weight 0.8.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.28f,-0.20f,-0.35f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.28f,-0.20f,-0.35f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.22f, 0.12f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.06f, 0.08f), 0.5f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.18f), 0.5f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.22f), 0.5f);
                // In the 0.15 gap to this row the mirror breaks: HandR goes to (0.10, 0.20, 0.65),
                // while HandL drops to weight 0.6.
                _t.At(1.15f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.20f, 0.65f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.10f,-0.20f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.20f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.10f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.18f, 0.60f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.05f, 0.12f), 0.5f);
                signatures["Kinetic Boost Dash"] = _t; }
            { var _t = new Template(0.60f, 0.40f);
                // HandR's weight is 0.6 in every row here, while every block above opens with
                // HandR at 1.0. The same four limbs (both hands, Torso, Head) appear in all three
                // rows.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f,-0.20f, 0.15f), 0.6f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.20f, 0.15f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.08f), 0.6f).At(MC_Pose.Limb.Head, V(0f,-0.06f, 0.08f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.22f,-0.22f, 0.18f), 0.6f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.22f, 0.18f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.10f), 0.6f).At(MC_Pose.Limb.Head, V(0f,-0.08f, 0.10f), 0.5f);
                // The 2.00 row repeats the 1.00 row value for value and weight for weight, so the
                // 1.00 values hold through 2.00.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.22f,-0.22f, 0.18f), 0.6f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.22f, 0.18f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.10f), 0.6f).At(MC_Pose.Limb.Head, V(0f,-0.08f, 0.10f), 0.5f);
                signatures["Catastrophe Walk"] = _t; }
            { var _t = new Template(0.60f, 0.20f);
                // Four rows at 0.00, 1.00, 1.40 and 2.00, with no feet. HandL barely moves:
                // (-0.08, 0.15, 0.12) at 0.00, then (-0.06, 0.16, 0.12) for the rest, always at
                // weight 0.5.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.20f, 0.35f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.08f, 0.15f, 0.12f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0.02f,-0.02f), 0.4f);
                // HandR's third argument is already 0.62 by 1.00, so the large change falls in the
                // first span, not after 1.00 as in the Chidori or Serious Punch blocks.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.25f, 0.62f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.06f, 0.16f, 0.12f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.05f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.03f), 0.4f);
                _t.At(1.40f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.28f, 0.58f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.06f, 0.16f, 0.12f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.04f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.22f, 0.66f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.06f, 0.16f, 0.12f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.03f), 0.4f);
                // The key "All For One: Steal" contains a colon and a space, and a lookup must
                // match those characters exactly; only letter case is ignored. "Decay Touch"
                // receives the same `_t`.
                signatures["All For One: Steal"] = _t; signatures["Decay Touch"] = _t; }
            { var _t = new Template(0.50f, 0.30f);
                // Three rows, with HandR alone at 0.00. HandL and the feet never appear.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.10f, 0.30f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.15f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.04f), 0.4f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.03f), 0.3f);
                // HandR and Torso repeat their 1.00 values exactly, and Head is left out.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.15f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.04f), 0.4f);
                signatures["Give Quirk"] = _t; }
            { var _t = new Template(0.50f, 0.35f);
                // Uses the same Template arguments (0.50, 0.35) and row times as Decay Air Cannon,
                // but HandL starts with a negative first argument (-0.15) at weight 0.5. Each
                // block calls `new Template`, so editing one leaves the other unchanged.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.26f,-0.02f,-0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0f, 0.15f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.04f,-0.05f), 0.6f).At(MC_Pose.Limb.FootL, V(-0.06f,0f, 0.14f), 0.4f).At(MC_Pose.Limb.FootR, V(0.06f,0f,-0.14f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.04f,-0.28f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0f, 0.20f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.06f,-0.08f), 0.7f);
                // HandR's third argument reaches 0.80 here, and all six limbs are listed.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.16f, 0.80f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.26f,-0.04f,-0.10f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.05f, 0.14f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.01f, 0.06f), 0.4f).At(MC_Pose.Limb.FootL, V(-0.06f,0f, 0.22f), 0.5f).At(MC_Pose.Limb.FootR, V(0.06f,0f,-0.20f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.16f, 0.74f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.10f), 0.5f);
                signatures["Air Cannon"] = _t; }
            { var _t = new Template(0.60f, 0.60f);
                // Five rows, with an extra row at 0.60, and both Template arguments are 0.60.
                // Torso's first argument is nonzero in the first three rows (-0.03, -0.05, -0.05);
                // no block above gives Torso a nonzero first argument.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.42f, 0.30f,-0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.05f, 0.30f), 0.6f).At(MC_Pose.Limb.Torso, V(-0.03f, 0f,-0.04f), 0.6f).At(MC_Pose.Limb.Head, V(-0.02f, 0.01f, 0f), 0.4f);
                _t.At(0.60f).At(MC_Pose.Limb.HandR, V( 0.46f, 0.42f,-0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.14f, 0.06f, 0.34f), 0.6f).At(MC_Pose.Limb.Torso, V(-0.05f, 0.01f,-0.06f), 0.7f).At(MC_Pose.Limb.FootL, V(-0.08f,0f, 0.16f), 0.5f).At(MC_Pose.Limb.FootR, V(0.08f,0f,-0.18f), 0.5f);
                // HandR's third argument winds back to -0.34 here, then swings to 0.85 at 1.20, a
                // change of 1.19 over 0.20.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.44f, 0.46f,-0.34f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.08f, 0.40f), 0.6f).At(MC_Pose.Limb.Torso, V(-0.05f, 0.02f,-0.10f), 0.8f).At(MC_Pose.Limb.Head, V(0f, 0.02f,-0.04f), 0.5f).At(MC_Pose.Limb.FootL, V(-0.08f,0f, 0.20f), 0.5f).At(MC_Pose.Limb.FootR, V(0.08f,0f,-0.22f), 0.5f);
                // Torso's weight of 0.9 in this row is the highest Torso weight so far, and
                // FootL's weight rises to 0.6.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.12f, 0.85f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f,-0.08f,-0.12f), 0.7f).At(MC_Pose.Limb.Torso, V(0f,-0.10f, 0.18f), 0.9f).At(MC_Pose.Limb.Head, V(0f,-0.04f, 0.10f), 0.5f).At(MC_Pose.Limb.FootL, V(-0.06f,0f, 0.26f), 0.6f).At(MC_Pose.Limb.FootR, V(0.06f,0f,-0.22f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.10f, 0.80f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.14f), 0.6f);
                signatures["Kamino Combo Arm"] = _t; }
            { var _t = new Template(0.40f, 0.25f);
                // HandL has weight 0.6 in each of its three rows. FootR is listed only at 1.00 and
                // FootL only at 1.15.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.24f, 0f,-0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.08f, 0.25f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.04f,-0.03f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.26f,-0.02f,-0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.08f, 0.30f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.07f,-0.05f), 0.7f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.15f), 0.4f);
                // In 0.15, HandR's third argument goes from -0.30 to 0.82.
                _t.At(1.15f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.10f, 0.82f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.26f,-0.04f,-0.10f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.16f), 0.8f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.24f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.10f, 0.76f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.10f), 0.5f);
                signatures["Rivet Stab"] = _t; }
            { var _t = new Template(0.50f, 0.20f);
                // The first row has only HandR and Head. HandL joins at 1.00 with weight 0.5, and
                // no feet appear.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.24f, 0.25f, 0.10f), 1.0f).At(MC_Pose.Limb.Head, V(0f,0f, 0.02f), 0.3f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.26f, 0.28f, 0f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0f, 0.10f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0f,-0.03f), 0.5f);
                // In 0.15, HandR's third argument goes from 0.00 to 0.75 while its second stays
                // near 0.25.
                _t.At(1.15f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.24f, 0.75f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.05f,-0.05f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.10f), 0.6f).At(MC_Pose.Limb.Head, V(0f,-0.01f, 0.05f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.24f, 0.70f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.06f), 0.5f);
                // Three keys share this block: "Spearhead Fingers", "Forced Quirk Activation" and
                // "Black Lightning Chain".
                signatures["Spearhead Fingers"] = _t; signatures["Forced Quirk Activation"] = _t; signatures["Black Lightning Chain"] = _t; }
            { var _t = new Template(0.40f, 0.20f);
                // HandR is alone at 0.00 with a negative first argument, -0.10, which deepens to
                // -0.15 at 1.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V(-0.10f, 0.15f, 0.35f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V(-0.15f, 0.18f, 0.38f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.02f), 0.4f);
                // HandR's first argument swings from -0.15 to 0.55 while its third drops from 0.38
                // to 0.20. HandL is listed in this row only.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.55f, 0.10f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.05f, 0f), 0.5f).At(MC_Pose.Limb.Head, V( 0.02f, 0f, 0f), 0.3f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.50f, 0.08f, 0.20f), 1.0f);
                signatures["Warp Gate"] = _t; }
            { var _t = new Template(0.60f, 0.30f);
                // Three rows with HandR as the only hand. Its second argument rises from 0.45 to
                // 0.50 and then holds.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.45f, 0.08f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.50f, 0.06f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.05f,-0.04f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.01f,-0.02f), 0.4f);
                // HandR and Head repeat their 1.00 values, and Torso is dropped.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.50f, 0.06f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.05f,-0.04f), 0.5f);
                // "Search" and "Radio Waves" both receive this block's `_t`.
                signatures["Search"] = _t; signatures["Radio Waves"] = _t; }
            { var _t = new Template(0.50f, 0.15f);
                // HandR takes a negative first argument and HandL a positive one (-0.05 and 0.05,
                // widening to -0.08 and 0.08). This reverses the sign pattern of the Hollow Purple
                // or Final Flash hands.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V(-0.05f, 0.30f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.05f, 0.25f, 0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.02f), 0.5f);
                // All six limbs appear at 1.00. The feet have first arguments -0.08/0.08 and are
                // mirrored 0.10/-0.10 in the third argument.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V(-0.08f, 0.36f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.08f, 0.30f, 0.32f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.07f, 0.03f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.02f), 0.4f).At(MC_Pose.Limb.FootL, V(-0.08f,0f, 0.10f), 0.4f).At(MC_Pose.Limb.FootR, V(0.08f,0f,-0.10f), 0.4f);
                // The closing row repeats the hands' and Torso's 1.00 values exactly, leaving out
                // Head and the feet.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V(-0.08f, 0.36f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.08f, 0.30f, 0.32f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.07f, 0.03f), 0.7f);
                signatures["Hardening Skin"] = _t; }
            { var _t = new Template(0.30f, 0.30f);
                // The hands stay a mirrored pair in all four rows (0.22, 0.25, 0.20, 0.25).
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.22f,-0.20f,-0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.20f,-0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.15f, 0.06f), 0.7f);
                // Torso's second argument reaches -0.25 at weight 0.8, the lowest Torso second
                // argument so far.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.25f,-0.25f,-0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f,-0.25f,-0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.25f, 0.10f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.05f, 0.05f), 0.4f);
                // Over 0.15, the hands' second argument flips from -0.25 to 0.45, and Torso's goes
                // from -0.25 to 0.06.
                _t.At(1.15f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.45f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0.45f, 0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.06f, 0f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.02f), 0.4f);
                // Both hands drop to weight 0.6 at 2.00.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0.30f, 0.15f), 0.6f).At(MC_Pose.Limb.HandL, V(-0.25f, 0.30f, 0.15f), 0.6f);
                signatures["Spring Leap"] = _t; }
            { var _t = new Template(0.60f, 0.40f);
                // Three rows, each listing both hands, Torso and Head. The hands are mirrored at
                // 0.28, 0.32 and 0.30.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.28f,-0.12f, 0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.28f,-0.12f, 0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.04f), 0.6f).At(MC_Pose.Limb.Head, V(0f,-0.04f, 0.04f), 0.5f);
                // The feet appear only here, with first arguments -0.10/0.10 and small third
                // arguments 0.05/-0.05.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.32f,-0.18f,-0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.32f,-0.18f,-0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.03f,-0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.05f,-0.05f), 0.5f).At(MC_Pose.Limb.FootL, V(-0.10f,0f, 0.05f), 0.4f).At(MC_Pose.Limb.FootR, V(0.10f,0f,-0.05f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.16f,-0.02f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f,-0.16f,-0.02f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.04f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.04f), 0.4f);
                // The key "One For All 100%" contains a percent sign. Ordinal comparison matches
                // it character by character, so callers must supply it exactly, apart from letter
                // case.
                signatures["One For All 100%"] = _t; }
            { var _t = new Template(0.50f, 0.10f);
                // Three rows of mirrored hands (0.40, then 0.50) with Head in each. The second
                // Template argument is 0.10, as in Snap Step.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.40f, 0.10f, 0f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.40f, 0.10f, 0f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.02f, 0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.50f, 0.20f,-0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.50f, 0.20f,-0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.03f, 0f), 0.5f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.05f), 0.5f);
                // Between 1.00 and 2.00, only the hands' second argument (0.20 to 0.15) and Head
                // change.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.50f, 0.15f,-0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.50f, 0.15f,-0.05f), 1.0f).At(MC_Pose.Limb.Head, V(0f,-0.04f, 0.06f), 0.5f);
                signatures["Float Dive"] = _t; }
            { var _t = new Template(0.30f, 0.30f);
                // Rows at 0.00, 1.00, 1.15 and 2.00. The hands stay mirrored in every row (0.22,
                // 0.25, 0.30, 0.30), and both feet start at weight 0.5.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.22f, 0f, 0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f, 0f, 0.15f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.14f, 0.08f), 0.7f).At(MC_Pose.Limb.FootL, V(-0.05f,0f, 0.12f), 0.5f).At(MC_Pose.Limb.FootR, V(0.05f,0f,-0.12f), 0.5f);
                // All six limbs appear here. Torso's second argument is -0.22, and the feet's
                // weight rises to 0.6.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.25f,-0.05f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f,-0.05f, 0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.22f, 0.12f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.05f, 0.06f), 0.5f).At(MC_Pose.Limb.FootL, V(-0.06f,0f, 0.16f), 0.6f).At(MC_Pose.Limb.FootR, V(0.06f,0f,-0.18f), 0.6f);
                // As in Snap Step, FootR takes a nonzero second argument (0.35) and weight 0.8,
                // while FootL drops to weight 0.4 with third argument -0.10.
                _t.At(1.15f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.20f,-0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.20f,-0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.06f), 0.6f).At(MC_Pose.Limb.FootR, V(0.05f,0.35f, 0.50f), 0.8f).At(MC_Pose.Limb.FootL, V(-0.05f,0f,-0.10f), 0.4f);
                // FootR is the only foot kept at 2.00, eased to (0.05, 0.30, 0.45) at weight 0.6.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.15f,-0.15f), 0.6f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.15f,-0.15f), 0.6f).At(MC_Pose.Limb.FootR, V(0.05f,0.30f, 0.45f), 0.6f);
                signatures["Fa Jin Ricochet"] = _t; }
            { var _t = new Template(0.40f, 0.15f);
                // Five rows. HandR's third argument rises and then reverses: 0.20, then 0.75 at
                // 1.00 and 0.72 at 1.40, then -0.15 at 1.70 and -0.12 at 2.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.20f, 0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.02f), 0.4f);
                // HandL appears only in this row, at weight 0.5, and so does FootL.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.22f, 0.75f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0f, 0f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.12f), 0.6f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.18f), 0.4f);
                _t.At(1.40f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.22f, 0.72f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.10f), 0.6f);
                // Torso's third argument turns negative (-0.06) in the same row as HandR's. FootR
                // is listed only here.
                _t.At(1.70f).At(MC_Pose.Limb.HandR, V( 0.28f, 0f,-0.15f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f,-0.06f), 0.7f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.15f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.28f, 0f,-0.12f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f,-0.04f), 0.5f);
                signatures["Blackwhip Grab"] = _t; }
            { var _t = new Template(0.60f, 0.40f);
                // Three rows of the same four limbs, with the feet added at 1.00. The hands are
                // mirrored at 0.30, then 0.34.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.20f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f,-0.20f, 0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.10f, 0.12f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.08f, 0.10f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.34f,-0.24f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.34f,-0.24f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.14f, 0.16f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.10f, 0.12f), 0.6f).At(MC_Pose.Limb.FootL, V(-0.08f,0f, 0.15f), 0.5f).At(MC_Pose.Limb.FootR, V(0.08f,0f,-0.15f), 0.5f);
                // The values repeat the 1.00 row exactly; only the weights change, Torso from 0.8
                // to 0.7 and Head from 0.6 to 0.5.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.34f,-0.24f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.34f,-0.24f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.14f, 0.16f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.10f, 0.12f), 0.5f);
                signatures["Dark Deku"] = _t; }
            { var _t = new Template(0.30f, 0.12f);
                // Rows at 0.00, 1.00, 1.10 and 2.00. HandL keeps weight 0.6, and FootL is the only
                // foot ever listed.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.22f, 0f,-0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.10f, 0.30f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.03f,-0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.24f,-0.02f,-0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.14f, 0.10f, 0.34f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.04f,-0.04f), 0.5f);
                // Only 0.10 after the previous row, HandR's third argument goes from -0.15 to
                // 0.80, a change of 0.95.
                _t.At(1.10f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.14f, 0.80f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f, 0f,-0.05f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.10f), 0.7f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.16f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.14f, 0.74f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.06f), 0.5f);
                signatures["Texas Smash"] = _t; }
            { var _t = new Template(0.35f, 0.30f);
                // The hands start crossed: HandR has a negative first argument (-0.08, then -0.12)
                // and HandL a positive one. At 1.20 they swap to 0.50 and -0.50.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V(-0.08f, 0.38f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.08f, 0.38f, 0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.02f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V(-0.12f, 0.46f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.12f, 0.46f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f,-0.04f), 0.6f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.02f), 0.4f).At(MC_Pose.Limb.FootL, V(-0.06f,0f, 0.14f), 0.4f);
                // Across 0.20, HandR's first argument moves from -0.12 to 0.50 and its second from
                // 0.46 to -0.05. FootL is the only foot listed, here and at 1.00.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.50f,-0.05f, 0.45f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.50f,-0.05f, 0.45f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.14f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.06f), 0.4f).At(MC_Pose.Limb.FootL, V(-0.06f,0f, 0.22f), 0.5f);
                // The closing row keeps both hands at weight 1.0 and Torso at 0.6.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.48f,-0.04f, 0.42f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.48f,-0.04f, 0.42f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.10f), 0.6f);
                signatures["Carolina Smash"] = _t; }
            { var _t = new Template(0.30f, 0.15f);
                // HandL and the feet never appear, so HandR carries the block. Head is listed only
                // at 0.00, and Torso only at 1.00 and 1.10.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.20f, 0.35f), 1.0f).At(MC_Pose.Limb.Head, V(0f,0f, 0.02f), 0.3f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.22f, 0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f,-0.02f), 0.4f);
                // 0.10 after the previous row, HandR's third argument rises from 0.30 to 0.60.
                _t.At(1.10f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.28f, 0.60f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.06f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.26f, 0.56f), 1.0f);
                signatures["Delaware Smash"] = _t; }
            { var _t = new Template(0.35f, 0.20f);
                // Torso's first argument is nonzero in all four rows and changes sign between 1.00
                // and 1.25 (0.02, 0.04, -0.04, -0.03). It follows HandR, whose first argument goes
                // 0.55, 0.60, -0.30, -0.28.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.55f, 0.20f, 0f), 1.0f).At(MC_Pose.Limb.Torso, V( 0.02f,-0.02f, 0.04f), 0.5f).At(MC_Pose.Limb.FootL, V(-0.05f,0f, 0.16f), 0.4f);
                // HandL and FootR first appear at 1.00. FootL is listed at 0.00 and 1.25 but not
                // here.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.60f, 0.22f,-0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0f, 0.20f), 0.5f).At(MC_Pose.Limb.Torso, V( 0.04f,-0.03f, 0.06f), 0.6f).At(MC_Pose.Limb.FootR, V(0.05f,0f,-0.15f), 0.4f);
                _t.At(1.25f).At(MC_Pose.Limb.HandR, V(-0.30f, 0.22f, 0.50f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f,-0.05f,-0.10f), 0.5f).At(MC_Pose.Limb.Torso, V(-0.04f,-0.04f, 0.12f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.05f), 0.4f).At(MC_Pose.Limb.FootL, V(-0.05f,0f, 0.22f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V(-0.28f, 0.20f, 0.45f), 0.6f).At(MC_Pose.Limb.Torso, V(-0.03f,-0.03f, 0.08f), 0.5f);
                signatures["Missouri Smash"] = _t; }
            { var _t = new Template(0.30f, 0.20f);
                // HandR's third argument moves the opposite way from the Delaware Smash block:
                // 0.10 at 0.00, -0.60 at 1.00, -0.30 at 1.20. Meanwhile HandL's rises from 0.30 to
                // 0.55.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0.10f, 0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.04f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.22f, 0.12f,-0.60f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0.05f, 0.30f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.10f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.06f), 0.4f);
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.25f, 0f,-0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.15f, 0.55f), 0.7f).At(MC_Pose.Limb.Torso, V(0f,-0.10f, 0.20f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.05f, 0.10f), 0.5f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.15f), 0.4f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.25f), 0.5f);
                // The 2.00 row lists HandL and Torso but not HandR, unlike the other Smash blocks
                // above, whose closing rows keep HandR.
                _t.At(2.00f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.15f, 0.50f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.14f), 0.6f);
                signatures["New Hampshire Smash"] = _t; }
            { var _t = new Template(0.60f, 0.15f);
                // Three rows. HandL has weight 1.0 and a positive third argument (0.35, then
                // 0.38), while HandR's is negative (-0.12, then -0.20).
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.24f,-0.02f,-0.12f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.25f, 0.35f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.02f), 0.6f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.26f,-0.05f,-0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.08f, 0.28f, 0.38f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.12f, 0.03f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.03f), 0.4f).At(MC_Pose.Limb.FootL, V(-0.10f,0f, 0.16f), 0.5f).At(MC_Pose.Limb.FootR, V(0.10f,0f,-0.16f), 0.5f);
                // The hands, Torso and feet repeat their 1.00 values exactly; Head is dropped.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.26f,-0.05f,-0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.08f, 0.28f, 0.38f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.12f, 0.03f), 0.7f).At(MC_Pose.Limb.FootL, V(-0.10f,0f, 0.16f), 0.5f).At(MC_Pose.Limb.FootR, V(0.10f,0f,-0.16f), 0.5f);
                signatures["Detroit Counter"] = _t; }
            { var _t = new Template(0.70f, 0.30f);
                // Three rows of mirrored hands (0.30, then 0.34) with small negative second
                // arguments.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.05f, 0.00f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f,-0.05f, 0.00f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.5f);
                // Head's weight of 0.6 is set here and kept at 2.00. The feet, with first
                // arguments -0.10/0.10, appear in this row only.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.34f,-0.08f,-0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.34f,-0.08f,-0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.05f,-0.05f), 0.6f).At(MC_Pose.Limb.FootL, V(-0.10f,0f, 0.02f), 0.4f).At(MC_Pose.Limb.FootR, V(0.10f,0f,-0.02f), 0.4f);
                // Repeats the 1.00 row without the feet.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.34f,-0.08f,-0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.34f,-0.08f,-0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.05f,-0.05f), 0.6f);
                signatures["I Am Here"] = _t; }
            { var _t = new Template(0.60f, 0.30f);
                // HandR's second argument dips from 0.10 to 0.00 at 1.00, then rises to 0.72 at
                // 1.20. Its third argument stays between 0.00 and 0.10 throughout.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.22f, 0.10f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.05f, 0.05f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.05f, 0.02f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.24f, 0f, 0f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.08f, 0.05f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.04f), 0.6f).At(MC_Pose.Limb.Head, V(0f,-0.04f, 0.03f), 0.4f);
                // Torso and Head take positive second arguments here (0.05 and 0.06) after
                // negative ones at 1.00, and HandL's weight rises to 0.6.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.72f, 0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.28f,-0.10f, 0f), 0.6f).At(MC_Pose.Limb.Torso, V(0f, 0.05f,-0.05f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.06f,-0.06f), 0.6f);
                // HandL is dropped at 2.00, and HandR stays near its 1.20 value.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.70f, 0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.04f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.05f,-0.05f), 0.5f);
                signatures["Go Beyond"] = _t; }
            { var _t = new Template(0.40f, 0.40f);
                // HandL appears at 0.00 and 1.00 with weight 0.5 and is then dropped. No feet are
                // listed.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.30f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.05f, 0.05f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,0.01f,-0.01f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.04f, 0.50f, 0.32f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.08f, 0f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.03f), 0.5f).At(MC_Pose.Limb.Head, V(0f,0.02f,-0.02f), 0.4f);
                // In 0.15, HandR's first argument goes from 0.04 to 0.30 while its second drops
                // from 0.50 to 0.35. Torso's first argument is 0.02 in this row only.
                _t.At(1.15f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.35f, 0.42f), 1.0f).At(MC_Pose.Limb.Torso, V(0.02f, 0.01f, 0.02f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.03f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.33f, 0.40f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.03f), 0.5f);
                // The key "Shatter, Kyoka Suigetsu" contains a comma followed by a space, and a
                // lookup must include both.
                signatures["Shatter, Kyoka Suigetsu"] = _t; }
            { var _t = new Template(0.30f, 0.35f);
                // Torso's entry at 0.00 passes zero for all three arguments, with weight 0.4. It
                // is listed with an all-zero value rather than left out.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.15f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0f), 0.4f);
                // HandR's third argument reaches 0.62 by 1.00. HandL appears only in this row.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.30f, 0.62f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.24f,-0.06f, 0f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0.02f, 0.02f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.30f, 0.60f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.02f, 0.02f), 0.4f);
                signatures["Complete Hypnosis"] = _t; }
            { var _t = new Template(0.40f, 0.40f);
                // Three rows of mirrored hands. Torso again starts with an all-zero value at
                // weight 0.4.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.22f, 0f, 0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f, 0f, 0.15f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,0f,0f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.55f, 0.30f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.55f, 0.30f, 0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.05f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.05f,-0.05f), 0.6f);
                // The 2.00 row repeats the 1.00 row in every value and weight.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.55f, 0.30f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.55f, 0.30f, 0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.05f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.05f,-0.05f), 0.6f);
                signatures["Perfect Illusion"] = _t; }
            { var _t = new Template(0.20f, 0.25f);
                // HandR's first argument moves from 0.15 to -0.10 by 1.00 and then holds. Torso's
                // first argument is -0.03 in the last two rows.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.10f, 0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f,-0.02f), 0.4f);
                // HandL and FootR appear only in this row.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V(-0.10f, 0.20f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f,-0.05f,-0.05f), 0.5f).At(MC_Pose.Limb.Torso, V(-0.03f,0f,-0.06f), 0.6f).At(MC_Pose.Limb.FootR, V(0.05f,0f,-0.15f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V(-0.10f, 0.20f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(-0.03f,0f,-0.06f), 0.5f);
                signatures["False Image"] = _t; }
            { var _t = new Template(0.30f, 0.30f);
                // HandL is listed only at 0.00, at weight 0.5, and Head only at 1.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.10f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.05f, 0f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.22f, 0.35f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f,-0.03f), 0.5f).At(MC_Pose.Limb.Head, V(0f,0f, 0.02f), 0.3f);
                // 0.10 after the previous row, HandR's third argument goes from 0.35 to 0.70.
                _t.At(1.10f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.28f, 0.70f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.04f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.28f, 0.68f), 1.0f);
                signatures["Rikujokoro"] = _t; }
            { var _t = new Template(0.30f, 0.30f);
                // Both hands have weight 1.0 in every row. HandL's first argument starts at -0.10
                // and turns positive at 1.00 (0.05), the same sign as HandR's.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.12f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.10f, 0.20f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.20f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.05f, 0.15f, 0.22f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,0f,-0.04f), 0.5f);
                // In 0.10 both hands' third arguments rise together: HandR from 0.25 to 0.72,
                // HandL from 0.22 to 0.55.
                _t.At(1.10f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.25f, 0.72f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.04f, 0.20f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.06f), 0.6f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.12f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.25f, 0.68f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.04f, 0.20f, 0.52f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.01f, 0.03f), 0.5f);
                signatures["Sokatsui"] = _t; }
            { var _t = new Template(0.40f, 0.35f);
                // Both hands start with positive first arguments (0.25 and 0.10). Torso's first
                // argument is 0.03, rising to 0.06 at 1.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0f,-0.05f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.10f, 0.02f, 0f), 1.0f).At(MC_Pose.Limb.Torso, V(0.03f,-0.03f,-0.02f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.02f,-0.15f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.18f, 0f,-0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0.06f,-0.05f,-0.05f), 0.6f).At(MC_Pose.Limb.FootL, V(-0.05f,0f, 0.15f), 0.5f);
                // Over 0.15 both hands move together: their third arguments go from -0.15 to 0.75
                // and from -0.10 to 0.70. HandL's first argument crosses to -0.04.
                _t.At(1.15f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.20f, 0.75f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.04f, 0.18f, 0.70f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.10f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.04f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.20f, 0.70f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.04f, 0.18f, 0.66f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.06f), 0.5f);
                signatures["Raikoho"] = _t; }
            { var _t = new Template(0.35f, 0.50f);
                // HandL is listed only at 0.00. HandR's second argument peaks at 0.42 at 1.00 and
                // settles at 0.35.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.20f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.05f, 0f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.42f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.02f), 0.4f);
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.35f, 0.45f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.01f, 0f), 0.5f);
                // HandR repeats its 1.30 value, so that value holds for the final 0.70; Torso is
                // dropped.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.35f, 0.45f), 1.0f);
                signatures["Kurohitsugi"] = _t; }
            { var _t = new Template(0.10f, 0.15f);
                // The first Template argument, 0.10, is the smallest so far. The block has three
                // rows, with HandL at weight 0.5 in the first two.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.22f,-0.02f,-0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.05f, 0.20f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.08f), 0.6f);
                // Both feet appear only here, mirrored 0.20/-0.20 in the third argument.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.24f,-0.05f,-0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.05f, 0.25f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.10f, 0.15f), 0.7f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.20f), 0.5f).At(MC_Pose.Limb.FootR, V(0f,0f,-0.20f), 0.5f);
                // HandR repeats its 1.00 value exactly; only Torso changes.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.24f,-0.05f,-0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.12f), 0.6f);
                signatures["Shunpo Cut"] = _t; }
            { var _t = new Template(0.12f, 0.08f);
                // The second Template argument, 0.08, is the smallest in this method. HandL and
                // the feet never appear.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.45f, 0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0.03f,0f,-0.02f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.32f, 0.50f, 0f), 1.0f).At(MC_Pose.Limb.Torso, V(0.05f,0f,-0.03f), 0.5f);
                // In 0.20, HandR's first argument flips from 0.32 to -0.30, and Torso's first
                // argument follows from 0.05 to -0.05.
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V(-0.30f,-0.05f, 0.45f), 1.0f).At(MC_Pose.Limb.Torso, V(-0.05f,-0.03f, 0.08f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.03f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V(-0.28f,-0.05f, 0.40f), 1.0f).At(MC_Pose.Limb.Torso, V(-0.03f,-0.02f, 0.05f), 0.5f);
                signatures["Aizen Slash"] = _t; }
            { var _t = new Template(0.50f, 0.30f);
                // Three rows of mirrored hands. As in Perfect Illusion, the 2.00 row repeats the
                // 1.00 row in every value and weight.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f,-0.08f, 0f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f,-0.08f, 0f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.12f,-0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f,-0.12f,-0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.06f), 0.6f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.12f,-0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f,-0.12f,-0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.06f), 0.6f);
                signatures["Reiatsu Pressure"] = _t; }
            { var _t = new Template(0.30f, 0.40f);
                // The hands swap signs between the first two rows: HandR goes from 0.10 to -0.10
                // in the first argument and HandL from -0.10 to 0.10. Their second arguments rise
                // from 0.15 to 0.25.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.15f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.15f, 0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V(-0.10f, 0.25f, 0.15f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.10f, 0.25f, 0.15f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.06f, 0.08f), 0.6f);
                // Repeats the 1.00 row exactly for all four limbs.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V(-0.10f, 0.25f, 0.15f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.10f, 0.25f, 0.15f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.06f, 0.08f), 0.6f);
                signatures["Chrysalis Cocoon"] = _t; }
            { var _t = new Template(0.40f, 0.25f);
                // The hands open as a mirrored pair (0.30/-0.30, then 0.55/-0.55). At 1.20 both
                // take negative first arguments: HandR -0.35, and HandL -0.50 at weight 0.6.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.05f, 0f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.05f, 0f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,0.02f,-0.04f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.55f, 0.25f,-0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.55f, 0.25f,-0.15f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,0.04f,-0.08f), 0.7f).At(MC_Pose.Limb.Head, V(0f,0.04f,-0.04f), 0.5f);
                _t.At(1.20f).At(MC_Pose.Limb.HandR, V(-0.35f, 0.20f, 0.50f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.50f, 0.15f,-0.10f), 0.6f).At(MC_Pose.Limb.Torso, V(-0.05f,-0.02f, 0.08f), 0.7f);
                // HandL is dropped at 2.00, and Torso's first argument stays negative (-0.04).
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V(-0.32f, 0.18f, 0.45f), 1.0f).At(MC_Pose.Limb.Torso, V(-0.04f,-0.01f, 0.05f), 0.5f);
                signatures["Reiatsu Wings"] = _t; }
            { var _t = new Template(0.30f, 0.25f);
                // HandL appears at 0.00 with weight 0.5, is absent at 1.00, and returns at 1.15 as
                // HandR's mirrored partner at weight 1.0.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.18f, 0.18f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.05f, 0f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.02f, 0.12f, 0.12f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.03f), 0.6f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.04f), 0.5f);
                // In 0.15, HandR's first argument goes from 0.02 to 0.50. The hands end mirrored
                // at 0.50/-0.50, then 0.48/-0.48.
                _t.At(1.15f).At(MC_Pose.Limb.HandR, V( 0.50f, 0.20f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.50f, 0.20f, 0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,0.04f,-0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f,0.05f,-0.06f), 0.6f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.48f, 0.18f, 0.28f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.48f, 0.18f, 0.28f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,0.03f,-0.04f), 0.5f);
                signatures["Hogyoku Pulse"] = _t; }
            { var _t = new Template(0.60f, 0.40f);
                // Three rows. Torso starts all-zero at weight 0.4, and the hands' second argument
                // rises from 0.00 to 0.65 by 1.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0f, 0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0f, 0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.35f, 0.65f, 0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.35f, 0.65f, 0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.05f,-0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.06f,-0.07f), 0.6f);
                // Repeats the 1.00 row in every value and weight.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.35f, 0.65f, 0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.35f, 0.65f, 0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.05f,-0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.06f,-0.07f), 0.6f);
                signatures["Reiatsu Overload"] = _t; }
            { var _t = new Template(0.50f, 0.50f);
                // HandL is listed only at 0.00. HandR's second argument peaks at 0.70 at 1.00 and
                // settles at 0.60 from 1.40.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.30f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f,-0.05f, 0f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.70f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.05f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.05f,-0.06f), 0.6f);
                _t.At(1.40f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.60f, 0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.03f), 0.5f);
                // HandR alone, repeating its 1.40 value.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.60f, 0.30f), 1.0f);
                signatures["Chaos Collapse"] = _t; }
            { var _t = new Template(0.08f, 0.10f);
                // The first Template argument, 0.08, is the smallest in this method. There are
                // three rows, at 0.00, 1.00 and 2.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0f,-0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.05f, 0.15f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.08f), 0.6f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.22f,-0.02f,-0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.05f, 0.25f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.12f), 0.6f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.15f), 0.4f);
                // The closing row lists Torso alone, with no entry for either hand.
                _t.At(2.00f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.08f), 0.5f);
                signatures["Chrono Step"] = _t; }
            { var _t = new Template(0.10f, 0.60f);
                // The first Template argument is 0.10 and the second 0.60. HandL, at weight 0.5,
                // appears only in the first two rows.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.30f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f,-0.05f, 0.05f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.55f, 0.55f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0f, 0.05f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.01f, 0.05f), 0.5f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.04f), 0.5f);
                // HandR's second argument drops from 0.55 to 0.52 and Head moves slightly; every
                // other limb is left out.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.52f, 0.55f), 1.0f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.05f), 0.5f);
                signatures["Soul Touch"] = _t; }
            { var _t = new Template(0.40f, 0.50f);
                // Three rows of mirrored hands (0.25, then 0.38). Torso starts all-zero, and Head
                // enters at 1.00 with weight 0.7.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0f, 0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f, 0f, 0.15f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.38f, 0.10f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.38f, 0.10f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.07f,-0.08f), 0.7f);
                // Repeats the 1.00 row in every value and weight.
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.38f, 0.10f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.38f, 0.10f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.07f,-0.08f), 0.7f);
                signatures["Purified Devil Power"] = _t; }
            { var _t = new Template(0.30f, 0.50f);
                // HandL is listed only at 0.00. HandR reaches (0.12, 0.35, 0.65) at 1.00, and the
                // 2.00 row repeats that value alone.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.15f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.05f, 0.05f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.35f, 0.65f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.01f, 0.03f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0f, 0.03f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.35f, 0.65f), 1.0f);
                signatures["Time Restraint"] = _t; }
            { var _t = new Template(0.30f, 0.40f);
                // Five rows spaced 0.50 apart, with HandR as the only hand. Its first argument
                // alternates 0.20, 0.30, 0.12, 0.22, 0.12, while its third climbs from 0.15 to
                // around 0.60.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.15f, 0.30f), 1.0f);
                // Torso is listed at 0.50 and 1.00 only, with first argument 0.02 at 0.50.
                _t.At(0.50f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.30f, 0.50f), 1.0f).At(MC_Pose.Limb.Torso, V(0.02f, 0f, 0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.35f, 0.62f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.04f), 0.5f);
                _t.At(1.50f).At(MC_Pose.Limb.HandR, V( 0.22f, 0.22f, 0.60f), 1.0f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.30f, 0.60f), 1.0f);
                signatures["Rapid Aging"] = _t; }
            { var _t = new Template(0.30f, 0.60f);
                // HandL appears only at 0.00. The rows sit at 0.00, 1.00, 1.50 and 2.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.40f, 0.40f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.05f, 0.05f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.50f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.03f,-0.03f), 0.5f);
                // Over 0.50, HandR's second argument falls from 0.50 to 0.05, and Torso's second
                // argument turns negative (-0.06) at weight 0.7.
                _t.At(1.50f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.05f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.05f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.02f, 0.52f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.06f), 0.6f);
                signatures["Gravity Crush"] = _t; }
            { var _t = new Template(0.12f, 0.10f);
                // HandL is listed at 0.00 and 1.10 but not at 1.00. FootL appears only at 1.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.22f, 0f,-0.08f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.15f, 0.25f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.03f,-0.03f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.24f,-0.02f,-0.18f), 1.0f).At(MC_Pose.Limb.Torso, V(0.03f,-0.05f,-0.05f), 0.6f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.16f), 0.4f);
                // In 0.10, HandR's third argument goes from -0.18 to 0.78, and Torso's first
                // argument turns from 0.03 to -0.02.
                _t.At(1.10f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.18f, 0.78f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f, 0f,-0.08f), 0.6f).At(MC_Pose.Limb.Torso, V(-0.02f,-0.05f, 0.14f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.05f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.18f, 0.72f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.10f), 0.6f);
                signatures["Gravity Fist"] = _t; }
            { var _t = new Template(0.30f, 0.50f);
                // Three rows of mirrored hands: first argument 0.40, then 0.50; second argument
                // -0.20, then 0.20. The 2.00 row repeats only the hands.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.40f,-0.20f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.40f,-0.20f, 0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.04f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.50f, 0.20f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.50f, 0.20f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.02f,-0.02f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.50f, 0.20f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.50f, 0.20f, 0.25f), 1.0f);
                signatures["Blood Clones"] = _t; }
            { var _t = new Template(0.20f, 0.30f);
                // Five rows. After 1.00 the hands take turns every 0.30: one has third argument
                // 0.65 while the other has 0.55.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.20f, 0.40f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.20f, 0.40f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.25f, 0.65f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.25f, 0.60f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,0f, 0.03f), 0.5f);
                // The 1.30 and 2.00 rows are identical: HandR (0.10, 0.30, 0.55) and HandL (-0.10,
                // 0.24, 0.65). The 1.60 row in between swaps which hand has the larger third
                // argument.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.30f, 0.55f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.24f, 0.65f), 1.0f);
                _t.At(1.60f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.25f, 0.65f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.30f, 0.55f), 1.0f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.30f, 0.55f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.24f, 0.65f), 1.0f);
                signatures["Blood and Bone Bullets"] = _t; }
            { var _t = new Template(0.60f, 0.40f);
                // The hands stay mirrored in all four rows. Their second argument peaks at 0.70 at
                // 1.00 and drops to 0.20 by 1.30, while their third rises from 0.10 to 0.50.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.10f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.10f, 0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.70f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0.70f, 0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.05f,-0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.07f,-0.08f), 0.7f);
                // Torso has weight 0.8 here, and Head's weight, 0.7 at 1.00, drops to 0.5.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.20f, 0.50f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.20f, 0.50f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.05f, 0.10f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.05f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.18f, 0.48f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.18f, 0.48f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.08f), 0.6f);
                signatures["United Forces"] = _t; }
            { var _t = new Template(0.10f, 0.30f);
                // HandR is the only hand. Its first argument goes from 0.25 to -0.15 by 1.00 and
                // to -0.10 at 2.00, and Torso's first argument follows to -0.02.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0.30f, 0.45f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V(-0.15f, 0.35f, 0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(-0.02f, 0.01f,-0.03f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.03f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V(-0.10f, 0.25f, 0.25f), 1.0f);
                signatures["Time Rewind"] = _t; }
            { var _t = new Template(0.25f, 0.50f);
                // HandL appears only at 0.00. HandR's last two rows share the value (0.14, 0.30,
                // 0.55).
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.20f, 0.40f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.05f, 0.05f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.40f, 0.65f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.01f, 0.04f), 0.5f).At(MC_Pose.Limb.Head, V(0f, 0.00f, 0.03f), 0.4f);
                _t.At(1.40f).At(MC_Pose.Limb.HandR, V( 0.14f, 0.30f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.06f), 0.6f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.14f, 0.30f, 0.55f), 1.0f);
                signatures["Chrono Stasis"] = _t; }
            { var _t = new Template(0.10f, 0.40f);
                // The hands start crossed (HandR -0.10, HandL 0.10) and swap to 0.45 and -0.45 by
                // 1.00, then ease to 0.42 and -0.42.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V(-0.10f, 0.30f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.10f, 0.30f, 0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.03f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.30f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.45f, 0.30f, 0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.03f,-0.03f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.03f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.42f, 0.25f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.42f, 0.25f, 0.20f), 1.0f);
                signatures["Reversal Ward"] = _t; }
            { var _t = new Template(0.25f, 0.40f);
                // Five rows spaced 0.50 apart, with HandR as the only hand. Its first argument
                // goes 0.20, 0.32, 0.18, 0.06, 0.15, and its third rises from 0.45 to 0.60.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.25f, 0.45f), 1.0f);
                // Torso is listed at 0.50 and 2.00 only.
                _t.At(0.50f).At(MC_Pose.Limb.HandR, V( 0.32f, 0.38f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0.02f, 0f, 0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.50f, 0.60f), 1.0f);
                _t.At(1.50f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.36f, 0.60f), 1.0f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.30f, 0.60f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.04f), 0.5f);
                signatures["Chrono Anomaly"] = _t; }
            { var _t = new Template(0.10f, 0.20f);
                // By the 1.00 row, HandR's first argument goes from -0.25 to 0.50 and its second
                // from 0.45 to 0.05. Torso's first argument follows from -0.04 to 0.04.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V(-0.25f, 0.45f, 0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(-0.04f,0f,0f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.50f, 0.05f, 0.45f), 1.0f).At(MC_Pose.Limb.Torso, V( 0.04f,-0.03f, 0.08f), 0.7f).At(MC_Pose.Limb.FootL, V(0f,0f, 0.12f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.05f, 0.40f), 1.0f).At(MC_Pose.Limb.Torso, V( 0.02f,-0.02f, 0.05f), 0.5f);
                signatures["Echoes of the Past"] = _t; }
            { var _t = new Template(0.10f, 0.30f);
                // Three rows of mirrored hands. Their third argument goes from 0.10 to -0.10, and
                // the 2.00 row keeps only the hands, at -0.08.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0.05f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f, 0.05f, 0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.04f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.05f,-0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f,-0.05f,-0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.05f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.04f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.05f,-0.08f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f,-0.05f,-0.08f), 1.0f);
                signatures["Time Dilation"] = _t; }
            { var _t = new Template(0.20f, 0.40f);
                // HandR is alone at 0.00, and HandL never appears in this block. HandR's second
                // argument climbs to 0.80 at 1.00 and drops to 0.20 by 1.40, while its third goes
                // from 0.15 to 0.65.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.30f, 0.20f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.80f, 0.15f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.05f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.05f,-0.05f), 0.5f);
                _t.At(1.40f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.20f, 0.65f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.08f), 0.7f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.20f, 0.62f), 1.0f);
                signatures["Clockwork Barrage"] = _t; }
            { var _t = new Template(0.50f, 0.50f);
                // The hands stay mirrored throughout. Their first argument opens to 0.55, with
                // second argument 0.70, at 1.00. Both then settle to 0.20 and 0.35 from 1.50, and
                // the 2.00 row repeats the 1.50 hands.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.40f, 0.30f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.40f, 0.30f, 0.20f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.55f, 0.70f, 0f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.55f, 0.70f, 0f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.05f,-0.07f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.07f,-0.08f), 0.7f);
                _t.At(1.50f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.35f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0.35f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.05f), 0.7f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.35f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0.35f, 0.25f), 1.0f);
                signatures["World Rewind"] = _t; }
            { var _t = new Template(0.15f, 0.60f);
                // Three rows. HandR's third argument goes 0.35, 0.70, 0.50, and HandL is listed at
                // 1.00 only.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.25f, 0.35f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.06f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.35f, 0.70f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f, 0.10f, 0.10f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.05f, 0.10f), 0.6f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.05f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.35f, 0.50f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.04f), 0.6f);
                signatures["Soul Drain"] = _t; }
            { var _t = new Template(0.20f, 0.40f);
                // HandR is the only hand. Its second argument falls from 0.35 to -0.05 by 1.00,
                // while Torso's second argument goes from 0.02 to -0.07 and its weight from 0.4 to
                // 0.7.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0.35f, 0.35f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.25f,-0.05f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.07f, 0.10f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.05f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.25f,-0.03f, 0.52f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.05f, 0.08f), 0.6f);
                signatures["Mana Zone"] = _t; }
            { var _t = new Template(0.15f, 0.30f);
                // FootR opens with a nonzero second argument (0.25) at weight 0.6 and returns to 0
                // at 1.00. It is the only foot in this block and is dropped at 2.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f,-0.10f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f,-0.10f, 0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.10f), 0.7f).At(MC_Pose.Limb.FootR, V(0f, 0.25f, 0.05f), 0.6f);
                // The hands stay mirrored at 0.30/-0.30 while their second argument rises from
                // -0.10 to 0.40.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.40f, 0.40f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.40f, 0.40f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f, 0.04f), 0.7f).At(MC_Pose.Limb.FootR, V(0f, 0f, 0.05f), 0.6f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.35f, 0.40f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.35f, 0.40f), 1.0f);
                signatures["Bone Lance"] = _t; }
            { var _t = new Template(0.15f, 0.40f);
                // HandR is the only hand. Head has a nonzero first argument (0.03, then 0.04) in
                // both rows where it appears.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.20f, 0.30f), 1.0f).At(MC_Pose.Limb.Head, V(0.03f, 0f, 0f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.35f, 0.62f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.06f), 0.5f).At(MC_Pose.Limb.Head, V(0.04f,-0.02f, 0.04f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.33f, 0.60f), 1.0f);
                signatures["Curse of Decay"] = _t; }
            { var _t = new Template(0.25f, 0.40f);
                // Mirrored hands whose second argument goes from -0.15 to 0.50 by 1.00 and to 0.45
                // at 2.00, where only the hands are listed.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.35f,-0.15f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.35f,-0.15f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.05f, 0.06f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.50f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.45f, 0.50f, 0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.04f,-0.05f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.05f,-0.06f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.45f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.45f, 0.45f, 0.30f), 1.0f);
                signatures["Reaper Wraiths"] = _t; }
            { var _t = new Template(0.25f, 0.35f);
                // The mirrored hands open from 0.10 to 0.60 in the first argument by 1.00. Torso's
                // second argument goes from -0.09 to 0.05, at weight 0.8 in both rows.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.15f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.15f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.09f, 0.12f), 0.8f).At(MC_Pose.Limb.Head, V(0f,-0.04f, 0.06f), 0.6f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.60f, 0.40f, 0f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.60f, 0.40f, 0f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.05f,-0.08f), 0.8f).At(MC_Pose.Limb.Head, V(0f, 0.07f,-0.08f), 0.7f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.55f, 0.35f, 0f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.55f, 0.35f, 0f), 1.0f);
                signatures["Death Wave"] = _t; }
            { var _t = new Template(0.15f, 0.60f);
                // HandR is the only hand. The rows sit at 0.00, 1.00, 1.60 and 2.00, and Head is
                // listed at 1.60 only.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.25f, 0.35f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.40f, 0.65f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.06f), 0.5f);
                _t.At(1.60f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.33f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.08f), 0.6f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.04f), 0.4f);
                // At 2.00, HandR's second argument rises again, from 0.33 to 0.45, and Torso's
                // third argument turns negative (-0.02).
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.45f, 0.45f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.01f,-0.02f), 0.5f);
                signatures["Soul Bind"] = _t; }
            { var _t = new Template(0.50f, 0.60f);
                // Mirrored hands whose second argument rises from 0.10 to 0.75 by 1.00. Torso and
                // Head both take weight 0.8 at 1.00, then 0.7 at 2.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.10f, 0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.10f, 0.15f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.04f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.75f, 0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.45f, 0.75f, 0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.06f,-0.08f), 0.8f).At(MC_Pose.Limb.Head, V(0f, 0.08f,-0.10f), 0.8f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.72f, 0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.45f, 0.72f, 0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.05f,-0.07f), 0.7f).At(MC_Pose.Limb.Head, V(0f, 0.07f,-0.08f), 0.7f);
                signatures["Dominion of the Dead"] = _t; }
            { var _t = new Template(0.12f, 0.20f);
                // This block is separate from the "Dismantle" entry near the top, with its own
                // Template arguments (0.12, 0.20). HandL is listed only in this row, at weight
                // 0.4.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0.35f, 0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.05f, 0f), 0.4f).At(MC_Pose.Limb.Head, V( 0.02f, 0f, 0f), 0.3f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.42f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V( 0.02f, 0.01f,-0.02f), 0.4f);
                // In 0.30, HandR's first argument moves from 0.15 to -0.40, and Head's first
                // argument changes sign from 0.02 at 0.00 to -0.02.
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V(-0.40f, 0.28f, 0.45f), 1.0f).At(MC_Pose.Limb.Torso, V(-0.04f,-0.01f, 0.04f), 0.6f).At(MC_Pose.Limb.Head, V(-0.02f, 0f, 0.02f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V(-0.38f, 0.25f, 0.42f), 1.0f);
                signatures["Sukuna Dismantle"] = _t; }
            { var _t = new Template(0.12f, 0.25f);
                // This block is separate from "Cleave" above. HandL appears only at 0.00 with
                // weight 0.4. HandR's third argument rises to 0.62 by 1.00 and then stays between
                // 0.60 and 0.66.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.30f, 0.35f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.22f,-0.08f, 0f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.42f, 0.62f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.03f), 0.4f).At(MC_Pose.Limb.Head, V(0f,-0.01f, 0.02f), 0.3f);
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.28f, 0.66f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.05f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.30f, 0.60f), 1.0f);
                signatures["Sukuna Cleave"] = _t; }
            { var _t = new Template(0.10f, 0.30f);
                // Five rows spaced 0.50 apart. The first and last rows set the hands as a mirrored
                // pair (0.40/-0.40), and the three rows in between alternate.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.40f, 0.40f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.40f, 0.40f, 0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.04f), 0.5f);
                // The 0.50 and 1.50 rows are identical. The 1.00 row between them is the same set
                // of values with the two hands exchanged and every first argument negated: HandL
                // (-0.45, 0.45, 0.15) at 0.50 becomes HandR (0.45, 0.45, 0.15) at 1.00, and
                // Torso's -0.03 becomes 0.03.
                _t.At(0.50f).At(MC_Pose.Limb.HandR, V(-0.30f, 0.20f, 0.50f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.45f, 0.45f, 0.15f), 1.0f).At(MC_Pose.Limb.Torso, V(-0.03f,-0.03f, 0.06f), 0.6f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.45f, 0.15f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.30f, 0.20f, 0.50f), 1.0f).At(MC_Pose.Limb.Torso, V( 0.03f,-0.03f, 0.06f), 0.6f);
                _t.At(1.50f).At(MC_Pose.Limb.HandR, V(-0.30f, 0.20f, 0.50f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.45f, 0.45f, 0.15f), 1.0f).At(MC_Pose.Limb.Torso, V(-0.03f,-0.03f, 0.06f), 0.6f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.40f, 0.30f, 0.40f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.40f, 0.30f, 0.40f), 1.0f);
                signatures["Dismantle Storm"] = _t; }
            { var _t = new Template(0.50f, 0.35f);
                // The two hands move opposite ways in the third argument: HandR from 0.40 to -0.05
                // and HandL from 0.45 to 0.70 by 1.00. Both stay near those values to 2.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.30f, 0.40f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.30f, 0.45f), 1.0f);
                // Head's first argument is -0.02 here, and this is the only row that lists Head.
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.42f,-0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.40f, 0.70f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.6f).At(MC_Pose.Limb.Head, V(-0.02f, 0f, 0.02f), 0.4f);
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.45f,-0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.40f, 0.72f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.01f, 0.03f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.40f,-0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.38f, 0.68f), 1.0f);
                signatures["Fuga"] = _t; }
            { var _t = new Template(0.60f, 0.50f);
                // The first two rows use hand values close to those of the Malevolent Shrine block
                // (0.03/-0.03, then 0.02/-0.02; third argument 0.32, then 0.35). This block has
                // its own Template (0.60, 0.50) and opens the hands to 0.50/-0.50 at 1.50.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.03f, 0.14f, 0.32f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.03f, 0.14f, 0.32f), 1.0f).At(MC_Pose.Limb.Head, V(0f,-0.05f, 0.04f), 0.5f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.02f, 0.16f, 0.35f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.02f, 0.16f, 0.35f), 1.0f).At(MC_Pose.Limb.Head, V(0f,-0.06f, 0.05f), 0.6f).At(MC_Pose.Limb.Torso, V(0f,-0.04f, 0.03f), 0.5f);
                // Head and Torso turn from negative to positive second arguments here (Head from
                // -0.06 to 0.04).
                _t.At(1.50f).At(MC_Pose.Limb.HandR, V( 0.50f, 0.30f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.50f, 0.30f, 0.10f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.04f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.03f,-0.04f), 0.6f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.50f, 0.25f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.50f, 0.25f, 0.10f), 1.0f);
                signatures["Sukuna Shrine"] = _t; }
            { var _t = new Template(0.15f, 0.30f);
                // Three rows. HandL appears only at 0.00 with weight 0.4, and HandR's third
                // argument rises from 0.20 to 0.62, then eases to 0.60.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.42f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.10f, 0f), 0.4f).At(MC_Pose.Limb.Head, V(0f, 0.01f,-0.01f), 0.3f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.40f, 0.62f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.03f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.38f, 0.60f), 1.0f);
                signatures["Gojo Blue"] = _t; }
            { var _t = new Template(0.30f, 0.30f);
                // Both hands have weight 1.0 in the first three rows. HandL's first argument goes
                // -0.05, 0.02, 0.00, so after 0.00 it is never negative. The 2.00 row lists HandR
                // alone.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.35f, 0.40f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.25f, 0.35f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.42f, 0.70f), 1.0f).At(MC_Pose.Limb.HandL, V( 0.02f, 0.38f, 0.50f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.04f), 0.5f);
                _t.At(1.30f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.48f, 0.55f), 1.0f).At(MC_Pose.Limb.HandL, V( 0f, 0.40f, 0.40f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.04f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.02f,-0.03f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.42f, 0.55f), 1.0f);
                signatures["Gojo Red"] = _t; }
            { var _t = new Template(0.40f, 0.30f);
                // The hands stay mirrored throughout. Their first argument closes from 0.55 to
                // 0.06 by 1.00, and their third goes 0.15, 0.45, 0.70, 0.66 across the four rows.
                // This block is separate from the "Hollow Purple" block at the top.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.55f, 0.35f, 0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.55f, 0.35f, 0.15f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.06f, 0.40f, 0.45f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.06f, 0.40f, 0.45f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.03f), 0.5f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.02f), 0.3f);
                _t.At(1.40f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.38f, 0.70f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.08f, 0.38f, 0.70f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.07f), 0.7f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.08f, 0.36f, 0.66f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.08f, 0.36f, 0.66f), 1.0f);
                signatures["Gojo Purple"] = _t; }
            { var _t = new Template(0.35f, 0.50f);
                // Three rows. HandR's second argument climbs from 0.40 to 0.85 by 1.00, and HandL
                // appears only at 0.00 with weight 0.4.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0.40f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f,-0.05f, 0.05f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.85f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.03f,-0.04f), 0.6f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.05f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.82f, 0.25f), 1.0f);
                signatures["Gojo Max Blue"] = _t; }
            { var _t = new Template(0.25f, 0.30f);
                // Both hands have weight 1.0 and trade positions in the third argument by 1.00:
                // HandR goes from -0.15 to 0.75 and HandL from 0.30 to -0.05. The 2.00 row lists
                // HandR alone.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.10f,-0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0.35f, 0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f,-0.03f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.35f, 0.75f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f, 0.20f,-0.05f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.08f), 0.7f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.33f, 0.70f), 1.0f);
                signatures["Yuji Divergent"] = _t; }
            { var _t = new Template(0.30f, 0.40f);
                // This block is separate from the "Black Flash" block above. HandR's third
                // argument goes from -0.35 to 0.85 and its first from 0.30 to 0, while HandL moves
                // the other way, from 0.35 to -0.20.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.20f,-0.35f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.40f, 0.35f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.08f,-0.06f), 0.7f).At(MC_Pose.Limb.Head, V(0f,-0.03f, 0.03f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0f, 0.38f, 0.85f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.15f,-0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.05f, 0.12f), 0.8f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0f, 0.36f, 0.80f), 1.0f);
                signatures["Yuji Black Flash"] = _t; }
            { var _t = new Template(0.30f, 0.30f);
                // The hands start mirrored at 0.10/-0.10 and close to 0.02/-0.02 by 1.00, where
                // HandL's second argument (0.40) differs slightly from HandR's (0.42). The 2.00
                // row repeats the 1.00 hands.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.35f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.35f, 0.30f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.02f, 0.42f, 0.45f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.02f, 0.40f, 0.45f), 1.0f).At(MC_Pose.Limb.Head, V(0f,-0.02f, 0.02f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.02f, 0.42f, 0.45f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.02f, 0.40f, 0.45f), 1.0f);
                signatures["Megumi Dogs"] = _t; }
            { var _t = new Template(0.30f, 0.30f);
                // The mirrored hands open from 0.05 to 0.30 in the first argument and rise from
                // 0.40 to 0.60 in the second by 1.00. The 2.00 row repeats them.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.40f, 0.35f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.40f, 0.35f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.60f, 0.40f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.60f, 0.40f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.02f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.60f, 0.40f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.60f, 0.40f), 1.0f);
                signatures["Megumi Nue"] = _t; }
            { var _t = new Template(0.35f, 0.40f);
                // HandR's second argument falls from 0.55 to -0.10 by 1.00, while HandL barely
                // moves (0.35 to 0.40). The 2.00 row keeps only HandR.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.55f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.35f, 0.25f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f,-0.10f, 0.45f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.10f, 0.40f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.08f), 0.7f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.15f,-0.08f, 0.45f), 1.0f);
                signatures["Megumi Elephant"] = _t; }
            { var _t = new Template(0.25f, 0.40f);
                // HandR's third argument goes from 0.00 to 0.80 by 1.00. HandL is listed only at
                // 1.00, at weight 1.0.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0.30f, 0f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f,-0.04f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.40f, 0.80f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.20f, 0f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.08f), 0.6f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.42f, 0.80f), 1.0f);
                signatures["Mahito Repel"] = _t; }
            { var _t = new Template(0.30f, 0.35f);
                // HandR is the only hand in this block. By 1.00 its third argument goes from -0.30
                // to 0.70 and its second from 0.70 to 0.50, and Torso's weight rises from 0.6 to
                // 0.7.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.70f,-0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f,-0.06f), 0.6f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.50f, 0.70f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.03f, 0.10f), 0.7f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.40f, 0.60f), 1.0f);
                signatures["Mahito Isomer"] = _t; }
            { var _t = new Template(0.25f, 0.30f);
                // HandR is alone at 0.00. HandL joins at 1.00 with weight 1.0 and is gone at 2.00,
                // where HandR repeats its 1.00 value.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.30f, 0.20f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.45f, 0.60f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0.25f, 0.05f), 1.0f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.45f, 0.60f), 1.0f);
                signatures["Jogo Insects"] = _t; }
            { var _t = new Template(0.30f, 0.40f);
                // Mirrored hands whose second argument rises from 0.05 to 0.80 by 1.00 while their
                // third eases from 0.25 to 0.20. The 2.00 row lists only the hands, at 0.78.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.05f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0.05f, 0.25f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.05f, 0.05f), 0.6f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.35f, 0.80f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.35f, 0.80f, 0.20f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.04f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.35f, 0.78f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.35f, 0.78f, 0.20f), 1.0f);
                signatures["Jogo Volcano"] = _t; }
            { var _t = new Template(0.35f, 0.50f);
                // HandR's second argument climbs from 0.40 to 0.95 by 1.00 and stays at 0.92.
                // HandL is listed at 1.00 only.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.40f, 0.20f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.95f, 0.15f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f, 0.20f, 0.10f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.04f,-0.05f), 0.6f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.92f, 0.15f), 1.0f);
                signatures["Jogo Meteor"] = _t; }
            { var _t = new Template(0.20f, 0.25f);
                // The hands take turns in the second argument: HandR 0.60 and HandL 0.30 at 0.00,
                // then the reverse at 1.00, while Torso's first argument flips from 0.04 to -0.04.
                // At 2.00 both hands meet at 0.70.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.60f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.30f, 0.10f), 1.0f).At(MC_Pose.Limb.Torso, V( 0.04f, 0f, 0f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.30f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.60f, 0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(-0.04f, 0f, 0f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.70f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.70f, 0.10f), 1.0f);
                // "Hakari Jackpot" and "Hakari Dance" both receive this block's `_t`.
                signatures["Hakari Jackpot"] = _t; signatures["Hakari Dance"] = _t; }
            { var _t = new Template(0.30f, 0.30f);
                // Both hands start with high second arguments (0.95 and 0.90) and drop to 0.10 and
                // 0.12 by 1.00, while their third arguments go from 0 to 0.60 and 0.55. Torso's
                // weight rises from 0.6 to 0.8.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.95f, 0f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.90f, 0f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.05f), 0.6f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.10f, 0.60f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.12f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.06f, 0.12f), 0.8f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.05f, 0.10f, 0.60f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.05f, 0.12f, 0.55f), 1.0f);
                signatures["Higuruma Execute"] = _t; }
            { var _t = new Template(0.25f, 0.30f);
                // HandL appears only at 0.00, at weight 0.4. HandR's third argument goes from 0.30
                // to 0.72, and the 2.00 row eases it to 0.70.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.18f, 0.30f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f,-0.05f, 0.02f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.42f, 0.72f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0f, 0.02f), 0.3f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.10f, 0.42f, 0.70f), 1.0f);
                signatures["Mob Point"] = _t; }
            { var _t = new Template(0.30f, 0.40f);
                // HandL appears only at 0.00. HandR peaks at (0.15, 0.60, 0.55) at 1.00 and holds
                // (0.15, 0.50, 0.50) at 1.60 and 2.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.45f, 0.45f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0f, 0.05f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.60f, 0.55f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0.03f), 0.4f);
                _t.At(1.60f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.50f, 0.50f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f,-0.02f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.50f, 0.50f), 1.0f);
                // Three keys, "Mob Crush", "Mob Grasp" and "Mob Collapse", are filled from this
                // block. "Collapse" without the prefix is a separate key, filled by the Decay
                // Flick block.
                signatures["Mob Crush"] = _t; signatures["Mob Grasp"] = _t; signatures["Mob Collapse"] = _t; }
            { var _t = new Template(0.20f, 0.30f);
                // HandR's first argument swings from -0.20 to 0.45 and its second from 0.10 to
                // 0.50 by 1.00. Torso starts all-zero, and HandL appears only at 1.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V(-0.20f, 0.10f, 0.30f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0f), 0.4f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.50f, 0.30f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0.10f, 0.10f), 1.0f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.48f, 0.30f), 1.0f);
                signatures["Mob Lash"] = _t; }
            { var _t = new Template(0.35f, 0.30f);
                // Mirrored hands whose third argument rises from 0.25 to 0.70 by 1.00. The 2.00
                // row repeats the 1.00 hands.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.35f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.35f, 0.25f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.45f, 0.70f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.45f, 0.70f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.02f, 0.05f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.12f, 0.45f, 0.70f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.12f, 0.45f, 0.70f), 1.0f);
                signatures["Mob Rainbow"] = _t; }
            { var _t = new Template(0.30f, 0.40f);
                // HandR's second argument dips from 0.00 to -0.20 at 1.00 and rises to 0.55 at
                // 1.60, the row where Torso returns to an all-zero value. HandL appears only at
                // 1.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0f, 0.40f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.05f, 0.06f), 0.6f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.20f,-0.20f, 0.45f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.20f, 0.10f, 0.10f), 1.0f).At(MC_Pose.Limb.Torso, V(0f,-0.08f, 0.08f), 0.7f);
                _t.At(1.60f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.55f, 0.45f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f, 0f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.20f, 0.55f, 0.45f), 1.0f);
                signatures["Mob Raise"] = _t; }
            { var _t = new Template(0.40f, 0.50f);
                // Mirrored hands that open from 0.30 to 0.45 in the first argument and rise from
                // 0.00 to 0.25 in the second by 1.00, edging to 0.28 at 2.00. Head and Torso are
                // listed only at 1.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0f, 0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0f, 0.05f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.25f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.45f, 0.25f, 0.10f), 1.0f).At(MC_Pose.Limb.Head, V(0f, 0.03f,-0.04f), 0.5f).At(MC_Pose.Limb.Torso, V(0f, 0.03f,-0.03f), 0.5f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.28f, 0.10f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.45f, 0.28f, 0.10f), 1.0f);
                // "Mob Nova" and "Mob Hundred" both receive this block's `_t`.
                signatures["Mob Nova"] = _t; signatures["Mob Hundred"] = _t; }
            { var _t = new Template(0.15f, 0.30f);
                // The hands keep first arguments 0.15/-0.15 in every row. By 1.00 their second
                // argument rises from 0.30 to 0.45 and their third from 0.20 to 0.50, and both
                // hold at 2.00.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.30f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.30f, 0.20f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0f,-0.03f), 0.5f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.45f, 0.50f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.45f, 0.50f), 1.0f).At(MC_Pose.Limb.Head, V(0f,-0.02f,-0.02f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.15f, 0.45f, 0.50f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.15f, 0.45f, 0.50f), 1.0f);
                // "Mob Barrier" and "Mob Push" both receive this block's `_t`.
                signatures["Mob Barrier"] = _t; signatures["Mob Push"] = _t; }
            { var _t = new Template(0.25f, 0.40f);
                // Every row lists only the two hands. They open from 0.25 to 0.60 in the first
                // argument by 1.00 and hold there.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.25f, 0.30f, 0.20f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.25f, 0.30f, 0.20f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.60f, 0.38f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.60f, 0.38f, 0.25f), 1.0f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.60f, 0.38f, 0.25f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.60f, 0.38f, 0.25f), 1.0f);
                signatures["Mob Hold"] = _t; }
            { var _t = new Template(0.25f, 0.40f);
                // The mirrored hands rise from 0.20 to 0.60 in the second argument and open from
                // 0.30 to 0.45 in the first by 1.00. Torso appears only at 1.00, and the 2.00 row
                // repeats the hands.
                _t.At(0.00f).At(MC_Pose.Limb.HandR, V( 0.30f, 0.20f, 0.05f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.30f, 0.20f, 0.05f), 1.0f);
                _t.At(1.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.60f, 0f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.45f, 0.60f, 0f), 1.0f).At(MC_Pose.Limb.Torso, V(0f, 0.02f,-0.02f), 0.4f);
                _t.At(2.00f).At(MC_Pose.Limb.HandR, V( 0.45f, 0.60f, 0f), 1.0f).At(MC_Pose.Limb.HandL, V(-0.45f, 0.60f, 0f), 1.0f);
                signatures["Mob Flex"] = _t; }
        }
    }
    #endregion
}
