// Stand-in for the game's code: blocks, parries, the Dark Peasant's hands, and the sound player with its bank.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Landfall.TABS;
using TFBGames;

/// <summary>A shield's parry: stops the enemy weapon that struck it.</summary>
public class Parry : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoParry()
    {
        ConditionalEvent ce = GetComponent<ConditionalEvent>();
        Rigidbody enemy = ce != null ? ce.cachedEnemyWeapon : null;
        MeleeWeapon mw = enemy != null ? enemy.GetComponent<MeleeWeapon>() : null;
        if (mw != null) { mw.StopSwing(); mw.internalCounter = 0f; }
    }
}

/// <summary>Sounds picked by the surface that was struck.</summary>
public class SoundEffectVariations
{
    public enum MaterialType { Default, Metal, Wood, Flesh, Stone, Cloth }

    public static MaterialType GetMaterialType(GameObject go, Rigidbody rig)
    {
        if (go != null && go.GetComponentInParent<Unit>() != null) return MaterialType.Flesh;
        return MaterialType.Default;
    }
}

/// <summary>Plays sound effects by "category/name" reference; the stand-in plays nothing.</summary>
public class SoundPlayer : MonoBehaviour
{
    public SoundBank soundBank = new SoundBank();

    public void PlaySoundEffect(string soundRef, float volume, Vector3 position, SoundEffectVariations.MaterialType material = SoundEffectVariations.MaterialType.Default, Transform followTransform = null, float pitch = 1f) { }

    public void PlaySoundEffectNonAlloc(AudioPathData path, float volume, Vector3 position, SoundEffectVariations.MaterialType material = SoundEffectVariations.MaterialType.Default, Transform followTransform = null, float pitch = 1f) { }
}

namespace Landfall.TABS
{
    /// <summary>The game's sounds, by category.</summary>
    [Serializable]
    public class SoundBank
    {
        public SoundBankCategory[] Categories =
        {
            Category("Medieval Hits", "Sword", "Axe", "Blunt"),
            Category("Bows", "Arrow Shot", "Arrow Hit"),
            Category("Explosions", "Small", "Big"),
        };

        public static SoundBankCategory Category(string name, params string[] refs)
        {
            var c = new SoundBankCategory { categoryName = name, soundEffects = new SoundEffectInstance[refs.Length] };
            for (int i = 0; i < refs.Length; i++) c.soundEffects[i] = new SoundEffectInstance { soundRef = refs[i] };
            return c;
        }
    }

    [Serializable]
    public class SoundBankCategory
    {
        public string categoryName;
        public float pitchMultiplier = 1f;
        public SoundEffectInstance[] soundEffects = new SoundEffectInstance[0];
    }

    [Serializable]
    public class SoundEffectInstance
    {
        public string soundRef;
    }

