using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace GarneNo
{
/// <summary>
/// Sweeping curve drawn out point by point, then fading and thinning over
/// its life - for arcs you can see being drawn, like a slash or a beam
/// sweeping the ground.
/// </summary>
public class MC_SweepArc : MonoBehaviour
{
	public Vector3[] points;
	public Color colour;
	public float width;
	public float life = 0.35f;
	float age;
	LineRenderer lr;
	void Start() { lr = GetComponent<LineRenderer>(); }
	void Update()
	{
		age += Time.deltaTime;
		// The reveal always takes 0.07 s, whatever the life. With 20 points at age 0.035, 10 are
		// shown.
		float grow = Mathf.Clamp01(age / 0.07f);
		int show = Mathf.Max(2, Mathf.CeilToInt((points.Length) * grow));

		// Reveal from the start: show the first `show` points.
		lr.positionCount = show;
		for (int i = 0; i < show; i++) lr.SetPosition(i, points[i]);

		float t = age / life;
		if (t >= 1f) { Destroy(gameObject); return; }

		// Hot early, cooling as it goes.
		Color c = colour;
		// Alpha falls as 1 - t²: 75% remains at half life.
		c.a *= 1f - t * t;
		lr.startColor = lr.endColor = c;
		// Width shrinks linearly to 60% by the end of the life.
		lr.widthMultiplier = width * (1f - t * 0.4f);
	}
}

/// <summary>
/// Puff drifting out along the ground under a heavy mover's feet. Triggers
/// off the actual jump-and-land rather than flat ground, so running about
/// never kicks up that much dust.
/// </summary>
public class MC_LandDust : MonoBehaviour
{
	internal DataHandler data;
	public static void Watch(DataHandler d, float seconds, float size)
	{
		if (d == null || d.unit == null) return;
		var w = d.unit.GetComponent<MC_LandDust>() ?? d.unit.gameObject.AddComponent<MC_LandDust>();
		w.data = d;
		w.until = Time.time + seconds;
		// Calling Watch again restarts the window from now, and keeps the larger of the two sizes.
		w.size = Mathf.Max(w.size, size);
	}
	float until;
	float size;
	bool airborne;
	void Update()
	{
		if (data == null || data.mainRig == null || Time.time > until) { Destroy(this); return; }
		Vector3 p = data.mainRig.position;
		float alt = p.y - MC_PFx.Ground(p).y;

		// The gap between 1.4 and 0.9 stops small bobs from counting. A landing also needs a real
		// downward speed of more than 1.5.
		if (alt > 1.4f) { airborne = true; return; }
		if (airborne && alt < 0.9f && data.mainRig.velocity.y < -1.5f)
		{
			airborne = false;
			Vector3 g = MC_PFx.Ground(p);
			MC_Vfx.Burst(g + Vector3.up * .1f, new Color(.72f, .66f, .56f, .8f),
				14, 2.5f * size + 1f, 0.45f, 0.8f, -0.05f, 0.5f);
			MC_FxPlus.Shockwave(g, 0.3f, 1.2f + size * 1.5f, new Color(.75f, .7f, .6f, .6f), 0.4f);
			// One landing per Watch: the component removes itself after the first puff.
			Destroy(this);
		}
	}
}

/// <summary>
/// Chunks of stone that rise with the rock ring and then fall back under
/// their own weight, each settling where it landed.
/// </summary>
public class MC_Debris : MonoBehaviour
{
	readonly List<Transform> rocks = new List<Transform>();
	readonly List<Vector3> spin = new List<Vector3>();
	readonly List<float> lift = new List<float>();
	readonly List<float> vel = new List<float>();
	float start, seconds;
	Vector3 ground;

	static Material rockMat;
	public static Material RockMat
	{
		get
		{
			if (rockMat == null)
			{
				rockMat = new Material(Shader.Find("Standard") ?? Shader.Find("Diffuse")) { color = new Color(0.24f, 0.2f, 0.17f) };
				if (rockMat.HasProperty("_Glossiness")) rockMat.SetFloat("_Glossiness", 0.05f);
			}
			return rockMat;
		}
	}

	public void Init(Vector3 ground, float scale, float seconds, int count)
	{
		this.ground = ground;
		this.seconds = seconds;
		start = Time.time;
		// Make sure the shared rock material exists.
		_ = RockMat;
		// The count is scaled by the particle setting, then kept to 3–30. For example, 10 at a
		// setting of 0.5 gives 5.
		count = Mathf.Clamp(Mathf.RoundToInt(count * MC_CombatHooks.Particles), 3, 30);
		for (int i = 0; i < count; i++)
		{
			int seed = UnityEngine.Random.Range(0, 1000);
			GameObject go = new GameObject("MC_Rock");
			go.AddComponent<MeshFilter>().sharedMesh = MC_Rocks.Get(seed);
			go.AddComponent<MeshRenderer>().sharedMaterial = MC_Rocks.Mat(seed);

			// Rocks land on a ring 1 to 3.2 times the scale from the centre, never right at it.
			Vector2 r = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(1f, 3.2f) * scale;
			go.transform.position = ground + new Vector3(r.x, 0f, r.y);
			go.transform.localScale = Vector3.one * UnityEngine.Random.Range(.16f, .4f) * scale;
			go.transform.rotation = UnityEngine.Random.rotation;
			go.transform.SetParent(transform, true);

			rocks.Add(go.transform);
			spin.Add(UnityEngine.Random.insideUnitSphere * 90f);
			lift.Add(UnityEngine.Random.Range(.6f, 2.6f) * scale);
			vel.Add(0f);
		}
	}

	void Update()
	{
		float age = Time.time - start;
		for (int i = 0; i < rocks.Count; i++)
		{
			Transform rk = rocks[i];
			if (rk == null) continue;
			rk.Rotate(spin[i] * Time.deltaTime, Space.World);

			Vector3 p = rk.position;
			if (age < seconds)
			{
				// Riding the rising ring upward.
				float target = ground.y + lift[i] + Mathf.Sin(age * 2f + i) * 0.15f;
				// Each frame the rock moves a fraction of the way to the target, so it eases in.
				// The phase offset i keeps the rocks from bobbing in step.
				p.y = Mathf.Lerp(p.y, target, Time.deltaTime * 1.5f);
			}
			else
			{
				// Gravity takes over, landing flat and still where it fell.
				vel[i] -= 18f * Time.deltaTime;
				p.y += vel[i] * Time.deltaTime;
				if (p.y < ground.y)
				{
					p.y = ground.y;
					vel[i] = 0f;
					spin[i] = Vector3.zero;
				}
			}
			rk.position = p;
		}
		// After the rise ends, 2.5 s are left for the rocks to fall and settle.
		if (age > seconds + 2.5f) Destroy(gameObject);
	}
}

/// <summary>
/// Jitter in a light's brightness - for lightning and fire, both of which
/// read as alive flickers rather than steady glowing spheres.
/// </summary>
public class MC_Flicker : MonoBehaviour
{
	/// <summary>
	/// Random on/off flashes instead of the smooth fire flicker.
	/// </summary>
	public bool lightning;
	public float life = 0.6f;
	float age, next;
	Light l;
	void Start() { l = GetComponent<Light>(); }
	void Update()
	{
		age += Time.deltaTime;
		if (age >= life || l == null) { Destroy(gameObject); return; }
		float falloff = 1f - age / life;
		// When MC_Photo.Safe is false, lightning uses the smooth flicker instead.
		if (lightning && MC_Photo.Safe)
		{
			if (Time.time >= next)
			{
				next = Time.time + UnityEngine.Random.Range(0.03f, 0.09f);
				// Each step lasts 0.03–0.09 s, and 40% of steps are dark.
				l.intensity = (UnityEngine.Random.value < 0.4f ? 0f : UnityEngine.Random.Range(3f, 7f)) * falloff;
			}
		}
		else
			l.intensity = (2.5f + Mathf.PerlinNoise(Time.time * 9f, 0.3f) * 2.5f) * falloff;
	}
}

/// <summary>
/// A flat disc (a ring of force, a scorch mark) that spreads out, then fades.
/// </summary>
public class MC_FadeDisc : MonoBehaviour
{
	float life, age;
	Color colour;
	MeshRenderer mr;
	public void Init(float life, Color colour)
	{
		this.life = life;
		this.colour = colour;
		mr = GetComponent<MeshRenderer>();
	}
	void Update()
	{
		age += Time.deltaTime;
		if (age >= life) { Destroy(gameObject); return; }
		Color c = colour;
		// Full alpha until the last 40% of the life, then linear to zero. With a life of 1, the
		// fade starts at 0.6.
		c.a *= Mathf.Clamp01((life - age) / (life * 0.4f));
		MC_PFx.SetDisc(mr, transform.position - Vector3.up * .02f, transform.localScale.x, c);
	}
}

/// <summary>
/// A beam's dressing: two helices spiralling round the line from caster to
/// target, plus a hot spot at the muzzle and a little extra burn where it
/// meets the ground.
/// </summary>
public class MC_BeamFx
{
	readonly LineRenderer[] helix = new LineRenderer[2];
	readonly MC_FxAnim muzzle;
	readonly Color colour;
	readonly float width;
	float nextBurn, age;
	const int Points = 40;

	public MC_BeamFx(Color colour, float width)
	{
		this.colour = colour;
		this.width = width;
		for (int h = 0; h < 2; h++)
		{
			helix[h] = MC_FxPlus.MakeLoop("MC_BeamSpiral", colour, width * 0.18f, Points);
			helix[h].loop = false;
		}
		muzzle = MC_FxPlus.GlowPiece(Vector3.zero, colour, width * 3.2f, 60f, true);
		muzzle.inFrac = muzzle.outFrac = 0.001f;
		muzzle.from = muzzle.to;
		muzzle.pulse = 0.35f;
		muzzle.pulseSpeed = 25f;
	}

	/// <summary>Move the helices to fit the current beam endpoints.</summary>
	public void Tick(Vector3 muzzle, Vector3 target)
	{
		age += Time.deltaTime;
		Vector3 d = target - muzzle;
		float len = d.magnitude;
		if (len < 0.01f) return;
		Vector3 fwd = d / len;
		Vector3 seed = Vector3.Cross(fwd, Vector3.up);
		// A vertical beam has no cross product with up, so right is used for the frame instead.
		if (seed.sqrMagnitude < 0.01f) seed = Vector3.Cross(fwd, Vector3.right);
		Vector3 u = seed.normalized;
		Vector3 v = Vector3.Cross(fwd, u);

		// One full turn per 2.2 units of beam: an 11-unit beam winds 5 times.
		float turns = len / 2.2f;
		for (int h = 0; h < 2; h++)
		{
			Color c;
			for (int i = 0; i < Points; i++)
			{
				float f = (float)i / (Points - 1);
				// The h * PI term puts the second helix half a turn opposite the first.
				float a = (f * turns + age * 3f) * Mathf.PI * 2f + h * Mathf.PI;
				// The radius pulses between 0.15 and 0.75 of the beam width along the length.
				float wob = width * 0.75f * (0.6f + 0.4f * Mathf.Sin(f * 12f - age * 20f));
				helix[h].SetPosition(i, muzzle + d * f
					+ (u * Mathf.Cos(a) + v * Mathf.Sin(a)) * wob);
			}
			c = colour; c.a = 0.8f;
			helix[h].startColor = helix[h].endColor = c;
		}
		if (this.muzzle != null) this.muzzle.transform.position = muzzle;

		if (Time.time >= nextBurn)
		{
			nextBurn = Time.time + 0.12f;
			Vector3 g = MC_PFx.Ground(target);
			// Ground burn is added only when the beam end is within 1.2 of the ground, at most
			// every 0.12 s.
			if (target.y - g.y < 1.2f)
			{
				MC_FxPlus.Glow(g + Vector3.up * .1f, colour, width * 2.5f, 0.3f, false);
				MC_FxPlus.Streaks(g + Vector3.up * .1f, colour, 5, 5f, 0.3f, 0.08f, 0.8f);
			}
		}
	}

	/// <summary>
	/// MC_BeamFx is not a component, so nothing in it removes its scene objects. Done must be
	/// called.
	/// </summary>
	public void Done()
	{
		foreach (var l in helix)
			if (l != null) UnityEngine.Object.Destroy(l.gameObject);
		if (muzzle != null) UnityEngine.Object.Destroy(muzzle.gameObject);
	}
}

/// <summary>
/// Starts a trial run of an ability through the editor tools, when they are open.
/// </summary>
public static class MC_TryAbility
{
	public static int Running;
	public static void Run(int n)
	{
		// This does nothing when the editor tools are not open.
		MC_EditorTools.Instance?.StartTry(n);
	}
}

/// <summary>
/// A swept slash arc: a coloured crescent mesh (vertex colours over a polar
/// arc between radii), lit from its tail to its head as it sweeps round,
/// then fading out.
/// </summary>
public class MC_LookArc : MonoBehaviour
{
	Mesh mesh;
	Color[] cols;
	int seg;
	Color edge;
	Color body;
	float life;
	float sweep;
	float delay;
	float grow;
	int profile;
	public bool hold;
	float age;
	MeshRenderer mr;
	public const float SlashArcMax = 4f;

	/// <summary>
	/// True when no channel reaches 0.16; such colours take the dark-body path.
	/// </summary>
	public static bool Ink(Color c) { return Mathf.Max(c.r, Mathf.Max(c.g, c.b)) < 0.16f; }
	// Ramp stop-lift: an all-black colour has no hue, so give it a cool
	// near-white; anything dimmer than 0.9 is scaled up to it.
	public static Color Lift(Color c)
	{
		float m = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
		if (m < 0.001f) return new Color(0.9f, 0.9f, 0.95f, c.a);
		// Worked example: (0.3, 0.15, 0) is scaled by 3 to (0.9, 0.45, 0), which keeps the hue.
		if (m < 0.9f) { float k = 0.9f / m; c.r *= k; c.g *= k; c.b *= k; }
		return c;
	}
	// Rim colour: the hue at full brightness; near-black gets a pale slate.
	public static Color Rim(Color c)
	{
		float m = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
		if (m < 0.06f) return new Color(0.70f, 0.68f, 0.78f, 1f);
		// Worked example: (0.3, 0.15, 0) becomes (1, 0.5, 0).
		return new Color(c.r / m, c.g / m, c.b / m, 1f);
	}

	// One place for the shape maths: the point `deg` degrees round the sweep
	// from forward, at `radius` from the centre.
	public static Vector3 Point(Vector3 centre, Vector3 forward, Vector3 normal, float radius, float deg)
	{
		forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
		return centre + Quaternion.AngleAxis(deg, PlaneNormal(forward, normal)) * forward * radius;
	}

	// Rotation axis for the sweep: the normal with any stray projected out.
	// Normalising AFTER the projection matters - a normal that leans through
	// the plane projects short.
	static Vector3 PlaneNormal(Vector3 forward, Vector3 normal)
	{
		Vector3 n = Vector3.ProjectOnPlane(normal, forward);
		if (n.sqrMagnitude < 0.0001f)
		{
			n = Vector3.ProjectOnPlane(Vector3.up, forward);
			if (n.sqrMagnitude < 0.0001f) n = Vector3.right;
		}
		return n.normalized;
	}

	// Lowest point sampled across the sweep.
	public static float LowPoint(Vector3 forward, Vector3 normal, float degrees)
	{
		// Starting at 0 makes the result never positive: it is how far below the centre a
		// unit-radius arc reaches.
		float worst = 0f;
		for (int i = 0; i <= 16; i++)
			worst = Mathf.Min(worst, Point(Vector3.zero, forward, normal,
				1f, Mathf.Lerp(-degrees * 0.5f, degrees * 0.5f, i / 16f)).y);
		return worst;
	}

	// Shrink and/or raise until no sampled point crosses the floor. Nearest
	// terrain only: a swing high above the ground is left as it is.
	public static void Fit(ref Vector3 centre, Vector3 forward, Vector3 normal, ref float radius, float degrees)
	{
		// The 1.2 adds a margin, because LowPoint only samples 17 points and the true lowest point
		// can fall between them.
		FitLow(ref centre, LowPoint(forward, normal, degrees) * 1.2f, ref radius);
	}

	public static void FitLow(ref Vector3 centre, float low, ref float radius)
	{
		// A low of zero or above means the sweep never drops below its centre, so there is nothing
		// to fit.
		if (low > -0.001f) return;
		Vector3 g = MC_PFx.Ground(centre);
		// Fitting is skipped when Ground hands back the centre itself, or when the centre is more
		// than 8 above the ground.
		if ((g - centre).sqrMagnitude < 0.000001f || centre.y - g.y > 8f) return;
		const float floor = 0.15f;
		float allow = g.y + floor;
		if (centre.y + low * radius >= allow) return;
		// Shrink to what fits above the floor (but no more than 30%), then
		// raise the centre by whatever still dips below it.
		float headroom = centre.y - allow;
		// Worked example: centre.y 1, ground 0 (so allow 0.15), low -1.2, radius 2. The lowest
		// point would sit at -1.4. The headroom of 0.85 allows a radius of 0.71, but the 30% cap
		// keeps it at 1.4. The arc then still dips 0.83 below allow, so the centre is raised to
		// 1.83.
		radius = Mathf.Max(radius * 0.7f, headroom > 0f ? headroom / -low : 0f);
		float dug = allow - (centre.y + low * radius);
		if (dug > 0f) centre.y += dug;
	}

	/// <summary>
	/// One-call slash: clamps the inputs, fits the arc above the ground,
	/// picks a random swing direction and draws the layers; a rich, large
	/// swing also throws streaks off its far tip once the sweep is done.
	/// </summary>
	public static void Blade(Vector3 centre, Vector3 forward, Vector3 normal, float radius, float degrees,
		Color col, float life, float thickness, float maxRadius, bool rich)
	{
		if (forward.sqrMagnitude < 0.0001f || float.IsNaN(centre.x) || float.IsNaN(radius)) return;
		forward = forward.normalized;
		radius = Mathf.Clamp(radius, 0.15f, Mathf.Max(0.15f, maxRadius));
		degrees = Mathf.Clamp(degrees, 10f, 360f);
		life = Mathf.Clamp(life, 0.12f, 3f);
		float thick = thickness > 0f ? thickness : radius * 0.32f;
		// Worked example: a life of 0.4 gives a sweep of 0.088 s; a life of 1 or more always gives
		// 0.12 s.
		float sweep = Mathf.Clamp(life * 0.22f, 0.05f, 0.12f);
		bool flip = UnityEngine.Random.value < 0.5f;
		Fit(ref centre, forward, normal, ref radius, degrees);
		Layers(centre, forward, normal, radius, degrees, thick, col, life, sweep, 0f, flip, 0.12f, rich);
		if (rich && radius > 0.6f)
		{
			Vector3 tip = Point(centre, forward, normal, radius, flip ? -degrees * 0.5f : degrees * 0.5f);
			Color sc = Ink(col) ? Rim(col) : Lift(col);
			// The radius is copied into a local so the delayed callback uses the fitted value. A
			// radius of 2 gives 7 streaks.
			float r = radius;
			// The streaks wait for the sweep so they fire as the head reaches the tip. The tip is
			// the far end for the chosen flip.
			MC_PQ.Later(sweep, new Action(() =>
				MC_FxPlus.Streaks(tip, sc, 4 + (int)(r * 1.5f), 3f + r * 1.8f, 0.22f, 0.05f + r * 0.012f, 0.4f)));
		}
	}

	/// <summary>
	/// A slash built from stacked arcs: an optional soft glow, the body
	/// crescent and a thin bright strip along the edge. Cel style hands the
	/// whole slash to the cel kit instead; near-black colours get a dark
	/// body with a rim-coloured edge.
	/// </summary>
	public static void Layers(Vector3 centre, Vector3 forward, Vector3 normal,
		float radius, float degrees, float thick, Color col, float life, float sweep,
		float delay, bool flip, float grow, bool glow)
	{
		if (MC_FxStyle.IsCel(MC_FxStyle.Family.Melee))
		{
			MC_CelKit.Slash(centre, forward, normal, radius, degrees,
				col, life, thick, MC_FxStyle.RampFor(col), delay, flip ? 1 : 0);
			return;
		}
		// The arc is dropped only when the budget refuses and more than 220 effects are live.
		if (!MC_FxBudget.Allow() && MC_FxBudget.Live > 220) return;
		if (radius < 0.05f) return;
		// The thickness is held between 12% and 36% of the radius, whatever the caller asked for.
		thick = Mathf.Clamp(thick, radius * 0.12f, radius * 0.36f);
		if (Ink(col))
		{
			// Near-black: dark body, rim-coloured edge and a thin rim strip.
			Color rim = Rim(col);
			Color body = col; body.a = 0.80f;
			Color mix = Color.Lerp(col, rim, 0.35f); mix.a = 0.90f;
			Make(centre, forward, normal, radius, degrees,
				thick * 0.80f, mix, body, life, sweep, delay, 0, flip, grow);
			Make(centre, forward, normal, radius * 1.005f, degrees * 0.95f,
				thick * 0.25f, rim, rim, life * 0.9f, sweep, delay, 2, flip, grow);
			return;
		}
		Color colour = Lift(col);
		if (glow)
		{
			Color e = colour; e.a = 0.3f;
			Make(centre, forward, normal, radius, degrees,
				Mathf.Min(thick * 2f, radius * 0.7f), e, e, life * 1.1f, sweep * 1.1f,
				delay, 1, flip, grow * 1.3f);
		}
		Color body2 = MC_FxMat.WhiteHot(colour, 0.8f); body2.a = 1f;
		Color mix2 = colour; mix2.a = Mathf.Clamp(col.a, 0.75f, 1f);
		Make(centre, forward, normal, radius, degrees, thick,
			body2, mix2, life, sweep, delay, 0, flip, grow);
		Color rim2 = MC_FxMat.WhiteHot(colour, 0.95f); rim2.a = 1f;
		Make(centre, forward, normal, radius * 1.005f, degrees * 0.94f,
			thick * 0.2f, rim2, rim2, life * 0.85f, sweep, delay, 2, flip, grow);
	}

	/// <summary>
	/// profile: 0 = crescent (in the U, thinning out to the tips),
	/// 1 = blob (round, bright all across - the centre glow),
	/// 2 = tip strip (flat edge, the hot line at the leading edge).
	/// </summary>
	public static MC_LookArc Make(Vector3 centre, Vector3 forward, Vector3 normal,
		float radius, float degrees, float thick, Color edge, Color body,
		float life, float sweep, float delay, int profile, bool flip, float grow)
	{
		forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
		Vector3 up = Vector3.ProjectOnPlane(normal, forward);
		if (up.sqrMagnitude < 0.0001f) up = Vector3.ProjectOnPlane(Vector3.up, forward);
		if (up.sqrMagnitude < 0.0001f) up = Vector3.right;

		var go = new GameObject("MC_LookArc");
		MC_Hooks.TagFx?.Invoke(go);
		// The local Z axis is forward, matching Build, where angle 0 gives the direction (0, 0,
		// 1).
		go.transform.SetPositionAndRotation(centre, Quaternion.LookRotation(forward, up.normalized));

		var arc = go.AddComponent<MC_LookArc>();
		arc.edge = edge; arc.body = body;
		arc.life = Mathf.Max(0.05f, life);
		arc.sweep = sweep; arc.delay = delay; arc.grow = grow;
		arc.profile = Mathf.Clamp(profile, 0, 2);
		arc.Build(radius, Mathf.Clamp(degrees, 5f, 360f), thick, flip);

		arc.mr = go.AddComponent<MeshRenderer>();
		// The strip, and any arc whose body isn't near-black, use the
		// blade material's alternate mode.
		bool blade = profile == 2 || !Ink(body);
		arc.mr.sharedMaterial = MC_FxPlus.Mat(BladeTex, blade);
		arc.mr.shadowCastingMode = ShadowCastingMode.Off;
		arc.mr.receiveShadows = false;
		// A delayed arc stays hidden until Update reaches its delay.
		arc.mr.enabled = delay <= 0f;
		if (life < 3f) MC_FxBudget.Track(go);
		arc.Paint();
		return arc;
	}

	internal DataHandler owner = MC_KitRunner.Owner;
	// Radial offset of each of the four rows, as a fraction of the thickness.
	static readonly float[][] rowOff = {
		new[]{0.2f, 0f, -0.38f, -1f},   // crescent
		new[]{0.7f, 0f, -0.5f, -1.2f},  // blob
		new[]{0.35f, 0f, -0.35f, -0.7f} // strip
	};
	// Alpha of each row.
	static readonly float[][] rowA = {
		new[]{0f, 1f, 0.85f, 0f},
		new[]{0f, 0.85f, 0.45f, 0f},
		new[]{0f, 1f, 0.3f, 0f}
	};
	// How far each row leans from the body colour to the edge colour.
	static readonly float[][] rowMix = {
		new[]{1f, 1f, 0.2f, 0f},
		new[]{0f, 0f, 0f, 0f},
		new[]{1f, 1f, 1f, 1f}
	};

	internal void Build(float radius, float degrees, float thick, bool flip)
	{
		// Mesh local: the arc lies in the local XZ plane round the pivot,
		// four rows at each step along it.
		bool full = degrees >= 359f;
		// About one segment per 6 degrees: 90 degrees gives 15 segments, and 360 gives 60.
		seg = Mathf.Clamp(Mathf.RoundToInt(degrees / 6f), 12, 60);
		int n = (seg + 1) * 4;
		var v = new Vector3[n];
		var uv = new Vector2[n];
		cols = new Color[n];
		// There are three quads between the four rows at each segment, at two triangles each: 18
		// indices per segment.
		var tris = new int[seg * 3 * 6];

		float[] off = rowOff[profile];
		// The texture repeats once per 120 degrees past the first, so a full circle shows it 3
		// times.
		float reps = Mathf.Max(1f, degrees / 120f);
		int t = 0;
		for (int i = 0; i <= seg; i++)
		{
			float f = (float)i / seg;
			// flip runs the arc the other way round.
			float ang = Mathf.Lerp(-degrees * 0.5f, degrees * 0.5f, flip ? 1f - f : f) * Mathf.Deg2Rad;
			Vector3 dir = new Vector3(Mathf.Sin(ang), 0f, Mathf.Cos(ang));
			// Thickness peaks at 0.55 of the way along and tapers to both
			// tips; a full circle keeps its thickness all round.
			float dip = f < 0.55f ? 0.5f * (f / 0.55f) : 0.5f + 0.5f * ((f - 0.55f) / 0.45f);
			float s = full ? thick
				: thick * Mathf.Pow(Mathf.Sin(dip * Mathf.PI), 0.6f);
			for (int j = 0; j < 4; j++)
			{
				// Clamped at zero so a row can never ask for a negative radius.
				v[i * 4 + j] = dir * Mathf.Max(0f, radius + off[j] * s);
				uv[i * 4 + j] = new Vector2(f * reps, j / 3f);
			}
			if (i < seg)
				for (int j = 0; j < 3; j++)
				{
					int a = i * 4 + j;
					int b = a + 4;
					tris[t++] = a; tris[t++] = b; tris[t++] = a + 1;
					tris[t++] = a + 1; tris[t++] = b; tris[t++] = b + 1;
				}
		}

		mesh = new Mesh { name = "MC_LookArc", vertices = v, uv = uv, colors = cols, triangles = tris };
		mesh.RecalculateBounds();
		gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
	}

	void Update()
	{
		// A hooked freeze holds the effect; otherwise the clock runs at
		// least at a quarter of real time, so it still finishes when the
		// game is slowed or paused.
		if (MC_Hooks.FxFrozen != null && MC_Hooks.FxFrozen(owner, transform.position, null)) return;
		// With the game paused, deltaTime is 0, so the quarter-speed unscaled time still moves the
		// age on.
		age += Mathf.Max(Time.deltaTime, Time.unscaledDeltaTime * 0.25f);
		if (age >= delay + life) { Destroy(gameObject); return; }
		if (age < delay) return;
		if (!mr.enabled) mr.enabled = true;
		Paint();
	}

	/// <summary>
	/// Recolours the vertices: the head eases out round the arc over the
	/// sweep time while the tail follows behind it over the rest of the
	/// life; a held arc stays fully lit with a fast shimmer.
	/// </summary>
	internal void Paint()
	{
		float t = Mathf.Max(0f, age - delay);
		float[] a = rowA[profile];
		float[] mix = rowMix[profile];

		float head, tail, flash;
		if (hold)
		{
			// A head of 2 and a tail of -1 put every vertex inside the lit span.
			head = 2f; tail = -1f; flash = 0.85f + 0.15f * Mathf.Sin(age * 31f);
		}
		else
		{
			float ph = sweep > 0f ? Mathf.Clamp01(t / sweep) : 1f;
			// The head runs to 1.1, not 1, so the sharp 0.06 front edge fully clears the last
			// vertex at f = 1.
			head = (1f - Mathf.Pow(1f - ph, 3f)) * 1.1f;                 // ease out
			float follow = sweep * 0.6f;
			float ft = Mathf.Clamp01((t - follow) / Mathf.Max(0.05f, life - follow));
			// The tail runs from -0.3 to 1.1. At the start the 0.3 soft fade still leaves f = 0
			// fully lit, and at the end every vertex is dark.
			tail = Mathf.Pow(ft, 0.8f) * 1.4f - 0.3f;
			flash = 1f - ft * ft * 0.5f;
			// Grow: the arc scales up over its life, fast at first.
			if (grow > 0f)
			{
				float g = 1f + grow * (1f - Mathf.Pow(1f - Mathf.Clamp01(t / life), 3f));
				transform.localScale = new Vector3(g, g, g);
			}
		}

		for (int i = 0; i <= seg; i++)
		{
			float f = (float)i / seg;
			// Lit between tail and head: a sharp front edge, a softer fade behind.
			float lit = Mathf.Clamp01((head - f) / 0.06f) * Mathf.Clamp01((f - tail) / 0.3f);
			// Brighter band just behind the head while it is still sweeping.
			float boost = hold ? 1f : 1f + 0.7f * Mathf.Exp(-Mathf.Pow((head - f) / 0.1f, 2f)) * Mathf.Clamp01(1.1f - head);
			float e = lit * flash * boost;
			for (int j = 0; j < 4; j++)
			{
				Color c = Color.Lerp(body, edge, mix[j]);
				c.a *= a[j] * e;
				cols[i * 4 + j] = c;
			}
		}
		// The colours are only applied when the array is assigned again; changing cols alone does
		// not update the mesh.
		mesh.colors = cols;
	}

	void OnDestroy() { if (mesh != null) Destroy(mesh); }

	/// <summary>
	/// Texture for the blade material, baked once: a smooth random
	/// brightness per row with one gentle wave across it.
	/// </summary>
	static Texture2D bladeTex;
	public static Texture2D BladeTex
	{
		get
		{
			if (bladeTex == null)
			{
				// The fixed seed gives the same texture every run.
				var rnd = new System.Random(11);
				float[] rows = new float[64];
				for (int k = 0; k < 64; k++) rows[k] = 0.55f + (float)rnd.NextDouble() * 0.45f;
				bladeTex = MC_FxPlus.Make(64, 64, delegate (float u, float v)
				{
					float fr = v * 63f;
					int i0 = Mathf.Clamp((int)fr, 0, 63), i1 = Mathf.Min(63, i0 + 1);
					float row = Mathf.Lerp(rows[i0], rows[i1], fr - i0);
					// Each row's brightness lies between 0.55 and 1. The wave scales it by 0.76 to
					// 1, two periods across u.
					return row * (0.88f + 0.12f * Mathf.Sin(u * Mathf.PI * 4f + v * 9f));
				}, TextureWrapMode.Repeat);
			}
			return bladeTex;
		}
	}
}
}
