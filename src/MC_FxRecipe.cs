using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GarneNo {
  /// <summary>Effect recipes: named little bundles of pre-built effects that a move can play by
  /// name, so the modder asks for "the parry" instead of composing sparks, a flash and a clang
  /// sound every time.  Recipes are data -- the built-in three below are the starting set, and
  /// CustomFX/fx_recipes.json can add to them or override them.  Each step is more than its kind:
  /// count, speed, size, life and a colour are pack-settable, steps can be delayed, and every play
  /// passes the performance gates -- a global play-rate cap, budget pressure, and the distance LOD
  /// a step marks as detail.</summary>
  public static class MC_FxRecipe {
    public enum Kind { Sparks, Burst, Flash, Ring, Lines, Bolt, Impact, SpeedLines, Sound, HitStop }

    [Serializable] public class Step {
      public string kind = "Sparks";
      public float delay = 0f;
      public int count = 8;
      public float speed = 8f, size = 0.1f, life = 0.3f;
      /// <summary>Colour: r,g,b,a, each 0..1; a < 0 means use the play's own tint.</summary>
      public float r = 1f, g = 1f, b = 1f, a = -1f;
      /// <summary>A step marked detail is the first thing a distant or crowded scene loses.</summary>
      public bool detail = false;
      /// <summary>Flash intensity of the step's light; 0 = no light.</summary>
      public float intensity = 0f;
      /// <summary>Sound kind only: pipe-separated sound words.</summary>
      public string words = "";
      /// <summary>
      /// Prepare fills this in, and an unprepared step keeps the default, Sparks.
      /// </summary>
      [NonSerialized] internal Kind k;
      [NonSerialized] internal string[] wordList;
      [NonSerialized] internal string soundKey;
      public Step() { }
      public Step(Kind kind, float delay = 0f) { this.kind = kind.ToString(); this.delay = delay; }
    }
    [Serializable] public class Recipe {
      public string name = "";
      public Step[] steps = new Step[0];
    }
    [Serializable] private class RecipeFile { public Recipe[] recipes = new Recipe[0]; }
    /// <summary>
    /// A queued step carries its play's lod, so distance is not measured again when it runs.
    /// </summary>
    private struct Pending { public Step step; public float at; public Vector3 pos, dir; public Color tint; public float scale, lod; }

    /// <summary>Hard cap on plays per second across the whole battle -- a move looping a recipe, a
    /// multihit with the effect on every hit, two sides both swinging...</summary>
    public const int MaxPlaysPerSecond = 16;
    /// <summary>Steps queued for a later step's delay: bounded so a burst of recipe plays can not
    /// queue an unbounded tail.</summary>
    public const int MaxDelayed = 64;
    /// <summary>Distance LOD bands (metres from the camera): full inside NEAR, fading between NEAR
    /// and FAR (detail steps and counts thin out), nothing beyond FAR.</summary>
    public const float LodNear = 35f, LodFar = 80f;
    public const string FileName = "fx_recipes.json";
    /// <summary>An example pack file.</summary>
    public const string WriteHelp = "{\"recipes\":[{\"name\":\"ParrySparks\",\"steps\":[{\"kind\":\"Sparks\",\"delay\":0,\"count\":18,\"speed\":11,\"size\":0.09,\"life\":0.32,\"r\":1,\"g\":0.95,\"b\":0.9,\"a\":1,\"detail\":false}]}]}";

    /// <summary>
    /// Recipe names match regardless of case in lookup, in Define and in file overrides.
    /// </summary>
    private static readonly Dictionary<string, Recipe> recipes =
      new Dictionary<string, Recipe>(StringComparer.OrdinalIgnoreCase);
    private static readonly Pending[] delayed = new Pending[MaxDelayed];
    private static int delayedCount;
    /// <summary>
    /// This is a ring of the last MaxPlaysPerSecond play times in unscaled seconds, and 0 marks an
    /// unused slot.
    /// </summary>
    private static readonly float[] plays = new float[MaxPlaysPerSecond];
    private static int playsAt;
    /// <summary>
    /// It starts far in the past so the first hit stop is never held back.
    /// </summary>
    private static float lastHitStop = -99f;
    private static bool loaded;
    private static DateTime fileTime;
    private static float nextFileCheck;
    private static readonly HashSet<string> fromFile = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Whether recipe plays are switched on.</summary>
    public static bool On { get { return MC_FrameCfg.RecipesOn; } }
    public static int PlaysLastSecond {
      get { int n = 0; float now = Time.unscaledTime;
        for (int i = 0; i < plays.Length; i++) if (plays[i] > 0f && now - plays[i] < 1f) n++; return n; }
    }

    public static bool Has(string name) { Load(); return name != null && recipes.ContainsKey(name); }

    /// <summary>Adds (or adds over) a recipe from code -- the API other mods use to ship a recipe
    /// WITH a mod instead of config.  A name that came from the pack file is left alone, so a pack
    /// file still overrides code.</summary>
    public static void Define(Recipe r) {
      Load();
      // Steps are prepared in place, and the caller's own Recipe object is the one stored.
      if (r == null || string.IsNullOrEmpty(r.name) || fromFile.Contains(r.name)) return;
      Prepare(r); recipes[r.name] = r;
    }

    /// <summary>Plays a recipe at a world point if the distance band and the rate cap allow it.
    /// Returns false when it did not play (unknown name, over cap, beyond LOD range, FX off).</summary>
    public static bool Play(string name, Vector3 at, Vector3 dir, Color tint, float scale = 1f, bool force = false) {
      // && binds tighter than ||, so force skips only the On check, and a null or empty name never
      // plays.
      if (!force && !On || string.IsNullOrEmpty(name)) return false;
      Load();
      Recipe r; if (!recipes.TryGetValue(name, out r) || r.steps == null) return false;
      float lod = Lod(at); if (lod <= 0f) return false;                 // beyond the far band
      float now = Time.unscaledTime;
      // The slot about to be reused holds the play from 16 plays ago. If that was under a second
      // back, 16 have already played this second.
      if (now - plays[playsAt] < 1f && plays[playsAt] > 0f) return false; // too many this second
      // The slot is taken even if every step is later dropped for detail or budget.
      plays[playsAt] = now; playsAt = (playsAt + 1) % plays.Length;
      if (dir.sqrMagnitude < 1e-4f) dir = Vector3.forward; dir.Normalize();
      scale = Mathf.Clamp(scale, .1f, 6f);
      for (int i = 0; i < r.steps.Length; i++) {
        Step s = r.steps[i]; if (s == null) continue;
        if (s.delay <= .001f) Run(s, at, dir, tint, scale, lod);
        else if (delayedCount < MaxDelayed) {
          // Due times use scaled Time.time, so slow motion stretches step delays, while the rate
          // cap runs on unscaled time.
          delayed[delayedCount++] = new Pending { step = s, at = Time.time + s.delay, pos = at,
            dir = dir, tint = tint, scale = scale, lod = lod };
          MC_FxRecipeRunner.Ensure();
        }
      }
      return true;
    }
    /// <summary>1.0 near the camera, fading to 0.35 between LodNear and LodFar, 0.0 beyond it (and
    /// when there is no camera to measure from, the effect simply plays at full size).</summary>
    private static float Lod(Vector3 at) {
      Camera c = MC_CombatHud.Cam(); if (c == null) return 1f;
      float d = Vector3.Distance(c.transform.position, at);
      if (d > LodFar) return 0f;
      // At 57.5 m, halfway through the band, lod is 0.675.
      return d <= LodNear ? 1f : Mathf.Lerp(1f, 0.35f, (d - LodNear) / (LodFar - LodNear));
    }
    /// <summary>Runs the delayed steps that came due.  Called by the runner.</summary>
    internal static void Tick() {
      if (delayedCount == 0) return;
      float now = Time.time;
      // The loop walks backwards because removal swaps the last entry into slot i, and that entry
      // has already been checked.
      for (int i = delayedCount - 1; i >= 0; i--) {
        if (now < delayed[i].at) continue;
        // The vacated slot is cleared so it holds no Step.
        Pending p = delayed[i]; delayed[i] = delayed[--delayedCount]; delayed[delayedCount] = default;
        Run(p.step, p.pos, p.dir, p.tint, p.scale, p.lod);
      }
    }
    /// <summary>Whatever a recipe still has queued belongs to a fight that is over -- drop it, so a
    /// step delayed past the fight's end can not land on whatever replaces the battle.</summary>
    internal static void ClearDelayed() { for (int i = 0; i < delayedCount; i++) delayed[i] = default; delayedCount = 0; }
    private static void Run(Step s, Vector3 at, Vector3 dir, Color tint, float scale, float lod) {
      // Budget pressure drops detail steps and halves the counts of the rest.
      bool pressure = MC_FxBudget.Slow || MC_FxBudget.Live > 200;
      // A lod under 0.7 means the point is beyond about 55.8 m.
      if (s.detail && (lod < 0.7f || pressure)) return;                 // past the detail band or under pressure
      Color col = s.a < 0f ? tint : new Color(s.r, s.g, s.b, s.a);
      // Count 18 at lod 0.675 under pressure gives round(6.075) = 6, and the result is never below
      // 1.
      int n = Mathf.Max(1, Mathf.RoundToInt(s.count * lod * (pressure ? 0.5f : 1f)));
      try {
        switch (s.k) {
          case Kind.Sparks: MC_FxPlus.Streaks(at, col, n, s.speed * scale, s.life, s.size * scale, 0.6f); break;
          case Kind.Burst: MC_Vfx.Burst(at, col, n, s.speed * scale, s.size * scale, s.life, 0.3f, 0.15f * scale); break;
          case Kind.Flash: {
            // The glow gets alpha clamped to 0..1, while the light takes the unclamped colour.
            Color g = col; g.a = Mathf.Clamp01(col.a);
            MC_FxPlus.Glow(at, g, s.size * scale, s.life, true);
            // The light shows only while lod is over 0.6, which is within about 62.7 m.
            if (s.intensity > 0f && lod > 0.6f)
              MC_FxRecipeRunner.Light(at, col, 5f * scale, s.intensity, Mathf.Max(0.08f, s.life)); break; }
          case Kind.Ring: MC_FxPlus.ShockwavePiece(MC_PFx.Ground(at), .2f * scale, s.size * scale, col, s.life); break;
          case Kind.Lines: MC_FxRecipeRunner.Lines(at, dir, col, n, s.speed * scale, s.size * scale, s.life); break;
          case Kind.Bolt: {
            // There are at most four bolts whatever the count, each reaching a random point s.size
            // * scale away.
            int nb = Mathf.Min(n, 4);
            for (int i = 0; i < nb; i++) { Vector3 a2 = at + UnityEngine.Random.onUnitSphere * s.size * scale;
              MC_Vfx.Lightning(at, a2, col, .05f * scale, s.life, 6, .3f); } break; }
          case Kind.Impact: MC_FxStyle.Impact(at, col, s.size * scale, -dir, MC_FxStyle.Family.Melee); break;
          // Speed lines play only inside LodNear.
          case Kind.SpeedLines: if (lod >= 1f) MC_CelHitFeel.BigHit(at, false); break;
          case Kind.Sound:
            if (s.wordList != null && s.wordList.Length > 0)
              MC_Feel.PlayWords(s.soundKey, s.wordList, at, Mathf.Clamp(s.size, .05f, 2f), Mathf.Clamp(s.speed, .3f, 3f));
            break;
          case Kind.HitStop:
            // Hit stops come at least 0.6 unscaled seconds apart, only inside LodNear, and last
            // 0.01 to 0.12.
            if (Time.unscaledTime - lastHitStop > .6f && lod >= 1f) {
              lastHitStop = Time.unscaledTime; MC_Vfx.HitStop(Mathf.Clamp(s.life, .01f, .12f)); }
            break;
        }
      } catch (Exception e) { MC_Debug.Caught("effect recipe step " + s.kind, e); }
    }

    // --- data: built-in three + pack file ---

    private static void Load() {
      if (!loaded) {
        loaded = true;
        // Defaults go in before the file, so a file recipe of the same name replaces them.
        foreach (Recipe r in Defaults()) { Prepare(r); recipes[r.name] = r; }
        // The first call reads the file directly and skips the change check.
        ReadFile(); nextFileCheck = Time.unscaledTime + 3f; return;
      }
      // Edits to CustomFX/fx_recipes.json are read again a few seconds after the file changes,
      // not only at the next game start.
      if (On && Time.unscaledTime > nextFileCheck) {
        nextFileCheck = Time.unscaledTime + 3f;
        try { string p = FilePath;
          // Any change of write time, including to an older one, triggers a read, and errors leave
          // the current set as it is.
          if (p != null && File.Exists(p) && File.GetLastWriteTimeUtc(p) != fileTime) ReadFile();
        } catch (Exception) { } }
    }
    private static string FilePath {
      get { try { return Path.Combine(MC_FxMat.CustomFolder, FileName); } catch (Exception) { return null; } }
    }
    private static void ReadFile() {
      string path = FilePath;
      try {
        if (path == null || !File.Exists(path)) return;
        // The time is stamped before parsing, so a file that fails to parse is not read again
        // until it changes.
        fileTime = File.GetLastWriteTimeUtc(path);
        RecipeFile f = JsonUtility.FromJson<RecipeFile>(File.ReadAllText(path));
        if (f == null || f.recipes == null) return;
        int n = 0;
        foreach (Recipe r in f.recipes) {
          if (r == null || string.IsNullOrEmpty(r.name) || r.steps == null) continue;
          if (r.steps.Length > 24) Array.Resize(ref r.steps, 24);     // bounded pack cost
          // Entries are only added or replaced, so a name dropped from the file keeps its last
          // version and stays shielded from Define.
          Prepare(r); recipes[r.name] = r; fromFile.Add(r.name); n++;
        }
        MC_Log.Info("UC++ : effect recipes: " + n.ToString() + " read from CustomFX/" + FileName);
      } catch (Exception e) {
        Debug.LogWarning("UC++ : CustomFX/" + FileName + " could not be read: " + e.Message);
      }
    }
    private static void Prepare(Recipe r) {
      foreach (Step s in r.steps) {
        if (s == null) continue;
        // Kind names match regardless of case, and an unknown one falls back to Sparks with a
        // warning.
        try { s.k = (Kind)Enum.Parse(typeof(Kind), s.kind, true); }
        catch (Exception) { s.k = Kind.Sparks;
          Debug.LogWarning("UC++ : effect recipe " + r.name + ": unknown step kind '" + s.kind + "', using Sparks"); }
        // Count is clamped to 1..60, delay to 0..3 s and life to 0.02..3 s. Speed and size are
        // left as given, and Sound clamps them when it plays.
        s.count = Mathf.Clamp(s.count, 1, 60); s.delay = Mathf.Clamp(s.delay, 0f, 3f);
        s.life = Mathf.Clamp(s.life, .02f, 3f);
        // Words are lowercased, and "a||b" keeps an empty entry.
        s.wordList = string.IsNullOrEmpty(s.words) ? null : s.words.ToLowerInvariant().Split('|');
        // The key uses the words as written, before lowercasing.
        s.soundKey = "recipe_" + r.name + "_" + s.words;
      }
    }
    /// <summary>Step builder for Defaults: optional own colour (alpha < 0 = use the tint).</summary>
    private static Step S(Kind k, float delay, int count, float speed, float size, float life,
      Color? own = null, bool detail = false, float intensity = 0f, string words = "") {
      Step s = new Step(k, delay) { count = count, speed = speed, size = size, life = life,
        detail = detail, intensity = intensity, words = words };
      // Without an own colour a stays at -1, so the step takes the play's tint.
      if (own != null) { s.r = own.Value.r; s.g = own.Value.g; s.b = own.Value.b; s.a = own.Value.a; }
      return s;
    }
    private static Recipe[] Defaults() {
      Color flash = new Color(1f, .97f, .9f, 1f), ember = new Color(1f, .55f, .2f, 1f),
        dust = new Color(.75f, .73f, .7f, .8f);
      // Any of these names can be replaced from the pack file.
      return new Recipe[] {
        new Recipe { name = "ParrySparks", steps = new[] {
          S(Kind.Sparks, 0f, 18, 11f, .09f, .32f, flash),
          S(Kind.Sparks, 0f, 10, 6f, .06f, .45f),
          S(Kind.Flash, 0f, 1, 0f, 1.6f, .14f, flash, false, 3f),
          S(Kind.Lines, 0f, 8, 1.6f, .05f, .20f, flash, true),
          S(Kind.Burst, .04f, 8, 4f, .12f, .35f, null, true),
          S(Kind.Sound, 0f, 1, 1.15f, .6f, 0f, null, false, 0f, "clang|metal|anvil"),
          S(Kind.HitStop, 0f, 1, 0f, 0f, .04f) } },
        new Recipe { name = "BlockChip", steps = new[] {
          S(Kind.Sparks, 0f, 7, 7f, .06f, .22f, flash),
          S(Kind.Burst, 0f, 5, 3f, .08f, .30f, dust, true),
          S(Kind.Flash, 0f, 1, 0f, .8f, .10f),
          S(Kind.Sound, 0f, 1, 1.3f, .35f, 0f, null, false, 0f, "clank|metal|block") } },
        new Recipe { name = "GuardBreak", steps = new[] {
          S(Kind.Impact, 0f, 1, 0f, .9f, 0f),
          S(Kind.Sparks, 0f, 20, 9f, .10f, .45f, ember),
          S(Kind.Ring, 0f, 1, 0f, 2.2f, .40f),
          S(Kind.Flash, 0f, 1, 0f, 2f, .18f, ember, false, 3.5f),
          S(Kind.Bolt, .05f, 3, 0f, .9f, .20f, null, true),
          S(Kind.SpeedLines, 0f, 1, 0f, 0f, 0f),
          S(Kind.Sound, 0f, 1, .8f, .7f, 0f, null, false, 0f, "shatter|break|glass|crash") } }
      };
    }
  }
}
