using Landfall.TABS;
using UnityEngine;

namespace GarneNo {
/// <summary>
/// One abstraction over a thrown object. The game ships two projectile kinds that are serialized
/// differently: arrows fly on a scripted <c>MoveTransform</c>; grenades, haymakers and physics
/// leftovers use rigidbodies. Reading or writing <c>MoveTransform.velocity</c> on a body-driven shot
/// silently does nothing — the bomb then falls where it was thrown and "poofs" on an invisible hit.
/// Every gameplay feature of this mod goes through <see cref="velocity"/> so that it works for both.
/// </summary>
public sealed class MC_Shot
{
    public readonly GameObject gameObject;
    public readonly Transform transform;
    public readonly MoveTransform move;            // null for physics shots
    public readonly Rigidbody body;                // null for scripted shots
    /// <summary>
    /// Every rigidbody of the shot; velocity and gravity are written to all of them so the parts
    /// move together.
    /// </summary>
    readonly Rigidbody[] bodies;
    TeamHolder holder;
    ProjectileHit hit;
    float size = -1;

    // per-shot lifecycle state owned by MC_ProjectileTweaks
    internal float born;
    internal float slowSince;
    internal float holdUntil;
    internal bool flew;
    internal bool spent;

    internal MC_Shot(MoveTransform m)
    {
        move = m;
        gameObject = m.gameObject;
        transform = m.transform;
    }

    internal MC_Shot(GameObject go, Rigidbody[] rigs)
    {
        gameObject = go;
        bodies = rigs;
        foreach (var r in rigs)
            if (r != null && (body == null || r.mass > body.mass)) body = r;
        transform = body != null ? body.transform : go.transform;
        Restart();
    }

    /// <summary>
    /// Clears the lifecycle state and looks up ProjectileHit again, including on inactive children.
    /// </summary>
    internal void Restart()
    {
        born = Time.time;
        slowSince = 0;
        holdUntil = 0;
        flew = false;
        spent = false;
        holder = null;
        hit = gameObject.GetComponentInChildren<ProjectileHit>(true);
    }

    public bool IsPhysics { get { return move == null; } }

    /// <summary>
    /// 0 once the object is gone.
    /// </summary>
    public int Id { get { return gameObject != null ? gameObject.GetInstanceID() : 0; } }

    public bool Alive
    {
        get
        {
            return gameObject != null && transform != null
                && (move != null || body != null);
        }
    }

    public Vector3 position
    {
        get { return transform.position; }
        set
        {
            // Scripted shots and shots without a body move by their transform alone.
            if (move != null || body == null) { transform.position = value; return; }
            body.position = value;
            // the body's own pass writes transform.position right after us; display stays current
            // too so a held grenade doesn't lag the hand for a frame
            transform.position = value;
        }
    }

    public Vector3 velocity
    {
        get
        {
            if (move != null) return move.velocity;
            // Kinematic bodies report zero, and the setter leaves them untouched.
            if (body != null && !body.isKinematic) return body.velocity;
            return Vector3.zero;
        }
        set
        {
            if (move != null) { move.velocity = value; return; }
            foreach (var r in bodies)
                if (r != null && !r.isKinematic) r.velocity = value;
        }
    }

    public float speed { get { return velocity.magnitude; } }

    /// <summary>Effective gravity magnitude of the shot's own pull. Both drive it themselves
    /// (<c>MoveTransform.gravity</c>, <c>Rigidbody.useGravity</c>).</summary>
    public float Gravity
    {
        get
        {
            if (move != null) return move.gravity;
            if (body != null && body.useGravity) return Physics.gravity.magnitude;
            return 0f;
        }
        set
        {
            if (move != null) { move.gravity = value; return; }
            foreach (var r in bodies)
                if (r != null) r.useGravity = value > 0.01f;
        }
    }

    public TeamHolder Holder
    {
        get
        {
            if (holder == null && gameObject != null) holder = gameObject.GetComponent<TeamHolder>();
            return holder;
        }
    }

    public bool IsFriendly(Team team) { var h = Holder; return h != null && h.team == team; }

    public Unit Shooter { get { return MC_PFx.Shooter(gameObject); } }

    /// <summary>Largest collider extent; 0 for arrows, whose hit is a capsule sweep along the trail.</summary>
    public float Size
    {
        get
        {
            // Computed once, with -1 meaning not yet measured; always 0 for scripted shots and
            // never more than 3.
            if (size < 0)
            {
                size = 0;
                if (move == null && gameObject != null)
                    foreach (var c in gameObject.GetComponentsInChildren<Collider>())
                    {
                        // triggers have bounds but belong to the suppressor bubble, not the shell
                        if (c == null || c.isTrigger) continue;
                        size = Mathf.Max(size, c.bounds.extents.magnitude);
                    }
                size = Mathf.Min(size, 3f);
            }
            return size;
        }
    }

