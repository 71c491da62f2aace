/*
 * Picks the text shown for an editor field and the help line attached to it. Label decides by
 * field type whether a raw label is prettified and translated, only translated, or passed through.
 * Pretty first tries a fixed rename table, then splits camelCase and letter-digit boundaries. Tip
 * looks for help in three places in turn: the pluggable Describe delegate, a table of exact param
 * names, then a table keyed by the last segment of the name. AttachTooltip pairs a field with an
 * MC_Tooltip, which keeps the hovered tip and its start time in static fields.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo.Fields
{
    /// <summary>
    /// Turns the camelCase param names fields are labelled with ("hitStop") into
    /// readable names ("Hit Pause"), and knows a line of help for the fields that
    /// still need one, keyed by param name.
    /// </summary>
    public static class MC_FieldText
    {
        // Type-derived help for a field, tried before the word tables.
        public static System.Func<string, string> Describe;

        /// <summary>
        /// Caches prettified dropdown labels longer than 256 characters, up to 512 entries. Any
        /// string class can be cached here: the cache never expires, and a label found in it is
        /// returned without being translated again.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> longLabels
            = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// Keys are lower-case. Pretty looks up each raw name twice: once with its spaces removed,
        /// once with them kept. The keys that contain a space, such as "unit weight", can only
        /// match on the second lookup.
        /// </summary>
        private static readonly Dictionary<string, string> Renames = new Dictionary<string, string>
        {
            { "lowmasscap", "Min Mass For Full Force" },
            { "shakeamount", "Screen Shake" },
            { "setspeedonhit", "Speed After Hit" },
            { "hitstop", "Hit Pause" },
            { "blockpowerederneeded", "Block Power Needed" },
            { "blockpowerneeded", "Block Power Needed" },
            { "blockpoweredneeded", "Block Power Needed" },
            { "allowrepeat", "Can Hit Same Unit Again" },
            { "movetohitpoint", "Snap To Hit Point" },
            { "worldimpulse", "Launch Velocity (World)" },
            { "selfimpulse", "Launch Velocity (Forward)" },
            { "randomvelocityspread", "Random Spread" },
            { "unit weight", "Unit Weight (mass x)" },
            { "unit minrandomsize", "Min Random Size" },
            { "unit maxrandomsize", "Max Random Size" },
            { "holdinigwithtwohands", "Hold With Two Hands" },
            { "attackspeedmultiplier", "Attack Speed x" },
            { "damagemultiplier", "Damage x" },
            { "movementspeedmultiplier", "Move Speed x" },
            { "balancemultiplier", "Balance x" },
            { "balanceforcemultiplier", "Balance Force x" },
            { "armlimitmultiplier", "Arm Reach x" },
            { "necklimitmultiplier", "Neck Reach x" },
            { "dragmultiplier", "Air Drag x" },
            { "curveforce", "Swing Force" },
            { "candealdamageoutsideofswing", "Damage Outside Of Swing" },
            { "maxrange", "Attack Range" },
            { "maxangle", "Attack Angle" },
            { "internalcooldown", "Cooldown" },
            { "randomcooldown", "Random Cooldown" },
            { "shootrecoil", "Weapon Recoil" },
            { "torsorecoil", "Body Recoil" },
            { "numberofobjects", "Projectiles Per Shot" },
            { "objectstospawn", "On Hit Effects" },
            { "removeobjectstospawn", "Spawned Copy Has No Hit Effects" },
            { "childofthis", "Attach To Projectile" },
            { "numbertospawn", "Number To Spawn" },
        };

        // Keyed by the last name segment of the param: unique enough across the
        // fields, and it keeps this file small.
        private static readonly Dictionary<string, string> Tips = new Dictionary<string, string>
        {
            { "damage", "Damage dealt on a direct hit." },
            { "force", "How hard the hit knocks the target back." },
            { "lowmasscap", "Targets lighter than this still get pushed as if they weighed this much, so light units don't fly away." },
            { "shakeamount", "Camera shake when it hits." },
            { "setspeedonhit", "Caps the projectile's speed after it hits (0 = no change)." },
            { "hitstop", "Tiny freeze-frame on hit, for punchy impacts." },
            { "blockpoweredneeded", "How strong a block or shield must be to stop this." },
            { "allowedhits", "How many things it can hit before it stops." },
            { "allowrepeat", "Keep going after a hit instead of stopping (needed for piercing and bouncing)." },
            { "destroyonhit", "Remove the projectile when it stops, instead of leaving it stuck in the world." },
            { "movetohitpoint", "Snap the projectile to the exact point it hit." },
            { "ignoreteammates", "Fly straight through your own team." },
            { "alwayshitteammates", "Hit your own team too." },
            { "worldimpulse", "Starting velocity in world directions (X, Y up, Z)." },
            { "selfimpulse", "Starting velocity relative to where it's fired (Z = forward speed)." },
            { "velocity", "Extra starting velocity." },
            { "gravity", "How fast it falls. 0 = flies straight." },
            { "drag", "Air resistance; slows it down over time." },
            { "randomvelocityspread", "Random inaccuracy added to each shot." },
            { "spawnrotation", "Which way spawned effects face: along the surface normal, the projectile's direction, etc." },
            { "particleid", "A built-in game particle to play on hit, no prefab needed." },
            { "spawnonce", "Only spawn this effect on the first hit." },
            { "delay", "Wait this long before spawning." },
            { "internalcooldown", "Seconds between attacks." },
            { "maxrange", "How far away the unit starts attacking." },
            { "maxangle", "How far off-target the unit can attack." },
            { "curveforce", "How strongly the weapon is swung." },
            { "magsize", "Shots before reloading (1 = no magazine)." },
            { "reloadtime", "Seconds to reload a full magazine." },
            { "numberofobjects", "Projectiles fired per shot (shotgun-style)." },
            { "health", "Hit points." },
            { "sizemultiplier", "Overall unit size." },
            { "massmultiplier", "How heavy the unit is; heavier units are harder to knock over." },
            { "movementspeedmuiltiplier", "Walking/running speed." },
            { "balancemultiplier", "How well the unit stays on its feet." },
            { "israngedunit", "Ranged units keep their distance instead of charging in." },
            { "turnspeed", "How quickly the unit turns to face targets." },
            { "targetingcomponent", "Who the unit chooses to attack (or heal)." },
            { "range", "How far away it looks for targets." },
            { "startdelay", "Seconds after firing before it starts." },
            { "amplitude", "How far it weaves to each side." },
            { "frequency", "How many weaves per second." },
            { "vertical", "Weave up and down instead of side to side." },
            { "rotation", "Spin speed around X, Y and Z (degrees per second)." },
            { "self", "Spin around its own axes instead of the world's." },
            { "width", "Thickness of the trail or bolt." },
            { "length", "How long the trail lasts, in seconds." },
            { "colour", "Colour as red, green, blue from 0 to 1 (e.g. 1, 0.5, 0 = orange)." },
            { "opacity", "0 = invisible, 1 = solid." },
            { "minbounce", "Lowest share of speed kept after a bounce (0-1)." },
            { "maxbounce", "Highest share of speed kept after a bounce (0-1)." },
            { "minvel", "Never bounce slower than this." },
            { "minweight", "Only sticks into things at least this heavy." },
            { "hardstick", "Stick rigidly instead of wobbling." },
            { "spring", "How strongly a stuck projectile wobbles back into place." },
            { "damagepersecond", "Damage dealt every second." },
            { "duration", "How long it lasts, in seconds." },
            { "effectprefab", "The status effect to apply." },
            { "addtodead", "Also apply it to units that are already dead." },
            { "projectile", "Which projectile to spawn." },
            { "count", "How many to spawn." },
            { "spread", "Random spread angle in degrees." },
            { "onlyonce", "Only on the first hit." },
            { "outdistance", "How far it flies before turning back." },
            { "curve", "How much it curves while flying out (degrees per second)." },
            { "flylevel", "Ignore gravity so it flies flat." },
            { "maxtime", "Removed after this many seconds even if it never returns." },
            { "acceleration", "How quickly it speeds up." },
            { "maxspeed", "Top speed." },
            { "ignoregravity", "Fly straight instead of dropping." },
            { "fx", "An effect to show. None = the built-in look." },
            { "fxscale", "Size of the effect." },
            { "radius", "Size of the area, in metres." },
            { "height", "Height above the ground." },
            { "rehitinterval", "How often it can hit the same unit again." },
            { "interval", "Seconds between blinks." },
            { "distance", "How far each blink jumps." },
            { "removeoriginal", "Remove the original projectile when it splits." },
            { "piercecount", "How many units it goes through." },
            { "damagefalloff", "Share of damage lost per unit pierced (0-1)." },
            { "speedfalloff", "Share of speed lost per unit pierced (0-1)." },
            { "jumps", "How many extra enemies the lightning reaches." },
            { "falloff", "Share of damage kept on each jump (0-1)." },
            { "strength", "Pull strength. Negative values push units away." },
            { "affectallies", "Also affects your own team." },
            { "fuse", "Seconds before it explodes." },
            { "explosionfx", "Explosion effect. None = a default explosion." },
            { "sticktotarget", "Stay attached to whatever it hit while the fuse runs." },
            { "healalliespersecond", "Health per second given to your team inside." },
            { "effect", "Status effect applied to units inside." },
            { "lifestealpercent", "Percent of damage dealt that heals the shooter." },
            { "healallies", "Heal team-mates it hits instead of hurting them." },
            { "allyheal", "Health given to a team-mate it hits." },
            { "unitid", "Which unit to summon." },
            { "kind", "What it does." },
            { "includeself", "Also affects this unit." },
            { "healthpercent", "Health the unit comes back with, as a percent." },
            { "damageatzero", "Melee damage multiplier when almost dead (1 = no change)." },
            { "attackatzero", "Attack speed multiplier when almost dead (1 = no change)." },
            { "moveatzero", "Move speed multiplier when almost dead (1 = no change)." },
            { "sizeatzero", "Size multiplier when almost dead (1 = no change)." },
            { "preset", "How the unit moves and fights." },
            { "fleedistance", "How far it runs from enemies." },
            { "trigger", "When the ability happens." },
            { "cooldown", "Minimum seconds between uses." },
            { "action", "What the ability does." },
            { "amount", "Dash force, heal, damage or percent, depending on the action." },
            { "unit", "Which unit to use." },
            { "title", "Name shown on the boss bar." },
            { "shockdamage", "Damage of the shockwave at each phase change." },
            { "shockradius", "Size of the phase-change shockwave." },
            { "invulnerable", "Seconds the boss can't be hurt while changing phase." },
            { "healthbelow", "This phase starts when health drops below this percent." },
            { "weapon", "Weapon to switch to. None = keep the current one." },
            { "grow", "Grow (or shrink, if negative) by this percent." },
            { "heal", "Heal this percent of max health." },
            { "attack", "Extra attack speed, in percent." },
            { "move", "Extra move speed, in percent." },
            { "aura", "Change the aura for this phase." },
            { "aurastrength", "Strength of the phase aura." },
            { "scale", "Size (X, Y, Z)." },
            { "cost", "Gold cost." },
            { "enabled", "Turn this on to use it." },
        };

        // Tips that only make sense on one exact field, for when the last-segment
        // key is too ambiguous ("enabled", "size", "damage" mean different things).
        private static readonly Dictionary<string, string> Exact = new Dictionary<string, string>
        {
            { "MCB:homing:enabled", "Steers toward the nearest enemy while flying." },
            { "MCB:wave:enabled", "Weaves side to side (or up and down) while flying." },
            { "MCB:spin:enabled", "Spins while flying." },
            { "MCB:trail:enabled", "Leaves a coloured trail behind it." },
            { "MCB:boomerang:enabled", "Flies out, curves round and comes back to the thrower, hitting things both ways." },
            { "MCB:rocket:enabled", "Starts slow, then accelerates like a rocket with a flame." },
            { "MCB:orbit:enabled", "Circles the unit that fired it, hitting anything that touches it, then flies off." },
            { "MCB:blink:enabled", "Teleports forward every so often, skipping anything in between." },
            { "MCB:split:enabled", "Breaks into several projectiles mid-flight." },
            { "MCB:bounce:enabled", "Bounces off what it hits (turns Destroy On Hit off)." },
            { "MCB:stick:enabled", "Sticks into whatever it hits." },
            { "MCB:stickdmg:enabled", "Keeps hurting the unit it is stuck in." },
            { "MCB:effect:enabled", "Applies a status effect (fire, poison, freeze...) to the unit hit." },
            { "MCB:cluster:enabled", "Spawns more projectiles where it hits (cluster bombs)." },
            { "MCB:pierce:enabled", "Goes through several units, losing damage and speed each time." },
            { "MCB:chain:enabled", "Lightning jumps from the target to nearby enemies." },
            { "MCB:well:enabled", "Sucks units in (or blasts them away with negative strength) where it lands." },
            { "MCB:fuse:enabled", "Sticks in, beeps faster and faster, then explodes." },
            { "MCB:zone:enabled", "Leaves an area that hurts enemies (and can heal allies) for a while." },
            { "MCB:lifesteal:enabled", "Heals the shooter by part of the damage; can heal team-mates it hits instead." },
            { "MCB:summon:enabled", "Summons units where it lands." },
            { "MCU:aura:enabled", "A ring around the unit that affects everyone inside it every moment." },
            { "MCU:death:enabled", "Something happens when the unit dies." },
            { "MCU:curve:enabled", "The unit gets stronger (or weaker) as it loses health. Values are multipliers at 0 health." },
            { "MCU:ab1:enabled", "A custom ability: pick when it triggers and what it does." },
            { "MCU:ab2:enabled", "A custom ability: pick when it triggers and what it does." },
            { "MCU:ab3:enabled", "A custom ability: pick when it triggers and what it does." },
            { "MCU:boss:enabled", "Shows a boss health bar in battle; set up phases below." },
            { "MCU:phase1:enabled", "Triggers once when health drops below the threshold." },
            { "MCU:phase2:enabled", "Triggers once when health drops below the threshold." },
            { "MCU:phase3:enabled", "Triggers once when health drops below the threshold." },
            { "MCU:aura:strength", "Heal/Burn: health per second. Haste/Slow/Shield: percent. Scare: push strength." },
            { "MCU:ai:fleeBelow", "Run away from enemies once health drops below this percent (0 = never)." },
            { "MCU:ab1:value", "Seconds for 'Every X seconds', percent for 'Health below', metres for 'Enemy within'." },
            { "MCU:ab2:value", "Seconds for 'Every X seconds', percent for 'Health below', metres for 'Enemy within'." },
            { "MCU:ab3:value", "Seconds for 'Every X seconds', percent for 'Health below', metres for 'Enemy within'." },
            { "MCU:mount:unit", "The unit rides on top of this one, like a cavalry unit." },
        };

        // Field kinds whose labels are param names that get prettified.
        public static bool Prettify(UI_FieldType type)
        {
            // Eight kinds are prettified. Dropdowns are also prettified, but only in the part
            // before the colon.
            return type == UI_FieldType.FLOAT || type == UI_FieldType.INT ||
                   type == UI_FieldType.BOOL || type == UI_FieldType.VECTOR3 ||
                   type == UI_FieldType.EDITTEXT || type == UI_FieldType.DROPDOWN ||
                   type == UI_FieldType.SOUND || type == UI_FieldType.TOGGLE;
        }

        /// <summary>
        /// The single place a label is chosen for display.
        /// </summary>
        public static string Label(string raw, UI_FieldType type)
        {
            // Null and empty labels are returned unchanged.
            if (string.IsNullOrEmpty(raw)) return raw;
            // For kinds that are not prettified, Translated decides whether MC_Lang.T is applied.
            if (!Prettify(type))
            {
                // Labels that are translation keys are translated, all others pass through.
                if (Translated(type)) return MC_Lang.T(raw);
                return raw;
            }
            if (type == UI_FieldType.DROPDOWN)
            {
                // Dropdown options are stored as option + ":" + id, so only the part
                // before the colon may change. Long labels are cached.
                string cached;
                // Only labels longer than 256 characters are looked up in or stored to the cache;
                // shorter ones are rebuilt on every call.
                if (raw.Length > 256 && longLabels.TryGetValue(raw, out cached)) return cached;
                // A dropdown entry with no colon is returned exactly as stored, without
                // prettifying or translation.
                int colon = raw.IndexOf(':');
                // For example, "fireArrow:12" becomes the translation of "Fire Arrow" followed by
                // ":12". The id part keeps its colon and is never translated.
                string result = colon < 0
                    ? raw
                    : MC_Lang.T(Pretty(raw.Substring(0, colon))) + raw.Substring(colon);
                // Cap the cache so it can't grow without bound over a session.
                if (raw.Length > 256 && longLabels.Count < 512) longLabels[raw] = result;
                // Once the cache holds 512 entries, longer labels are still computed but no longer
                // stored.
                return result;
            }
            // Every other prettified kind is renamed or split first, then passed through
            // MC_Lang.T.
            return MC_Lang.T(Pretty(raw));
        }

        // The kinds whose labels hold translation keys.
        private static bool Translated(UI_FieldType type)
        {
            // Six kinds whose raw label is itself a translation key.
            return type == UI_FieldType.SPRITE || type == UI_FieldType.FACTION_SORT
                || type == UI_FieldType.FACTION_COLOR || type == UI_FieldType.BUTTON
                || type == UI_FieldType.NOTE || type == UI_FieldType.ADD;
        }

        public static string Pretty(string raw)
        {
            // The rename key drops spaces and case. "Hit Stop" and "hitStop" both become
            // "hitstop", which maps to "Hit Pause".
            string key = raw.Replace(" ", "").ToLowerInvariant();
            string renamed;
            // A rename replaces the whole label, including any parenthesised tail.
            if (Renames.TryGetValue(key, out renamed) || Renames.TryGetValue(raw.ToLowerInvariant(), out renamed)) return renamed;

            // Only the text before the first "(" is split and capitalised. For example,
            // "maxSpeed(m/s)" gives name "maxSpeed" and tail " (m/s)".
            int paren = raw.IndexOf('(');
            string name = paren < 0 ? raw : raw.Substring(0, paren);
            string tail = paren < 0 ? "" : " " + raw.Substring(paren);

            // Split camelCase and letter->number: "hitStop" reads as "Hit Stop"
            // and "velocity2" as "Velocity 2".
            name = Regex.Replace(name, "(?<=[a-z])(?=[A-Z])|(?<=[A-Za-z])(?=[0-9])", " ");
            // Joins runs of spaces left by the split, or already in the name, into one, then trims
            // the ends.
            name = Regex.Replace(name, " +", " ").Trim();
            // Only the first character is upper-cased. "magSize" becomes "mag Size" after the
            // split, then "Mag Size"; the other letters keep their case.
            if (name.Length > 0) name = char.ToUpperInvariant(name[0]) + name.Substring(1);
            // A name that starts with "(" leaves name empty, so the result is just the trimmed
            // tail.
            return (name + tail).Replace("  ", " ").Trim();
        }

        /// <summary>The line of help for a field, or null if there isn't one.</summary>
        public static string Tip(string paramName)
        {
            // Fields with no param name never get help.
            if (string.IsNullOrEmpty(paramName)) return null;
            // Type-derived help first; the word tables below are the fallback for
            // fields with no statable rule.
            if (Describe != null)
            {
                // A null from Describe falls through to the tables, so the delegate only needs to
                // answer for the names it knows.
                string described = Describe(paramName);
                if (described != null) return described;
            }
            string whole;
            // Exact keys match the full name, colons and case included. "MCB:homing:enabled" finds
            // its entry, but "mcb:homing:enabled" does not.
            if (Exact.TryGetValue(paramName, out whole)) return whole;
            // The key is the text after the last colon, with underscores removed and lower-cased.
            // "MCB:fuse:explosion_FX" looks up "explosionfx". A name with no colon uses the whole
            // string, because LastIndexOf gives -1 and the substring starts at 0.
            string key = paramName.Substring(paramName.LastIndexOf(':') + 1).Replace("_", "").ToLowerInvariant();
            string tip;
            return Tips.TryGetValue(key, out tip) ? tip : null;
        }

        public static void AttachTooltip(GameObject field, string paramName)
        {
            // The tip is looked up before field is checked, so Describe can run even when field is
            // null.
            string tip = Tip(paramName);
            if (field == null || tip == null) return;
            // The help text is translated at attach time, not on each hover.
            tip = MC_Lang.T(tip);
            field.AddComponent<MC_Tooltip>().text = tip;
            // A touch more obvious that there is help behind the label.
            var label = field.GetComponentsInChildren<Text>(true);
            // Only the first Text in the field's hierarchy is changed, inactive ones included.
            if (label.Length > 0)
            {
                // Lets the label catch the pointer, so hovering the label text counts as hovering
                // the field.
                label[0].raycastTarget = true;
                label[0].supportRichText = true;
                // The check stops a second marker from being appended when the label already ends
                // with a colour tag. Rich text was enabled just above so the tag renders as a
                // faint "?".
                if (!label[0].text.EndsWith("</color>")) label[0].text += " <color=#ffffff88>?</color>";
            }
        }
    }

    /// <summary>
    /// Holds a field's help text and publishes it while the pointer is over the field.
    /// </summary>
    public class MC_Tooltip : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        /// <summary>
        /// Set by AttachTooltip after the tip has been translated.
        /// </summary>
        public string text;

        // The tip under the pointer, and when it was entered.
        public static string Current;
        /// <summary>
        /// Uses unscaled time, so the recorded entry time still advances while Time.timeScale is 0.
        /// </summary>
        public static float Since;

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // One static slot is shared by every tooltip: the last field entered replaces any
            // earlier tip.
            Current = text; Since = Time.unscaledTime;
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // The slot is cleared only if it still holds this tooltip's text. Leaving an old field
            // after entering a new one therefore keeps the new tip.
            if (Current == text) Current = null;
        }

        // A tooltipped row can be removed while the pointer is still over it and
        // OnPointerExit never fires.
        private void OnDisable()
        {
            if (Current == text) Current = null;
        }
    }
}
