/*
 * Keeps extra sound rows per slot (attack, collision, shot, hit) on an MC_ExtraSounds component
 * attached to an asset, and plays them alongside or instead of the stock sound. Editor fields
 * named "MCSnd:slot:field" read and write rows through DataFromAsset and DataToAsset, and Collect
 * and Apply turn the rows into tab-separated lines and back. The component is added on the first
 * real edit, and Prune removes it once it holds nothing. Install patches CollisionSound.DoEffect
 * and ProjectileHit.DoGameplayEffects so that Pick chooses a row and Fire plays it, either at once
 * or later through MC_SoundExtraRunner. The projectile prefix and postfix share two static fields
 * to blank the stock sound path for one hit and then restore it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using GarneNo.Database;
using GarneNo.Fields;
using TFBGames;
using UnityEngine;

namespace GarneNo
{
    // Extra sound rows next to the stock ones, on weapons and projectiles:
    // a weapon's attack sounds, its collision crunch and a projectile's hit crash.
    // The patches only act when a mod attached rows, so a vanilla weapon never notices them.
    public static class MC_SoundExtras
    {
        /// <summary>
        /// A field name is this prefix, a slot key and a field, joined by ':' into exactly three
        /// parts; for example, "MCSnd:col:vol" gives slot 1 and field "vol".
        /// </summary>
        public const string Prefix = "MCSnd:";
        /// <summary>
        /// A key's position here is the slot number passed to ListOf and ModeOf, and DataToAsset
        /// checks slot 1 by number for the collision crunch, so the order must not change.
        /// </summary>
        static readonly string[] SlotKeys = { "atk", "col", "shot", "hit" };
        public const int PickMain = -1;       // no main row; the stock one keeps its schedule
        public const int PickAll = -2;        // every row together while sound mode is Layer
        /// <summary>
        /// This may be null if the field is not found, and every use checks for that before
        /// blanking or restoring the stock hit sound.
        /// </summary>
        static readonly FieldInfo HitPathField =
            HarmonyLib.AccessTools.Field(typeof(ProjectileHit), "soundPathData");

        // ---- Layout ------------------------------------------------------------------

        // One foldable group per slot: the mode choice plus a list, every row one sound
        // with its own volume and extra delay.
        public static void AddUI(MC_UIGroup parent, string key)
        {
            // For the key "atk" this builds "MCSnd:atk:mode", "MCSnd:atk:sound" and so on, which
            // is the three-part form the data methods parse.
            string section = Prefix + key + ":";
            // The dropdown index is the stored mode: 0 is Random and 1 is Layer, which Pick turns
            // into PickAll.
            parent.AddData(UI_FieldType.DROPDOWN, section + "mode",
                "Several Sounds:Random (pick one each time)/Layer (play all together)",
                AssetType.UNIT, false, true);
            // Each entry in this group is one list row, and its position arrives in the data
            // methods as parentListIndex.
            var group = new MC_UIGroup(section + "sound", "+ Sound", false, false);
            group.AddData(UI_FieldType.SOUND, section + "sound", "Sound", AssetType.SOUND, true, true);
            group.AddData(UI_FieldType.FLOAT, section + "vol", "Volume", AssetType.UNIT, false, true);
            group.AddData(UI_FieldType.FLOAT, section + "wait", "Delay Offset (s)", AssetType.UNIT, false, true);
            group.AddData(UI_FieldType.BUTTON, section + "remove", "Remove This Sound",
                AssetType.UNIT, true, true);
            // Reading "…:list" returns the row count, so the editor knows how many rows to draw.
            parent.AddList(section + "list", "More Sounds", group, true, true, false);
        }

        // ---- The slots, as the component on the asset holds them ---------------------

        static int SlotOf(string key) { return Array.IndexOf(SlotKeys, key); }
        static MC_ExtraSounds Get(GameObject asset)
        {
            return (asset != null) ? asset.GetComponent<MC_ExtraSounds>() : null;
        }
        /// <summary>
        /// An out-of-range index gives null, which lets DataToAsset tell a fresh editor row apart
        /// from an existing one.
        /// </summary>
        static MC_ExtraSound Row(MC_ExtraSounds ex, int slot, int row)
        {
            if (ex == null) return null;
            var list = ex.ListOf(slot);
            return (row >= 0 && row < list.Count) ? list[row] : null;
        }

        // "MCSnd:slot:field" -> value.
        public static object DataFromAsset(string paramName, GameObject asset, int parentListIndex)
        {
            string[] parts = paramName.Split(':');
            int slot = parts.Length == 3 ? SlotOf(parts[1]) : -1;
            // Names that do not split into three parts, or that use an unknown slot key, are
            // reported as not found so the caller can try other handlers.
            if (slot < 0) return "ParamNotFound";
            MC_ExtraSounds ex = Get(asset);
            MC_ExtraSound row = Row(ex, slot, parentListIndex);
            // Missing rows read back as defaults: no sound, volume 1 and delay 0.
            switch (parts[2])
            {
                case "mode":
                    return (ex != null) ? ex.ModeOf(slot) : 0;
                case "list":
                    return (ex != null) ? ex.ListOf(slot).Count : 0;
                case "sound":
                    return (row != null) ? row.sound : "";
                case "vol":
                    return (row != null) ? row.volume : 1f;
                case "wait":
                    return (row != null) ? row.delay : 0f;
                case "remove":
                    return null;
            }
            return "ParamNotFound";
        }

        // Returns true if the value was applied (even a no-op); false lets caller fall through.
        public static bool DataToAsset(string paramName, GameObject asset, object value, int parentListIndex)
        {
            string[] parts = paramName.Split(':');
            int slot = parts.Length == 3 ? SlotOf(parts[1]) : -1;
            if (slot < 0 || asset == null) return false;
            MC_ExtraSounds ex = Get(asset);
            string field = parts[2];

            if (field == "mode")
            {
                // Setting mode 0 on an asset with no component, or writing an unchanged mode,
                // returns early so no empty component is created.
                int m = (value != null) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : 0;
                if ((ex == null && m == 0)
                    || (ex != null && ex.ModeOf(slot) == m)) return true;
                ex = ex ?? asset.AddComponent<MC_ExtraSounds>();
                ex.SetMode(slot, m);
                // Switching back to mode 0 while no rows remain lets Prune drop the component.
                Prune(ex);
                return true;
            }
            if (field == "sound")
            {
                string sound = SoundName(value);
                // An empty name or "None" changes nothing, but still counts as handled.
                if (sound == null) return true;
                int rows = (ex != null) ? ex.ListOf(slot).Count : 0;
                // An index equal to the row count is the editor's new row; with 2 rows, index 2
                // appends a third row.
                if (parentListIndex == rows)
                {
                    ex = ex ?? asset.AddComponent<MC_ExtraSounds>();
                    ex.ListOf(slot).Add(new MC_ExtraSound { sound = sound });
                    // the crunch is a CollisionSound component; give it one to play if absent
                    if (slot == 1
                        && asset.GetComponent<CollisionWeapon>() != null
                        && asset.GetComponent<CollisionSound>() == null)
                        asset.AddComponent<CollisionSound>();
                }
                else
                {
                    MC_ExtraSound r = Row(ex, slot, parentListIndex);
                    if (r != null) r.sound = sound;
                }
                return true;
            }
            if (field == "vol" || field == "wait")
            {
                MC_ExtraSound r = Row(ex, slot, parentListIndex);
                if (r != null && value != null)
                {
                    // Negative input is clamped to 0, and Queue skips a row whose volume is 0.
                    float f = Mathf.Max(0f, Convert.ToSingle(value, CultureInfo.InvariantCulture));
                    if (field == "vol") r.volume = f; else r.delay = f;
                }
                return true;
            }
            if (field == "remove")
            {
                // A row is removed only when the value is null and the row exists.
                if (value == null && Row(ex, slot, parentListIndex) != null)
                {
                    ex.ListOf(slot).RemoveAt(parentListIndex);
                    Prune(ex);
                }
                return true;
            }
            return false;
        }

        // a sound field edits to a name, an id or None
        static string SoundName(object value)
        {
            if (value is string s) return (!string.IsNullOrEmpty(s) && s != "None") ? s : null;
            // An ID is looked up in the sound database, and a result that is not a string becomes
            // null, which leaves the row unchanged.
            if (value is DatabaseID id)
                return MC_DatabaseMaster._instance.GetItemByGUID(id, AssetType.SOUND) as string;
            return null;
        }

        // Leave no empty component behind.
        static void Prune(MC_ExtraSounds ex)
        {
            // DestroyImmediate removes the component at once instead of at the end of the frame.
            if (ex != null && ex.IsEmpty) UnityEngine.Object.DestroyImmediate(ex);
        }

        // ---- Sharing by file ----------------------------------------------------------

        // The component's lines, or null when there is nothing to share.
        // "mode<TAB>slot<TAB>m" and "snd<TAB>slot<TAB>vol<TAB>wait<TAB>name".
        public static string[] Collect(GameObject asset)
        {
            MC_ExtraSounds ex = Get(asset);
            if (ex == null) return null;
            var lines = new List<string>();
            for (int s = 0; s < SlotKeys.Length; s++)
            {
                // Mode 0 is the default and is not written, so Apply leaves it in place.
                if (ex.ModeOf(s) != 0)
                    lines.Add("mode\t" + SlotKeys[s] + "\t" + ex.ModeOf(s).ToString(CultureInfo.InvariantCulture));
                // The "R" format lets float.Parse in Apply get back exactly the same value, as in
                // "snd\tcol\t0.5\t0.25\tname".
                foreach (MC_ExtraSound e in ex.ListOf(s))
                    lines.Add("snd\t" + SlotKeys[s] + "\t" + e.volume.ToString("R", CultureInfo.InvariantCulture)
                        + "\t" + e.delay.ToString("R", CultureInfo.InvariantCulture) + "\t" + e.sound);
            }
            return lines.Count != 0 ? lines.ToArray() : null;
        }

        /// <summary>
        /// Rows are appended to any that already exist on the asset; nothing is cleared first.
        /// </summary>
        public static void Apply(GameObject asset, string[] lines)
        {
            if (asset == null || lines == null || lines.Length == 0) return;
            MC_ExtraSounds ex = Get(asset) ?? asset.AddComponent<MC_ExtraSounds>();
            foreach (string line in lines)
            {
                try
                {
                    string[] f = line.Split('\t');
                    int slot = f.Length >= 3 ? SlotOf(f[1]) : -1;
                    if (slot < 0) continue;
                    // Lines with an unknown slot are skipped, and a parse error is caught and
                    // logged per line, so the remaining lines still load.
                    if (f[0] == "mode") ex.SetMode(slot, int.Parse(f[2], CultureInfo.InvariantCulture));
                    else if (f[0] == "snd" && f.Length >= 5)
                        ex.ListOf(slot).Add(new MC_ExtraSound
                        {
                            volume = float.Parse(f[2], CultureInfo.InvariantCulture),
                            delay = float.Parse(f[3], CultureInfo.InvariantCulture),
                            sound = f[4]
                        });
                }
                catch (Exception e) { Debug.LogWarning("UC++ : bad extra sound line '" + line + "': " + e.Message); }
            }
            // The component added above is removed again if no line added anything to it.
            Prune(ex);
        }

        // ---- The plays ------------------------------------------------------------------

        // Which row a play draws: PickMain, PickAll, or an index into the list.
        public static int Pick(int mode, int extraCount, bool mainPlays)
        {
            // Layer mode plays every row regardless of the count.
            if (mode == 1) return PickAll;
            int range = extraCount + (mainPlays ? 1 : 0);   // 0 means the main sound itself
            // Random.Range with ints excludes the upper bound. With 2 rows and a stock sound,
            // range is 3 and the pick becomes -1 (PickMain), 0 or 1; with no stock sound, it is 0
            // or 1.
            int pick = UnityEngine.Random.Range(0, range);
            return mainPlays ? pick - 1 : pick;
        }

        // Plays the picked row (or every row) of a list, each on its own extra delay.
        public static void Fire(List<MC_ExtraSound> list, int pick, Transform at, float baseDelay,
                                float volumeScale = 1f, SoundEffectVariations.MaterialType material = SoundEffectVariations.MaterialType.Default)
        {
            Vector3 pos = (at != null) ? at.position : Vector3.zero;
            // Callers return before calling Fire on PickMain, so a negative pick here means
            // PickAll.
            if (pick >= 0)
            {
                if (pick < list.Count) Queue(list[pick], at, pos, baseDelay, volumeScale, material);
            }
            else for (int i = 0; i < list.Count; i++)
                Queue(list[i], at, pos, baseDelay, volumeScale, material);
        }

        static void Queue(MC_ExtraSound e, Transform at, Vector3 pos,
                          float baseDelay, float volumeScale, SoundEffectVariations.MaterialType material)
        {
            if (e == null || string.IsNullOrEmpty(e.sound) || e.volume <= 0f) return;
            // Negative delays count as 0. With a base of 0 and a row delay of 0.3, the total is
            // 0.3 and the sound goes to the runner; anything at or below 0.001 plays now.
            float delay = Mathf.Max(0f, baseDelay) + Mathf.Max(0f, e.delay);
            // The collision hook passes half the impact as volumeScale, so the row volume is
            // scaled by how hard the hit was.
            float volume = e.volume * volumeScale;
            if (delay <= 0.001f) PlayNow(e.sound, volume, pos, material);
            else MC_SoundExtraRunner.Instance.PlayLater(e.sound, volume, at, pos, delay, material);
        }

        // Plays a sound by its name right away.
        public static void PlayNow(string raw, float volume, Vector3 pos, SoundEffectVariations.MaterialType material)
        {
            if (string.IsNullOrEmpty(raw) || raw == "None") return;
            try
            {
                // The name is trimmed before lookup, and any exception from the player is
                // swallowed.
                ServiceLocator.GetService<SoundPlayer>().PlaySoundEffect(raw.Trim(), volume, pos, material, null, 1f);
            }
            catch (Exception) { /* unknown name: stay silent */ }
        }

        // ---- Hooks --------------------------------------------------------------------

        static bool installed;
        public static void Install(Harmony h)
        {
            // Repeated calls would patch the same methods twice, so only the first call proceeds.
            if (installed) return;
            installed = true;
            TryPatch(h, HarmonyLib.AccessTools.Method(typeof(CollisionSound), "DoEffect"), "BeforeCollisionSound", null);
            TryPatch(h, HarmonyLib.AccessTools.Method(typeof(ProjectileHit), "DoGameplayEffects"),
                "BeforeProjectileHit", "AfterProjectileHit");
        }

        // A target that moved in a game update is reported and skipped; the mod keeps going.
        static void TryPatch(Harmony h, MethodInfo target, string prefix, string postfix)
        {
            // AccessTools gives null when the method is not found, which is logged and skipped.
            if (target == null)
            {
                Debug.LogWarning("UC++ : extra sounds hook target missing (" + (prefix ?? postfix) + ")");
                return;
            }
            try
            {
                h.Patch(target,
                    prefix != null ? new HarmonyMethod(typeof(MC_SoundExtras), prefix) : null,
                    postfix != null ? new HarmonyMethod(typeof(MC_SoundExtras), postfix) : null);
            }
            catch (Exception e) { Debug.LogWarning("UC++ : extra sounds hook " + target.Name + ": " + e.Message); }
        }

        // A weapon's collision crunch: replace the one sound when rows are attached.
        static bool BeforeCollisionSound(CollisionSound __instance, Collision collision, float impact)
        {
            // As a Harmony prefix, returning false skips the original DoEffect. Without rows,
            // below the threshold, or on PickMain, it returns true and the stock sound runs alone.
            // Otherwise the extras play, and the original runs as well only in Layer mode.
            try
            {
                MC_ExtraSounds ex = __instance.GetComponentInParent<MC_ExtraSounds>();
                if (ex == null || ex.collisionSounds.Count == 0) return true;
                // For example, an impact of 0.3 gives a scale of 0.15, while an impact of 0.15
                // gives 0.075, which is below 0.1, so the stock code handles it.
                float combined = impact * 0.5f;
                if (combined < 0.1f || (__instance.onlySoundOnRig && collision.rigidbody == null)) return true;
                int pick = Pick(ex.collisionMode, ex.collisionSounds.Count, !string.IsNullOrEmpty(__instance.SoundEffectRef));
                if (pick == PickMain) return true;
                SoundEffectVariations.MaterialType mat =
                    SoundEffectVariations.GetMaterialType(collision.gameObject, collision.rigidbody);
                Fire(ex.collisionSounds, pick, __instance.transform, 0f, combined, mat);
                return pick == PickAll;
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_SoundExtras.BeforeCollisionSound", e); return true; }
        }

        // A projectile crash: keep the one sound when main is in the mix, silence it for this hit
        // when an extra row replaces it. Only if a mod attached rows - vanilla untouched.
        static void BeforeProjectileHit(ProjectileHit __instance, HitData hit)
        {
            try
            {
                // This clears a blank left behind by a hit whose postfix never ran, before this
                // hit can make a new one.
                RestoreHit();
                MC_ExtraSounds ex = __instance.GetComponentInParent<MC_ExtraSounds>();
                if (ex == null || ex.hitSounds.Count == 0) return;
                int pick = Pick(ex.hitMode, ex.hitSounds.Count, !string.IsNullOrEmpty(__instance.SoundRef));
                if (pick == PickMain) return;
                var mat = SoundEffectVariations.GetMaterialType(hit.transform.gameObject, hit.rigidbody);
                Fire(ex.hitSounds, pick, __instance.transform, 0f, 1f, mat);
                if (pick >= 0 && HitPathField != null)   // main is replaced: silence it for this hit
                {
                    // The instance and its path are kept so the postfix can put the path back. In
                    // Layer mode the pick is PickAll, so the path stays and the stock crash plays
                    // with the extras.
                    blankedHit = __instance;
                    blankedPath = HitPathField.GetValue(__instance) as AudioPathData;
                    HitPathField.SetValue(__instance, null);
                }
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_SoundExtras.BeforeProjectileHit", e); }
        }

        /// <summary>
        /// These fields hold one blanked hit at a time and are shared by the prefix, the postfix
        /// and RestoreHit.
        /// </summary>
        static ProjectileHit blankedHit;
        static AudioPathData blankedPath;
        static void AfterProjectileHit()
        {
            try { RestoreHit(); }
            catch (Exception e) { MC_PatchGuard.Fail("MC_SoundExtras.AfterProjectileHit", e); }
        }
        static void RestoreHit()
        {
            // Clearing both fields after restoring means a second restore does nothing.
            if (blankedHit != null && HitPathField != null) HitPathField.SetValue(blankedHit, blankedPath);
            blankedHit = null;
            blankedPath = null;
        }
    }
}
