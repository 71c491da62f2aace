using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace GarneNo
{
    /// <summary>One additional cue at a moment a weapon can speak.</summary>
    [Serializable]
    public class MC_ExtraSound
    {
        /// <summary>Seconds after the trigger before the cue is spoken.</summary>
        public float delay;
        /// <summary>SoundEffect.soundRef form: "GroupName" or "GroupName(n)".</summary>
        public string sound = "";
        public float volume = 1f;
    }

    /// <summary>
    /// A weapon's additional cues, kept in the weapon's transform tree.
    ///
    ///   * Swing: a swing speaks a picked cue at strike time; when a cue is picked,
    ///     the weapon's own sound reference is blanked for that act.
    ///
    ///   * Shot: the cue is planned when the attack call arrives and spoken on the
    ///     shot, or at once for the burst timing; the weapon's own reference is
    ///     blanked for that act when a cue is picked.
    /// </summary>
    public class MC_ExtraSounds : MonoBehaviour
    {
        public const int PickOne = 0;
        public const int Layer = 1;

        /// <summary>No shot cue is planned.</summary>
        const int NoPending = -3;
        /// <summary>
        /// Private soundRef fields. When one is missing, blanking and restoring are skipped for
        /// that weapon.
        /// </summary>
        static readonly FieldInfo MeleeRefField = AccessTools.Field(typeof(MeleeWeapon), "soundRef");
        static readonly FieldInfo RangeRefField = AccessTools.Field(typeof(RangeWeapon), "soundRef");
        public List<MC_ExtraSound> attackSounds = new List<MC_ExtraSound>();      // MeleeWeapon.swingAction
        public List<MC_ExtraSound> collisionSounds = new List<MC_ExtraSound>();
        public List<MC_ExtraSound> shootSounds = new List<MC_ExtraSound>();       // start-of-shot cue
        public List<MC_ExtraSound> hitSounds = new List<MC_ExtraSound>();
        MeleeWeapon melee;
        RangeWeapon range;
        string meleeSaved;
        bool meleeBlank;
        string rangeSaved;
        bool rangeBlank;
        // NoPending, or the pick made at the attack call, spoken at OnShoot.
        int rangePending = NoPending;

        /// <summary>
        /// Slots are 0 attack, 1 collision, 2 shoot; any other number, including out-of-range ones,
        /// maps to hit.
        /// </summary>
        public List<MC_ExtraSound> ListOf(int slot)
        {
            switch (slot)
            {
                case 0: return attackSounds;
                case 1: return collisionSounds;
                case 2: return shootSounds;
                default: return hitSounds;
            }
        }

        public int ModeOf(int slot)
        {
            switch (slot)
            {
                case 0: return attackMode;
                case 1: return collisionMode;
                case 2: return shootMode;
                default: return hitMode;
            }
        }

        public void SetMode(int slot, int mode)
        {
            switch (slot)
            {
                case 0: attackMode = mode; break;
                case 1: collisionMode = mode; break;
                case 2: shootMode = mode; break;
                default: hitMode = mode; break;
            }
        }

        /// <summary>
        /// A slot's behaviour.  <c>PickOne</c>, the default, speaks one of the
        /// slot's sounds at random per act.  <c>Layer</c> speaks the slot's sounds
        /// alongside the weapon's own sound.
        /// </summary>
        public int attackMode, collisionMode, shootMode, hitMode;

        /// <summary>True when no slot holds a cue or a non-default mode.</summary>
        public bool IsEmpty =>
            attackSounds.Count == 0 && collisionSounds.Count == 0 && shootSounds.Count == 0 && hitSounds.Count == 0
            && attackMode == 0 && collisionMode == 0 && shootMode == 0 && hitMode == 0;

        void Start()
        {
            // Found in children, inactive ones too, so a weapon that starts disabled is still
            // hooked.
            melee = GetComponentInChildren<MeleeWeapon>(true);
            if (melee != null) melee.swingAction += OnSwing;
            range = GetComponentInChildren<RangeWeapon>(true);
            if (range != null)
            {
                // The attack call plans the cue; the shoot action speaks it.
                range.AddAttackCallRecievedAction(OnAttackCall);
                range.AddShootAction(OnShoot);
            }
        }

        void OnSwing()
        {
            // Every act first gets back the weapon's own reference; it stays blank only for an act
            // that picks a cue.
            RestoreMelee();
            if (melee == null || attackSounds.Count == 0) return;
            // The last argument tells Pick whether the weapon has a cue of its own.
            int i = MC_SoundExtras.Pick(attackMode, attackSounds.Count, !string.IsNullOrEmpty(melee.SoundRef));
            if (i == -1)
            {
                // This act stays silent: the weapon's own cue waits for the act
                // that owns it.
                return;
            }
            // A picked cue replaces the weapon's own one for this act.
            if (i >= 0) BlankMelee();
            // Delayed by the weapon's soundDelay, so the cue lines up with where the weapon's own
            // cue would have sounded.
            MC_SoundExtras.Fire(attackSounds, i, melee.transform, melee.soundDelay);
        }

        void OnAttackCall()
        {
            // Each call drops a plan the previous call left unspoken.
            RestoreRange();
            rangePending = NoPending;
            // A call that may not fire plans nothing; the reference is already restored.
            if (range == null || shootSounds.Count == 0 || !range.allowedToFire) return;
            int i = MC_SoundExtras.Pick(shootMode, shootSounds.Count, !string.IsNullOrEmpty(range.SoundRef));
            if (i == -1) return;                                     // silent act: nothing to add
            if (i >= 0) BlankRange();                                // the weapon's own cue does not happen
            if (range.soundTiming == RangeWeapon.SoundTiming.Burst)
            {
                // A burst gun speaks its cue at the call rather than on each shot.
                MC_SoundExtras.Fire(shootSounds, i, range.transform, range.soundDelay);
                return;
            }
            // Spoken at the next OnShoot.
            rangePending = i;
        }

        void OnShoot()
        {
            // Only a shot planned by OnAttackCall is spoken, and only once.
            if (rangePending == NoPending || range == null) return;
            int i = rangePending;
            // Cleared before Fire, so a second shot from the same call adds nothing.
            rangePending = NoPending;
            MC_SoundExtras.Fire(shootSounds, i, range.transform, range.soundDelay);
        }

        /// <summary>
        /// Silences the weapon's own swing cue for the span of one planned act,
        /// keeping the original reference for RestoreMelee.
        /// </summary>
        void BlankMelee()
        {
            // The guard keeps the first saved reference; blanking twice would save "" over the
            // original.
            if (MeleeRefField == null || meleeBlank) return;
            meleeSaved = (string)MeleeRefField.GetValue(melee);
            MeleeRefField.SetValue(melee, "");
            meleeBlank = true;
        }

        void RestoreMelee()
        {
            if (!meleeBlank) return;
            meleeBlank = false;
            if (melee != null && MeleeRefField != null) MeleeRefField.SetValue(melee, meleeSaved);
        }

        /// <summary>
        /// Silences the weapon's own shot cue for the span of one range act, keeping
        /// the original reference for RestoreRange.
        /// </summary>
        void BlankRange()
        {
            if (RangeRefField == null || rangeBlank) return;
            rangeSaved = (string)RangeRefField.GetValue(range);
            RangeRefField.SetValue(range, "");
            rangeBlank = true;
        }

        void RestoreRange()
        {
            if (!rangeBlank) return;
            rangeBlank = false;
            if (range != null && RangeRefField != null) RangeRefField.SetValue(range, rangeSaved);
        }

        void OnDestroy()
        {
            // Puts the references back, so the weapon is not left silent once this component is
            // gone.
            RestoreMelee();
            RestoreRange();
            if (melee != null) melee.swingAction -= OnSwing;
            // The range handlers stay registered, but do nothing once the weapon is let go.
            range = null;
        }
    }

    /// <summary>
    /// Runs delayed cues on a hidden object that persists across scenes.
    /// </summary>
    public class MC_SoundExtraRunner : MonoBehaviour
    {
        /// <summary>
        /// The shared runner, created hidden on first use.
        /// </summary>
        static MC_SoundExtraRunner instance;
        public static MC_SoundExtraRunner Instance
        {
            get
            {
                // A destroyed runner compares equal to null and is made again.
                if (instance == null)
                {
                    var go = new GameObject("MC_ExtraSoundRunner");
                    // Hidden, never saved with a scene, and kept across loads, so pending cues
                    // survive a scene change.
                    go.hideFlags = HideFlags.HideAndDontSave;
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    instance = go.AddComponent<MC_SoundExtraRunner>();
                }
                return instance;
            }
        }

        public void PlayLater(string sound, float volume, Transform at, Vector3 fallback, float wait,
            SoundEffectVariations.MaterialType material)
        {
            StartCoroutine(Later(sound, volume, at, fallback, wait, material));
        }

        IEnumerator Later(string sound, float volume, Transform at, Vector3 fallback, float wait,
            SoundEffectVariations.MaterialType material)
        {
            // Counts scaled time; ScaledWaits does not list this runner, so these waits ignore the
            // world clock.
            yield return new WaitForSeconds(wait);
            // If the transform is destroyed during the wait, the cue plays at the fallback
            // position.
            MC_SoundExtras.PlayNow(sound, volume, at != null ? at.position : fallback, material);
        }
    }
}