    /// <summary>Re-owns the shot for <paramref name="team"/> by refreshing its TeamHolder. Scripted
    /// shots without a holder are left alone, since their holder reference is embedded in the
    /// serialized arrow behaviour.</summary>
    public bool SetOwner(Team team, GameObject spawner = null)
    {
        if (gameObject == null) return false;
        var h = Holder;
        if (h == null)
        {
            // A scripted shot without a holder returns false and gets no new holder.
            if (move != null) return false;
            h = gameObject.AddComponent<TeamHolder>();
            holder = h;
        }
        h.team = team;
        if (spawner != null) h.spawner = spawner;
        return true;
    }

    public void Reverse()
    {
        velocity = -velocity;
        if (move != null)
            transform.rotation = Quaternion.LookRotation(-transform.forward, Vector3.up);
    }

    public float ReturnSpeed(float mult, float min)
    {
        float s = speed;
        // Physics shots are never sped up, because mult is capped at 1; speed 20, mult 1.5, min 10
        // gives 30 for an arrow and 20 for a physics shot.
        return Mathf.Max(min, move != null ? s * mult : s * Mathf.Min(mult, 1f));
    }

    /// <summary>Gives the shot a velocity toward <paramref name="to"/>; physics shots with gravity get
    /// a ballistic arc.</summary>
    public void Aim(Vector3 to, float speed)
    {
        Vector3 d = to - position;
        if (d.sqrMagnitude < 1e-4f) return;
        float g = Gravity;
        if (move != null || g < 0.01f)
        {
            velocity = d.normalized * speed;
            if (move != null) transform.rotation = Quaternion.LookRotation(d);
            return;
        }
        Vector3 flat = new Vector3(d.x, 0f, d.z);
        // Lower of the two launch angles: tan = (v² − √(v⁴ − g(gL² + 2yv²)))/(gL); v 10, g 9.81, L
        // 5, y 0 gives tan ≈ 0.26, about 15°.
        float L = flat.magnitude, V2 = speed * speed, disc = V2 * V2 - g * (g * L * L + 2f * d.y * V2);
        Vector3 dir;
        // Target almost straight above or below: fire straight at it.
        if (L < 0.1f) dir = d.normalized;
        else if (disc < 0f) dir = (flat.normalized + Vector3.up).normalized;
        else
        {
            float tan = (V2 - Mathf.Sqrt(disc)) / (g * L);
            dir = (flat.normalized + Vector3.up * tan).normalized;
        }
        velocity = dir * speed;
    }

    /// <summary>Destroys the projectile without its destroy-event explosion.</summary>
    public void Kill()
    {
        if (gameObject == null) return;
        if (move == null)
        {
            // DestroyEvents are what spawn the explosion when a physics shot goes away
            foreach (var e in gameObject.GetComponentsInChildren<DestroyEvent>(true))
                e.destroyEvent = null;
        }
        MC_PFx.Kill(gameObject);
    }

    public void Hold(float seconds) { holdUntil = Mathf.Max(holdUntil, Time.time + seconds); }

    /// <summary>
    /// Only physics shots that are still flying count; once spent is set, it never clears here.
    /// </summary>
    internal bool Threat()
    {
        if (gameObject == null || body == null || !gameObject.activeInHierarchy || spent) return false;
        if (body.isKinematic)
        {
            // kept in hand: its lifetime does not run down while held, and it is no threat
            born += Time.deltaTime;
            return false;
        }
        float now = Time.time, s = body.velocity.magnitude;
        // Spent after 25 s of free flight or once its hit has finished.
        if (now - born > 25f || (hit != null && hit.done)) { spent = true; return false; }
        if (now < holdUntil) { slowSince = 0f; return true; }
        if (s >= 6f) flew = true;
        // Only after the shot has reached 6 m/s: staying below 3 m/s for 1.5 s, or 0.4 s with map
        // within 2 m below, ends it.
        if (flew && s < 3f)
        {
            if (slowSince <= 0f) slowSince = now;
            float dwell = now - slowSince;
            if (dwell > 1.5f || (dwell > 0.4f && Physics.Raycast(body.position, Vector3.down, 2f, MapMask)))
            { spent = true; return false; }
        }
        else slowSince = 0f;
        return s >= 3f;
    }

    static int mapMask = -1;
    internal static int MapMask
    {
        get
        {
            if (mapMask < 0)
            {
                mapMask = LayerMask.GetMask("Map");
                // Without a Map layer, the ground check falls back to all layers.
                if (mapMask == 0) mapMask = ~0;
            }
            return mapMask;
        }
    }
}
}
