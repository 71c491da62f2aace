// Stand-in for the game's code: health, damage types, hit data and unit effects.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Landfall.TABS;

public enum DamageType { Normal, Electricity, Fire, Poison, Other }

/// <summary>What a projectile or melee hit struck.</summary>
public class HitData
{
    public Transform transform;
    public Rigidbody rigidbody;
    public Collider collider;
    public Vector3 normal;
    public Vector3 point;

    public HitData() { }
    public HitData(Transform transform, Rigidbody rigidbody, Collider collider, Vector3 normal, Vector3 point)
    {
        this.transform = transform; this.rigidbody = rigidbody; this.collider = collider; this.normal = normal; this.point = point;
    }
    public HitData(RaycastHit hit) : this(hit.transform, hit.rigidbody, hit.collider, hit.normal, hit.point) { }
}

/// <summary>Keeps a unit's health in its DataHandler: TakeDamage lowers it, Die marks the unit dead.</summary>
public class HealthHandler : MonoBehaviour
{
    private DataHandler data;
    private readonly List<Action> dieActions = new List<Action>();

    private DataHandler Data { get { if (data == null) data = GetComponent<DataHandler>() ?? GetComponentInParent<DataHandler>(); return data; } }

    public void AddDieAction(Action action) { if (action != null) dieActions.Add(action); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(float damage, Vector3 direction, Unit damager = null, DamageType damageType = DamageType.Normal)
    {
        DataHandler d = Data;
        if (d == null || d.Dead) return;
        d.health -= damage;
        if (d.health <= 0f) Die(damager);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Die(Unit damager = null)
    {
        DataHandler d = Data;
        if (d == null || d.Dead) return false;
        foreach (Action a in dieActions.ToArray())
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        d.Dead = true;
        return true;
    }
}

/// <summary>An effect placed on a unit (burn, slow, ...); a second copy pings the first.</summary>
public class UnitEffectBase : MonoBehaviour
{
    public string effectID;

    public static UnitEffectBase AddEffectToTarget(GameObject target, UnitEffectBase prefab)
    {
        if (target == null || prefab == null) return null;
        foreach (UnitEffectBase e in target.GetComponentsInChildren<UnitEffectBase>())
            if (e != prefab && e.GetType() == prefab.GetType() && e.effectID == prefab.effectID) return e;
        return null;
    }

    public virtual void DoEffect() { }
    public virtual void Ping() { }
}

/// <summary>Hurts the unit it sits on every second for a while (burn, poison, bleed); a new hit restarts it.</summary>
public class DamageOverTimeEffect : UnitEffectBase
{
    public float damagePerSecond = 10f;
    public float duration = 4f;
    public DamageType damageType = DamageType.Fire;
    private float time;
    private DataHandler target;
    private Unit by;

    public override void DoEffect()
    {
        time = 0f;
        target = transform.root.GetComponentInChildren<DataHandler>();
        TeamHolder th = GetComponent<TeamHolder>();
        by = th != null && th.spawner != null ? th.spawner.GetComponentInChildren<Unit>() : null;
    }

    public override void Ping() { time = 0f; }

    private void Update()
    {
        if (target == null) return;
        time += Time.deltaTime;
        if (time > duration || target.Dead) { Destroy(gameObject); return; }
        if (target.healthHandler != null) target.healthHandler.TakeDamage(damagePerSecond * Time.deltaTime, Vector3.zero, by, damageType);
    }
}
