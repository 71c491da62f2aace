using System;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Sounds played without SoundEffect machinery: positional one-shots for 
    /// effects that are not weapons.
    /// </summary>
    public static class MC_Sound
    {
        /// <summary>The reference format is shared with SoundEffect.soundRef, so a 
        /// name can be typed the same way wherever one is requested.</summary>
        public static void Play(string raw, Vector3 pos, float volume = 1f, float pitch = 1f)
        {
            // A null or empty reference plays nothing.
            if (string.IsNullOrEmpty(raw)) return;
            var name = raw;
            int group = raw.IndexOf('(');
            // "Group(2)" plays "Group". A reference that starts with '(' is passed whole.
            if (group > 0) name = raw.Substring(0, group);
            // A volume or pitch of zero or below becomes 1, so volume 0 plays at full loudness.
            try { ServiceLocator.GetService<SoundPlayer>().PlaySoundEffect(name.Trim(), volume > 0f ? volume : 1f, pos, default(SoundEffectVariations.MaterialType), (Transform)null, pitch > 0f ? pitch : 1f); }
            catch (Exception) { /* a bad reference is still only a quiet effect */ }
        }
    }
}
