/*
 * Builds the table of fifty projectile behaviour definitions for this category and returns it as
 * one array. Each entry pairs a short Key string and a display Label with a component Type, and
 * lists that behaviour's editable settings as a Fields array. Each setting has an identifier, a
 * value kind (FLOAT, INT, BOOL or VECTOR3) and label text that usually carries a unit or range
 * hint. Every call allocates a new array and new definition objects, so callers do not share
 * entries between calls. Only the wall-bounce entry also sets Desc.
 */
using System;
using GarneNo.Fields;

namespace GarneNo
{
    public static partial class MC_ProjectileBehaviours
    {
        // =====================================================================
        // CATEGORY: Motion (how it flies)
        // =====================================================================
        private static BehaviourDef[] DefsMotion()
        {
            // The size is fixed at 50 and indices 0 to 49 are each filled exactly once below.
            // Adding a behaviour means raising this number: writing d[50] into a 50-slot array
            // throws IndexOutOfRangeException. A larger size with fewer assignments leaves
            // trailing null slots in the returned array.
            BehaviourDef[] d = new BehaviourDef[50];

            // Each entry follows the same shape: Key, Label, Type and a Fields array. The curve
            // rate is a FLOAT in degrees per second, and a BOOL chooses the turn side.
            d[0] = new BehaviourDef
            {
                Key = "curveball",
                Label = "Curveball",
                Type = typeof(MC_Curveball),
                Fields = new FieldDef[]
                {
                    F("curve", UI_FieldType.FLOAT, "Curve (deg/s)"),
                    F("curveLeft", UI_FieldType.BOOL, "CurveLeft"),
                }
            };
            // Three settings split the flight into phases by their labels: a boost duration in
            // seconds, an acceleration in metres per second per second, and a stall duration in
            // seconds.
            d[1] = new BehaviourDef
            {
                Key = "stall",
                Label = "Accelerate Then Stall",
                Type = typeof(MC_StallDrop),
                Fields = new FieldDef[]
                {
                    F("boostTime", UI_FieldType.FLOAT, "BoostTime (s)"),
                    F("acceleration", UI_FieldType.FLOAT, "Acceleration (m/s per s)"),
                    F("stallTime", UI_FieldType.FLOAT, "StallTime (s)"),
                }
            };
            // The turn rate is in degrees per second. The second setting is a per-second widening
            // amount and carries no unit in its label.
            d[2] = new BehaviourDef
            {
                Key = "spiralout",
                Label = "Spiral Outward",
                Type = typeof(MC_SpiralOut),
                Fields = new FieldDef[]
                {
                    F("turnSpeed", UI_FieldType.FLOAT, "TurnSpeed (deg/s)"),
                    F("widen", UI_FieldType.FLOAT, "Widen (per s)"),
                }
            };
            // This entry combines weave shape (amplitude in metres, frequency in weaves per
            // second) with a homing turn rate and a range. The identifiers turnSpeed and range
            // here are shared by several other entries below.
            d[3] = new BehaviourDef
            {
                Key = "snake",
                Label = "Snake",
                Type = typeof(MC_Snake),
                Fields = new FieldDef[]
                {
                    F("amplitude", UI_FieldType.FLOAT, "Amplitude (m)"),
                    F("frequency", UI_FieldType.FLOAT, "Frequency (weaves/s)"),
                    F("homing", UI_FieldType.FLOAT, "Homing (deg/s)"),
                    F("range", UI_FieldType.FLOAT, "Range (m)"),
                }
            };
            // Orbit size is given twice in different units, as a radius in metres and as a speed
            // in degrees per second, together with a lap count labelled Turns. The first setting,
            // range, is a distance in metres.
            d[4] = new BehaviourDef
            {
                Key = "orbittarget",
                Label = "Orbit The Target",
                Type = typeof(MC_OrbitTarget),
                Fields = new FieldDef[]
                {
                    F("range", UI_FieldType.FLOAT, "Range (m)"),
                    F("orbitRadius", UI_FieldType.FLOAT, "OrbitRadius (m)"),
                    F("turns", UI_FieldType.FLOAT, "Turns (laps)"),
                    F("orbitSpeed", UI_FieldType.FLOAT, "OrbitSpeed (deg/s)"),
                }
            };
            // The identifier maxDistance is shown to the user as "TurnBackAfter (m)". Label and
            // identifier are separate strings, so editing the label text leaves the identifier
            // untouched.
            d[5] = new BehaviourDef
            {
                Key = "return",
                Label = "Return To Sender",
                Type = typeof(MC_ReturnToSender),
                Fields = new FieldDef[]
                {
                    F("maxDistance", UI_FieldType.FLOAT, "TurnBackAfter (m)"),
                    F("returnSpeed", UI_FieldType.FLOAT, "ReturnSpeed (m/s)"),
                }
            };
            // The skip count is an INT, and the speed share per skip is a FLOAT whose label gives
            // a 0 to 1 range. Nothing in this table clamps it to that range.
            d[6] = new BehaviourDef
            {
                Key = "skip",
                Label = "Skip Along The Ground",
                Type = typeof(MC_SkipGround),
                Fields = new FieldDef[]
                {
                    F("skips", UI_FieldType.INT, "Skips"),
                    F("keep", UI_FieldType.FLOAT, "SpeedKeptPerSkip (0-1)"),
                }
            };
            // The identifier riseSpeed is labelled "EruptSpeed (m/s)", and after is labelled
            // "DigAfter (s)". Search by identifier, not by label, when tracing a setting.
            d[7] = new BehaviourDef
            {
                Key = "burrow",
                Label = "Burrow",
                Type = typeof(MC_Burrow),
                Fields = new FieldDef[]
                {
                    F("after", UI_FieldType.FLOAT, "DigAfter (s)"),
                    F("digSpeed", UI_FieldType.FLOAT, "DigSpeed (m/s)"),
                    F("range", UI_FieldType.FLOAT, "Range (m)"),
                    F("riseSpeed", UI_FieldType.FLOAT, "EruptSpeed (m/s)"),
                }
            };
            // This entry has two settings, both in metres: the arc's height and the range.
            d[8] = new BehaviourDef
            {
                Key = "lob",
                Label = "Mortar Lob",
                Type = typeof(MC_Lob),
                Fields = new FieldDef[]
                {
                    F("arcHeight", UI_FieldType.FLOAT, "ArcHeight (m)"),
                    F("range", UI_FieldType.FLOAT, "Range (m)"),
                }
            };
            // The identifier wait is labelled "HoldFor (s)". It is followed by the launch speed in
            // metres per second and a range in metres.
            d[9] = new BehaviourDef
            {
                Key = "delayed",
                Label = "Delayed Launch",
                Type = typeof(MC_DelayedLaunch),
                Fields = new FieldDef[]
                {
                    F("wait", UI_FieldType.FLOAT, "HoldFor (s)"),
                    F("speed", UI_FieldType.FLOAT, "LaunchSpeed (m/s)"),
                    F("range", UI_FieldType.FLOAT, "Range (m)"),
                }
            };
            // This entry has a single setting, a turn rate in degrees per second, using the same
            // turnSpeed identifier as the homing entries.
            d[10] = new BehaviourDef
            {
                Key = "followaim",
                Label = "Follow The Shooter's Aim",
                Type = typeof(MC_FollowAim),
                Fields = new FieldDef[]
                {
                    F("turnSpeed", UI_FieldType.FLOAT, "TurnSpeed (deg/s)"),
                }
            };
            // The INT copies is labelled "ExtraCopies", so the label shows the count as extra
            // copies. The BOOL label says off gives a line instead of a V.
            d[11] = new BehaviourDef
            {
                Key = "formation",
                Label = "Formation",
                Type = typeof(MC_Formation),
                Fields = new FieldDef[]
                {
                    F("copies", UI_FieldType.INT, "ExtraCopies"),
                    F("spacing", UI_FieldType.FLOAT, "Spacing (m)"),
                    F("vShape", UI_FieldType.BOOL, "VShape (off = line)"),
                }
            };
            // The identifier images is labelled "Decoys". The count is an INT and the offset is in
            // metres.
            d[12] = new BehaviourDef
            {
                Key = "mirror",
                Label = "Mirror Image (decoys)",
                Type = typeof(MC_MirrorImage),
                Fields = new FieldDef[]
                {
                    F("images", UI_FieldType.INT, "Decoys"),
                    F("offset", UI_FieldType.FLOAT, "Offset (m)"),
                }
            };
            // This entry has no settings. Its Fields is an empty array, not null, so the entry
            // still has a Fields array with zero items.
            d[13] = new BehaviourDef
            {
                Key = "invisible",
                Label = "Invisible In Flight",
                Type = typeof(MC_InvisibleFlight),
                Fields = new FieldDef[] { }
            };
            // Like the invisible entry above, this one has no settings and uses an empty Fields
            // array rather than null.
            d[14] = new BehaviourDef
            {
                Key = "phaseshield",
                Label = "Phase Through Shields",
                Type = typeof(MC_PhaseShields),
                Fields = new FieldDef[] { }
            };
            // This entry has one setting, a radius in metres. The identifier radius recurs in
            // several later entries.
            d[15] = new BehaviourDef
            {
                Key = "deflect",
                Label = "Deflect Enemy Projectiles",
                Type = typeof(MC_Deflect),
                Fields = new FieldDef[]
                {
                    F("radius", UI_FieldType.FLOAT, "Radius (m)"),
                }
            };
            // This entry has two settings: a range in metres, and a turn rate in degrees per
            // second. The same two identifiers appear in other entries, listed there with range
            // after turnSpeed.
            d[16] = new BehaviourDef
            {
                Key = "intercept",
                Label = "Intercept Enemy Projectiles",
                Type = typeof(MC_Intercept),
                Fields = new FieldDef[]
                {
                    F("range", UI_FieldType.FLOAT, "Range (m)"),
                    F("turnSpeed", UI_FieldType.FLOAT, "TurnSpeed (deg/s)"),
                }
            };
            // The strength label gives no unit beyond "pull force". The mid-air well entry at
            // index 49 labels its own strength "Pull (pull force)".
            d[17] = new BehaviourDef
            {
                Key = "magnetic",
                Label = "Magnetic",
                Type = typeof(MC_Magnetic),
                Fields = new FieldDef[]
                {
                    F("radius", UI_FieldType.FLOAT, "Radius (m)"),
                    F("strength", UI_FieldType.FLOAT, "Strength (pull force)"),
                }
            };
            // The units are mixed within this entry: growPerShot is labelled as a 0 to 1 fraction,
            // while damagePerShot is labelled as a percentage. Values entered for the two settings
            // are on different scales.
            d[18] = new BehaviourDef
            {
                Key = "absorb",
                Label = "Absorb Projectiles",
                Type = typeof(MC_Absorb),
                Fields = new FieldDef[]
                {
                    F("radius", UI_FieldType.FLOAT, "Radius (m)"),
                    F("growPerShot", UI_FieldType.FLOAT, "GrowPerShot (0-1)"),
                    F("damagePerShot", UI_FieldType.FLOAT, "DamagePerShot (%)"),
                }
            };
            // The spacing is in metres, the clone cap is an INT, and the spread is in degrees. The
            // label for everyMetres is shortened to "Every (m)".
            d[19] = new BehaviourDef
            {
                Key = "clonedist",
                Label = "Clone Every X Metres",
                Type = typeof(MC_CloneOnDistance),
                Fields = new FieldDef[]
                {
                    F("everyMetres", UI_FieldType.FLOAT, "Every (m)"),
                    F("maxClones", UI_FieldType.INT, "MaxClones"),
                    F("spread", UI_FieldType.FLOAT, "Spread (deg)"),
                }
            };
            // Indices 20, 21 and 22 have identical field lists (turnSpeed then range) and differ
            // only in Key, Label and component Type.
            d[20] = new BehaviourDef
            {
                Key = "seekstrong",
                Label = "Heat-Seeker (most health)",
                Type = typeof(MC_SeekStrongest),
                Fields = new FieldDef[]
                {
                    F("turnSpeed", UI_FieldType.FLOAT, "TurnSpeed (deg/s)"),
                    F("range", UI_FieldType.FLOAT, "Range (m)"),
                }
            };
            // This entry has the same two settings as the entry above. The label names the weakest
            // as its choice, and only the component Type tells the two apart here.
            d[21] = new BehaviourDef
            {
                Key = "seekweak",
                Label = "Coward Seeker (weakest)",
                Type = typeof(MC_SeekWeakest),
                Fields = new FieldDef[]
                {
                    F("turnSpeed", UI_FieldType.FLOAT, "TurnSpeed (deg/s)"),
                    F("range", UI_FieldType.FLOAT, "Range (m)"),
                }
            };
            // This is the third of the seeker entries that share the turnSpeed and range field
            // list. Its label names the biggest target.
            d[22] = new BehaviourDef
            {
                Key = "seekbig",
                Label = "Priority Target (biggest)",
                Type = typeof(MC_SeekBiggest),
                Fields = new FieldDef[]
                {
                    F("turnSpeed", UI_FieldType.FLOAT, "TurnSpeed (deg/s)"),
                    F("range", UI_FieldType.FLOAT, "Range (m)"),
                }
            };
            // The boost is labelled as a percentage and its duration is in seconds. The radius is
            // in metres, like the other radius settings.
            d[23] = new BehaviourDef
            {
                Key = "boostallies",
                Label = "Boost Allies It Passes",
                Type = typeof(MC_BoostAllies),
                Fields = new FieldDef[]
                {
                    F("radius", UI_FieldType.FLOAT, "Radius (m)"),
                    F("speedPercent", UI_FieldType.FLOAT, "Boost (%)"),
                    F("duration", UI_FieldType.FLOAT, "Duration (s)"),
                }
            };
            // This entry is the first to use a VECTOR3 setting, a colour whose label asks for red,
            // green and blue components from 0 to 1. The interval and lifetime are in seconds.
            d[24] = new BehaviourDef
            {
                Key = "lighttrail",
                Label = "Light Trail",
                Type = typeof(MC_LightTrail),
                Fields = new FieldDef[]
                {
                    F("interval", UI_FieldType.FLOAT, "Every (s)"),
                    F("lasts", UI_FieldType.FLOAT, "Lasts (s)"),
                    F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"),
                }
            };
            // The smoke trail and the ice trail at index 26 have the same five identifiers in the
            // same order, with only the Key, Label and Type differing. The slow amount is labelled
            // as a percentage.
            d[25] = new BehaviourDef
            {
                Key = "smoketrail",
                Label = "Smoke Screen Trail",
                Type = typeof(MC_SmokeTrail),
                Fields = new FieldDef[]
                {
                    F("interval", UI_FieldType.FLOAT, "Every (s)"),
                    F("radius", UI_FieldType.FLOAT, "Radius (m)"),
                    F("lasts", UI_FieldType.FLOAT, "Lasts (s)"),
                    F("slowPercent", UI_FieldType.FLOAT, "Slow (%)"),
                    F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"),
                }
            };
            // This entry's field list matches the smoke trail above exactly: interval, radius,
            // lasts, slowPercent and colour.
            d[26] = new BehaviourDef
            {
                Key = "icetrail",
                Label = "Ice Trail",
                Type = typeof(MC_IceTrail),
                Fields = new FieldDef[]
                {
                    F("interval", UI_FieldType.FLOAT, "Every (s)"),
                    F("radius", UI_FieldType.FLOAT, "Radius (m)"),
                    F("lasts", UI_FieldType.FLOAT, "Lasts (s)"),
                    F("slowPercent", UI_FieldType.FLOAT, "Slow (%)"),
                    F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"),
                }
            };
            // This entry has three settings: a spin rate in degrees per second, a damage gain in
            // percent per second and a percentage ceiling. By their labels, the gain and the
            // ceiling share the same percentage scale.
            d[27] = new BehaviourDef
            {
                Key = "spinup",
                Label = "Spin Up",
                Type = typeof(MC_SpinUp),
                Fields = new FieldDef[]
                {
                    F("spinPerSecond", UI_FieldType.FLOAT, "Spin (deg/s)"),
                    F("damagePerSecond", UI_FieldType.FLOAT, "DamageGain (% per s)"),
                    F("maxBonus", UI_FieldType.FLOAT, "MaxBonus (%)"),
                }
            };
            // This entry has two settings, both in seconds: the time before the flip and the
            // flip's length.
            d[28] = new BehaviourDef
            {
                Key = "gravflip",
                Label = "Gravity Flip",
                Type = typeof(MC_GravityFlip),
                Fields = new FieldDef[]
                {
                    F("flipAfter", UI_FieldType.FLOAT, "FlipAfter (s)"),
                    F("flipTime", UI_FieldType.FLOAT, "FlipTime (s)"),
                }
            };
            // The two settings are durations in seconds for the alternating moving and paused
            // phases.
            d[29] = new BehaviourDef
            {
                Key = "stutter",
                Label = "Stutter",
                Type = typeof(MC_Stutter),
                Fields = new FieldDef[]
                {
                    F("moveTime", UI_FieldType.FLOAT, "MoveTime (s)"),
                    F("pauseTime", UI_FieldType.FLOAT, "PauseTime (s)"),
                }
            };
            // Its settings mirror the gravity flip entry, a start time and a duration in seconds,
            // under different identifiers.
            d[30] = new BehaviourDef
            {
                Key = "loop",
                Label = "Loop-de-Loop",
                Type = typeof(MC_LoopDeLoop),
                Fields = new FieldDef[]
                {
                    F("loopAfter", UI_FieldType.FLOAT, "LoopAfter (s)"),
                    F("loopTime", UI_FieldType.FLOAT, "LoopTime (s)"),
                }
            };
            // The identifier after is labelled "SplitAfter (s)" and count is labelled "Minis". The
            // size is labelled as a multiplier.
            d[31] = new BehaviourDef
            {
                Key = "swarm",
                Label = "Swarm (homing minis)",
                Type = typeof(MC_Swarm),
                Fields = new FieldDef[]
                {
                    F("after", UI_FieldType.FLOAT, "SplitAfter (s)"),
                    F("count", UI_FieldType.INT, "Minis"),
                    F("sizeScale", UI_FieldType.FLOAT, "MiniSize (x)"),
                }
            };
            // The identifier interval is labelled "StepEvery (s)" and stepDistance "StepLength
            // (m)". The colour uses the same 0 to 1 RGB VECTOR3 label as the trail entries.
            d[32] = new BehaviourDef
            {
                Key = "lightningstep",
                Label = "Lightning Step",
                Type = typeof(MC_LightningStep),
                Fields = new FieldDef[]
                {
                    F("interval", UI_FieldType.FLOAT, "StepEvery (s)"),
                    F("stepDistance", UI_FieldType.FLOAT, "StepLength (m)"),
                    F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"),
                }
            };
            // This entry has two settings: the swing is an angle in degrees and the period is in
            // seconds.
            d[33] = new BehaviourDef
            {
                Key = "pendulum",
                Label = "Pendulum Swing",
                Type = typeof(MC_Pendulum),
                Fields = new FieldDef[]
                {
                    F("swing", UI_FieldType.FLOAT, "Swing (deg)"),
                    F("period", UI_FieldType.FLOAT, "Period (s)"),
                }
            };
            // The identifier armAfter is labelled "StopAfter (s)", the same label text used for
            // after in the black hole entry. The remaining settings are a trigger range in metres,
            // a dart speed in metres per second and a maximum wait in seconds.
            d[34] = new BehaviourDef
            {
                Key = "mine",
                Label = "Proximity Mine",
                Type = typeof(MC_ProximityMine),
                Fields = new FieldDef[]
                {
                    F("armAfter", UI_FieldType.FLOAT, "StopAfter (s)"),
                    F("triggerRange", UI_FieldType.FLOAT, "TriggerRange (m)"),
                    F("dartSpeed", UI_FieldType.FLOAT, "DartSpeed (m/s)"),
                    F("maxWait", UI_FieldType.FLOAT, "MaxWait (s)"),
                }
            };
            // The VECTOR3 here is a direction and strength in X, Y, Z, labelled as an
            // acceleration, not as a colour.
            d[35] = new BehaviourDef
            {
                Key = "wind",
                Label = "Crosswind",
                Type = typeof(MC_Crosswind),
                Fields = new FieldDef[]
                {
                    F("wind", UI_FieldType.VECTOR3, "Wind X,Y,Z (m/s per s)"),
                }
            };
            // The identifier jitter is labelled "Jump (m)". The interval is in seconds.
            d[36] = new BehaviourDef
            {
                Key = "chaosblink",
                Label = "Chaos Blink",
                Type = typeof(MC_ChaosBlink),
                Fields = new FieldDef[]
                {
                    F("interval", UI_FieldType.FLOAT, "Every (s)"),
                    F("jitter", UI_FieldType.FLOAT, "Jump (m)"),
                }
            };
            // The fade is in seconds and the colour uses the 0 to 1 RGB VECTOR3 label.
            d[37] = new BehaviourDef
            {
                Key = "afterimages",
                Label = "Afterimages",
                Type = typeof(MC_Afterimages),
                Fields = new FieldDef[]
                {
                    F("interval", UI_FieldType.FLOAT, "Every (s)"),
                    F("fade", UI_FieldType.FLOAT, "Fade (s)"),
                    F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"),
                }
            };
            // This is the third entry with no settings and an empty Fields array.
            d[38] = new BehaviourDef
            {
                Key = "laser",
                Label = "Laser Straight",
                Type = typeof(MC_LaserStraight),
                Fields = new FieldDef[] { }
            };
            // This is the only entry in the table that sets Desc. Its text documents the keep
            // fraction with its own example, 0.9 meaning 90%, and covers the three surface
            // switches and the retarget option. The identifier offUnits is labelled
            // "BounceOffEnemies", and retargetRange is the only setting here measured in metres.
            d[39] = new BehaviourDef
            {
                Key = "wallbounce",
                Label = "Bounce (walls, ground, units)",
                Type = typeof(MC_WallBounce),
                // the off switches are here too, so 'wall' is not the only way to use it
                Desc = "Bounces off walls, and if ticked off the ground and enemy units, keeping a share of its speed each time (0.9 = 90%). Retarget sends it at the nearest enemy after every bounce.",
                Fields = new FieldDef[]
                {
                    F("bounces", UI_FieldType.INT, "Bounces"),
                    F("keep", UI_FieldType.FLOAT, "SpeedKeptPerBounce (0-1)"),
                    F("offWalls", UI_FieldType.BOOL, "BounceOffWalls"),
                    F("offGround", UI_FieldType.BOOL, "BounceOffGround"),
                    F("offUnits", UI_FieldType.BOOL, "BounceOffEnemies"),
                    F("retarget", UI_FieldType.BOOL, "RetargetNearestEnemy"),
                    F("retargetRange", UI_FieldType.FLOAT, "RetargetRange (m)"),
                }
            };
            // This entry has three settings: the distance in metres, the throw count as an INT and
            // the speed in metres per second.
            d[40] = new BehaviourDef
            {
                Key = "yoyo",
                Label = "Yo-Yo",
                Type = typeof(MC_YoYo),
                Fields = new FieldDef[]
                {
                    F("distance", UI_FieldType.FLOAT, "Distance (m)"),
                    F("throws", UI_FieldType.INT, "Throws"),
                    F("speed", UI_FieldType.FLOAT, "Speed (m/s)"),
                }
            };
            // This entry has two settings: the radius in metres and a drain rate in hit points per
            // second.
            d[41] = new BehaviourDef
            {
                Key = "leech",
                Label = "Leech Trail",
                Type = typeof(MC_LeechTrail),
                Fields = new FieldDef[]
                {
                    F("radius", UI_FieldType.FLOAT, "Radius (m)"),
                    F("drainPerSecond", UI_FieldType.FLOAT, "DrainPerSecond (hp/s)"),
                }
            };
            // This entry has a single setting, an angle in degrees.
            d[42] = new BehaviourDef
            {
                Key = "crossfire",
                Label = "Crossfire",
                Type = typeof(MC_Crossfire),
                Fields = new FieldDef[]
                {
                    F("angle", UI_FieldType.FLOAT, "Angle (deg)"),
                }
            };
            // The identifier is radius, but its label is "HitRadius (m)" rather than plain Radius.
            d[43] = new BehaviourDef
            {
                Key = "clash",
                Label = "Clash With Enemy Shots",
                Type = typeof(MC_ProjectileClash),
                Fields = new FieldDef[]
                {
                    F("radius", UI_FieldType.FLOAT, "HitRadius (m)"),
                }
            };
            // This entry and holdglow at index 47 show the same label texts "FullChargeAfter (s)"
            // and "MaxBonusDamage (%)". The identifiers behind them differ: chargeTime and
            // maxDamage here, fullAfter and damageBonus there.
            d[44] = new BehaviourDef
            {
                Key = "chargeshot",
                Label = "Charge Shot (waits = bigger)",
                Type = typeof(MC_ChargeShot),
                Fields = new FieldDef[]
                {
                    F("chargeTime", UI_FieldType.FLOAT, "FullChargeAfter (s)"),
                    F("maxDamage", UI_FieldType.FLOAT, "MaxBonusDamage (%)"),
                    F("maxSize", UI_FieldType.FLOAT, "MaxSize (x)"),
                }
            };
            // This entry uses the same turnSpeed and range field list as the seeker entries at
            // indices 20 to 22.
            d[45] = new BehaviourDef
            {
                Key = "leadhoming",
                Label = "Lead-The-Target Homing",
                Type = typeof(MC_LeadHoming),
                Fields = new FieldDef[]
                {
                    F("turnSpeed", UI_FieldType.FLOAT, "TurnSpeed (deg/s)"),
                    F("range", UI_FieldType.FLOAT, "Range (m)"),
                }
            };
            // The identifier count is labelled "Shots", the spread is in degrees, and a BOOL
            // chooses whether the first shot remains.
            d[46] = new BehaviourDef
            {
                Key = "releasesplit",
                Label = "Split When Released (held shots)",
                Type = typeof(MC_SplitOnRelease),
                Fields = new FieldDef[]
                {
                    F("count", UI_FieldType.INT, "Shots"),
                    F("spread", UI_FieldType.FLOAT, "Spread (deg)"),
                    F("keepOriginal", UI_FieldType.BOOL, "KeepOriginal"),
                }
            };
            // This entry lists maxSize before damageBonus, the reverse of the charge shot's order
            // for the matching labels. It also adds an RGB colour.
            d[47] = new BehaviourDef
            {
                Key = "holdglow",
                Label = "Charge Up While Held",
                Type = typeof(MC_HoldGlow),
                Fields = new FieldDef[]
                {
                    F("fullAfter", UI_FieldType.FLOAT, "FullChargeAfter (s)"),
                    F("maxSize", UI_FieldType.FLOAT, "MaxSize (x)"),
                    F("damageBonus", UI_FieldType.FLOAT, "MaxBonusDamage (%)"),
                    F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"),
                }
            };
            // The identifier triggerDistance is labelled "OpensWithin (m)" and exitDistance
            // "ExitBehind (m)". Every length setting here is in metres.
            d[48] = new BehaviourDef
            {
                Key = "portal",
                Label = "Portal Shot (comes out behind)",
                Type = typeof(MC_PortalShot),
                Fields = new FieldDef[]
                {
                    F("triggerDistance", UI_FieldType.FLOAT, "OpensWithin (m)"),
                    F("exitDistance", UI_FieldType.FLOAT, "ExitBehind (m)"),
                    F("range", UI_FieldType.FLOAT, "Range (m)"),
                    F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"),
                }
            };
            // With six settings, this last slot has the longest field list in the table. The BOOL
            // label says off means the well collapses instead of flying on. The strength is
            // labelled "Pull (pull force)" and the damage rate is in hit points per second.
            d[49] = new BehaviourDef
            {
                Key = "airwell",
                Label = "Mid-Air Black Hole",
                Type = typeof(MC_MidAirWell),
                Fields = new FieldDef[]
                {
                    F("after", UI_FieldType.FLOAT, "StopAfter (s)"),
                    F("duration", UI_FieldType.FLOAT, "Duration (s)"),
                    F("radius", UI_FieldType.FLOAT, "Radius (m)"),
                    F("strength", UI_FieldType.FLOAT, "Pull (pull force)"),
                    F("damagePerSecond", UI_FieldType.FLOAT, "DamagePerSecond (hp/s)"),
                    F("thenContinue", UI_FieldType.BOOL, "FliesOnAfter (off = collapses)"),
                }
            };

            // The array returned here has all 50 slots filled by the assignments above.
            return d;
        }
    }
}
