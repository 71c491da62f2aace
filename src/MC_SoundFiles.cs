using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace GarneNo
{
    /// <summary>
    /// Sounds loaded from files. The game's own ones live inside its bundles, and
    /// nothing else in the distributed build uses the file form, but a UnityWebRequest
    /// file:// load is the same mechanism the loader already uses elsewhere and is known
    /// to work on this build's Mono runtime. If it ever stops, this returns nothing and
    /// the sound table falls back to the game's own sounds.
    /// </summary>
    public static class MC_SoundFiles
    {
        /// <summary>
        /// Keys are "element/kind", case-insensitive, so file names need not match case.
        /// </summary>
        internal static readonly Dictionary<string, List<AudioClip>> clips = new Dictionary<string, List<AudioClip>>(System.StringComparer.OrdinalIgnoreCase);
        // A cached clip's name does not record where it came from, so the player learns this
        // from the path when it loads.
        internal static readonly HashSet<string> customKeys = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        internal static readonly List<AudioSource> sources = new List<AudioSource>();
        /// <summary>
        /// Set before scanning, so Preload runs once even if scanning throws.
        /// </summary>
        internal static bool started;
        internal static int next;

        public static void Preload()
        {
            if (started) return;
            started = true;
            try
            {
                List<string> files = new List<string>();
                // Base folder first, then the custom one; this order decides which files replace
                // and which add.
                foreach (string dir in new[] { Path.Combine(MC_FxMat.Folder, "Sounds"),
                    Path.Combine(MC_FxMat.CustomFolder, "Sounds") })
                    if (Directory.Exists(dir)) files.AddRange(Directory.GetFiles(dir));
                if (files.Count > 0) MC_KitRunner.Instance.StartCoroutine(Load(files));
            }
            catch (System.Exception e) { Debug.LogWarning("UC++ : sound files: " + e.Message); }
        }

        internal static IEnumerator Load(List<string> files)
        {
            int loaded = 0;
            foreach (string f in files)
            {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                // Only .wav and .ogg load; other files are skipped.
                AudioType type = ext == ".wav" ? AudioType.WAV : ext == ".ogg" ? AudioType.OGGVORBIS : AudioType.UNKNOWN;
                if (type == AudioType.UNKNOWN) continue;
                // Two word names: <element>_<kind>.
                string[] words = Path.GetFileNameWithoutExtension(f).Split('_');
                // Names with fewer than two words are skipped; words past the second are ignored,
                // so "fire_hit_2.wav" goes under "fire/hit".
                if (words.Length < 2) continue;
                string key = words[0] + "/" + words[1];

                using (UnityWebRequest req = UnityWebRequestMultimedia.GetAudioClip(new System.Uri(f).AbsoluteUri, type))
                {
                    yield return req.SendWebRequest();
#pragma warning disable 0618
                    // These properties are obsolete in newer Unity; the warning is silenced.
                    bool err = req.isNetworkError || req.isHttpError;
#pragma warning restore 0618
                    if (err) { Debug.LogWarning("UC++ : could not load sound " + f + ": " + req.error); continue; }
                    AudioClip c = DownloadHandlerAudioClip.GetContent(req);
                    if (c == null) continue;
                    // Named by file so the in-game sound list shows which is which.
                    c.name = Path.GetFileName(f);
                    // The first custom pack replaces the game's sounds; any further files in
                    // the folder add alongside next time rather than displacing it.
                    bool custom = f.IndexOf("CustomFX", System.StringComparison.OrdinalIgnoreCase) >= 0;
                    // customKeys.Add is true only for the first custom file of a key, which starts
                    // a new list and drops the base ones. Later custom files append. Example:
                    // fire_hit.wav, then CustomFX fire_hit_a.ogg replaces it and fire_hit_b.ogg
                    // joins it.
                    if (!clips.TryGetValue(key, out List<AudioClip> list) || (custom && customKeys.Add(key)))
                    { list = new List<AudioClip>(); clips[key] = list; if (custom) customKeys.Add(key); }
                    list.Add(c);
                    loaded++;
                }
            }
            MC_Log.Info("UC++ : ability sound files loaded: " + loaded);
        }

        public static bool Has(MC_Element e, string kind)
        {
            // Loading is asynchronous, so Has can be false until the coroutine has reached the
            // file.
            Preload();
            // The element's name becomes the first part of the key, matching a file's first word
            // case-insensitively.
            return clips.ContainsKey(e + "/" + kind);
        }

        /// <summary>Play a file-loaded sound at a point in the world, spatialised.</summary>
        public static void Play(MC_Element e, string kind, Vector3 at, float volume, float pitch)
        {
            // Play does not start loading; a key with no clips plays nothing.
            if (!clips.TryGetValue(e + "/" + kind, out List<AudioClip> list) || list.Count == 0) return;
            AudioSource src = Source();
            if (src == null) return;
            src.transform.position = at;
            src.pitch = pitch;
            // Volume is clamped to 0..2; the clip is chosen at random from those loaded for the
            // key.
            src.PlayOneShot(list[Random.Range(0, list.Count)], Mathf.Clamp(volume, 0f, 2f));
        }

        internal static AudioSource Source()
        {
            // Drop voices that were destroyed.
            sources.RemoveAll(a => a == null);
            // Enough voices that one cast, which calls in three or four clips within a quarter
            // second, can have all of them play at once, but physically bounded: a boss that
            // casts every ten seconds for an hour must not leak AudioSource components into
            // the scene, so past the cap the oldest voice is recycled instead.
            if (sources.Count < 12)
            {
                GameObject go = new GameObject("UC++ Sound");
                // Survives scene loads, so voices persist across battles.
                Object.DontDestroyOnLoad(go);
                AudioSource a = go.AddComponent<AudioSource>();
                // Mostly 3D: full volume within 8 units, falling linearly to silence at 120.
                a.spatialBlend = 0.75f;
                a.rolloffMode = AudioRolloffMode.Linear;
                a.minDistance = 8f;
                a.maxDistance = 120f;
                a.dopplerLevel = 0f;
                a.playOnAwake = false;
                sources.Add(a);
                return a;
            }
            // Past the cap, voices are reused in round-robin order.
            next = (next + 1) % sources.Count;
            return sources[next];
        }
    }
}