    /// <summary>A unit's voice.</summary>
    public class VoiceBundle : ScriptableObject, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity();
        public DatabaseEntity Entity { get => m_entity; set => m_entity = value; }
        public string VocalRef;
        public string DeathRef;
    }

    /// <summary>Plays the game's built-in particle effects by index.</summary>
    public class ParticlePlayer : MonoBehaviour
    {
        [Serializable]
        public class Effect
        {
            public string EffectName;
            public GameObject effectRoot;
        }

        public Effect[] effects = new Effect[0];

        public void PlayEffect(int id, Vector3 position, Vector3 direction, SkinnedMeshRenderer meshRenderer = null)
        {
            if (id < 0 || id >= effects.Length || effects[id] == null || effects[id].effectRoot == null) return;
            GameObject go = Instantiate(effects[id].effectRoot, position, direction.sqrMagnitude > 0f ? Quaternion.LookRotation(direction) : Quaternion.identity);
            Destroy(go, 5f);
        }
    }

    /// <summary>A weapon's attack animation.</summary>
    public class AttackEffect : MonoBehaviour { }

    /// <summary>The crunch a weapon makes when it strikes.</summary>
    public class CollisionSound : MonoBehaviour
    {
        [SerializeField] private string soundEffectRef;
        public bool onlySoundOnRig;

        public string SoundEffectRef { get => soundEffectRef; set => soundEffectRef = value; }

        private void OnCollisionEnter(Collision collision) { if (collision != null) DoEffect(collision, collision.relativeVelocity.magnitude); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DoEffect(Collision collision, float impact)
        {
            if (string.IsNullOrEmpty(soundEffectRef) || (onlySoundOnRig && collision.rigidbody == null)) return;
            ServiceLocator.GetService<SoundPlayer>()?.PlaySoundEffect(soundEffectRef, Mathf.Clamp01(impact * 0.5f), transform.position,
                SoundEffectVariations.GetMaterialType(collision.gameObject, collision.rigidbody));
        }
    }

    /// <summary>A shield that blocks projectiles.</summary>
    public class BlockMove : MonoBehaviour
    {
        public float blockPower = 1f;

        /// <summary>True when the projectile is blocked (its block power need is met).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ProjectileBlock(GameObject projectile, HitData hit)
        {
            if (!isActiveAndEnabled || projectile == null) return false;
            ProjectileHit ph = projectile.GetComponent<ProjectileHit>();
            return ph == null || ph.blockPoweredNeeded <= blockPower;
        }
    }

    /// <summary>The Dark Peasant's hand: flies to a unit, grabs it and throws it.</summary>
    public class DarkPHand : MonoBehaviour
    {
        public enum HandAction { Throw, Pull, Crush, Lift, GrabProjectile, GrabProjectileBlunt }

        public HandAction handAction;
        public float speed = 20f;
        private Rigidbody grabRig;
        private Rigidbody targetRig;
        private DataHandler grabUnit;
        private float totalT;
        private float atTargetT;
        private bool atTarget;
        private Vector3 vel;
        private Vector3 localPos;
        private bool done;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Target(GameObject grabObject)
        {
            if (grabObject == null) return;
            grabUnit = grabObject.GetComponentInParent<DataHandler>() ?? grabObject.transform.root.GetComponentInChildren<DataHandler>();
            grabRig = grabUnit != null && grabUnit.mainRig != null ? grabUnit.mainRig : grabObject.GetComponentInParent<Rigidbody>();
            targetRig = grabRig;
            localPos = Vector3.zero;
            done = false; atTarget = false; totalT = 0f; atTargetT = 0f;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LateUpdate()
        {
            if (grabRig == null || done) return;
            totalT += Time.deltaTime;
            if (atTarget) { atTargetT += Time.deltaTime; GoToTarget(); return; }
            Vector3 to = grabRig.transform.TransformPoint(localPos) - transform.position;
            vel = to.sqrMagnitude > 0f ? to.normalized * speed : Vector3.zero;
            if (to.magnitude <= speed * Time.deltaTime) { atTarget = true; GoToTarget(); }
            else transform.position += vel * Time.deltaTime;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FixedUpdate()
        {
            if (grabRig == null || !atTarget || done) return;
            if (handAction == HandAction.Throw && atTargetT > 0.5f) { grabRig.AddForce(Vector3.up * 50f, ForceMode.VelocityChange); done = true; }
        }

        private void GoToTarget()
        {
            if (grabRig != null) transform.position = grabRig.transform.TransformPoint(localPos);
        }
    }
}

namespace TFBGames
{
    /// <summary>Where a sound effect is found in the bank.</summary>
    [Serializable]
    public class AudioPathData
    {
        public string Effect;

        /// <summary>Gives path the data for a "category/name" sound reference.</summary>
        public static void ValidateAndAssignPathData(string soundRef, ref AudioPathData path, UnityEngine.Object context)
        {
            if (string.IsNullOrEmpty(soundRef)) { path = null; return; }
            if (path == null) path = new AudioPathData();
            path.Effect = soundRef;
        }
    }

    /// <summary>Plays a sound when it wakes.</summary>
    public class PlaySoundEffect : MonoBehaviour
    {
        [SerializeField] private AudioPathData soundPathData;
        public bool PlayOnAwake = true;

        private void Start()
        {
            if (PlayOnAwake && soundPathData != null && !string.IsNullOrEmpty(soundPathData.Effect))
                ServiceLocator.GetService<SoundPlayer>()?.PlaySoundEffectNonAlloc(soundPathData, 1f, transform.position);
        }
    }
}
