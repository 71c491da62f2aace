/*
 * Draws and drives three IMGUI features of the editor component: a navigation window for
 * parameters with many options, an ability gallery that plays catalogued abilities in try mode and
 * records ratings, and a paged first-run guide. The browser hands filtering to an
 * MC_OptionBrowserModel and keeps cached results (matches, clipped texts) that are reset whenever
 * the model or a filter input changes. Favourites and recent picks are stored per option title,
 * and their version counters feed the browser's cache key. The gallery is a small state machine
 * (running, playing, waiting) that GalleryTick advances. Rate, skip, back, replay and filter calls
 * reset it, and ratings persist to a tab-separated file keyed on ability name. The guide is drawn
 * above everything while guidePage is zero or more.
 */
namespace GarneNo
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;
    using Landfall.TABS;
    using UnityEngine;

    /// <summary>
    /// UC++'s on-screen editor controls, drawn with IMGUI (OnGUI).
    /// </summary>
    public partial class MC_EditorTools : MonoBehaviour
    {
        // ---- option browser ----------------------------------------------------
        // Enum-like parameters get a navigation window instead of a cycle button. It
        // is a thin view over MC_OptionBrowserModel: the index, filters, pinning and
        // sorting live there. Anything under five options skips it.

        private void BrowserStyles()
        {
            // Rebuilds only on the first call, while obSide is still null, or when uiButton is a
            // different style object from the one last used. Otherwise the styles from the
            // previous build stay, so calling this on every OnGUI pass costs one comparison.
            if (obBasis == uiButton && obSide != null) return;
            obBasis = uiButton;
            obSide = new GUIStyle(uiButton) { alignment = TextAnchor.MiddleLeft, fontSize = 18,
                padding = new RectOffset(14, 10, 4, 4), clipping = TextClipping.Clip };
            // The selected variant is a copy of obSide, so it keeps obSide's font and padding and
            // only takes the active button's normal and hover states.
            obSideOn = new GUIStyle(obSide);
            obSideOn.normal = uiButtonActive.normal;   // the gold band behind it
            obSideOn.hover = uiButtonActive.hover;
            // Sub-rows use a left padding of 34 against 14 for top rows, which indents them under
            // their parent.
            obSideSub = new GUIStyle(obSide) { fontSize = 16, padding = new RectOffset(34, 10, 3, 3) };
            // An opaque background for the sub-rows.
            obSideSub.normal.background = Solid(new Color(0.22f, 0.22f, 0.22f, 0.97f));
            obSideSubOn = new GUIStyle(obSideSub);
            obSideSubOn.normal = uiButtonActive.normal;
            obSideSubOn.hover = uiButtonActive.hover;
            // Rich text is off, so option names containing angle brackets show as typed instead of
            // being read as markup.
            obName = new GUIStyle(uiValue) { fontSize = 19, fontStyle = FontStyle.Bold,
                clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0), richText = false };
            obText = new GUIStyle(uiValue) { fontSize = 15, wordWrap = true, clipping = TextClipping.Clip,
                alignment = TextAnchor.UpperLeft, padding = new RectOffset(0, 0, 0, 0), richText = false };
            obText.normal.textColor = new Color(0.86f, 0.86f, 0.86f);
            // Derived from obText but kept to one line, right-aligned and dimmed to 55% alpha.
            obWhere = new GUIStyle(obText) { fontSize = 13, wordWrap = false, alignment = TextAnchor.MiddleRight };
            obWhere.normal.textColor = new Color(1f, 1f, 1f, 0.55f);
            obBadge = new GUIStyle(uiValue) { fontSize = 12, alignment = TextAnchor.MiddleCenter,
                padding = new RectOffset(6, 6, 0, 0), richText = false };
            obDetailText = new GUIStyle(obText) { fontSize = 17 };
            obDetailText.normal.textColor = new Color(0.92f, 0.92f, 0.92f);
            obStats = new GUIStyle(obText) { fontSize = 16 };
            obStats.normal.textColor = new Color(0.98f, 0.92f, 0.2f);
        }

        private static void Fill(Rect r, Color c)
        {
            // Skipping every pass but Repaint avoids the texture call during Layout and input
            // events.
            if (Event.current.type != EventType.Repaint) return;
            // GUI.color is saved and restored so the tint does not carry over to controls drawn
            // afterwards.
            Color was = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = was;
        }

        /// <summary>
        /// The border is four strips of thickness t. Top and bottom span the full width, while the
        /// sides are shortened by 2t so the corners are not painted twice. Example: a 100x50 rect
        /// with t = 2 gets side strips 46 tall starting at y + 2.
        /// </summary>
        private static void Frame(Rect r, Color c, float t)
        {
            Fill(new Rect(r.x, r.y, r.width, t), c);
            Fill(new Rect(r.x, r.yMax - t, r.width, t), c);
            Fill(new Rect(r.x, r.y + t, t, r.height - 2f * t), c);
            Fill(new Rect(r.xMax - t, r.y + t, t, r.height - 2f * t), c);
        }

        // A stable colour per title (ability series / parameter), so the stripe in
        // the grid reads as a tag. Hashed by hand because string.GetHashCode is not
        // guaranteed to stay the same between runs.
        private static Color SeriesTint(string series)
        {
            // The running value h*31 + char may overflow and wrap, and only its low 16 bits pick
            // the hue. Example: "A" gives 17*31 + 65 = 592, so the hue is about 0.009. A null
            // title hashes like "", giving hue 17/65535.
            int h = 17;
            string s = series ?? "";
            for (int i = 0; i < s.Length; i++) h = h * 31 + s[i];
            return Color.HSVToRGB((h & 0xFFFF) / 65535f, 0.55f, 0.9f);
        }

        // Badge colours per tag; any tag not listed here is grey.
        private static Color TagTint(string tag)
        {
            // Matching is exact and case-sensitive; "defense" and "shield" share one colour.
            switch (tag)
            {
                case "damage": return new Color(0.72f, 0.2f, 0.2f);
                case "heal": return new Color(0.2f, 0.58f, 0.28f);
                case "control": return new Color(0.5f, 0.3f, 0.7f);
                case "mobility": return new Color(0.15f, 0.55f, 0.65f);
                case "summon": return new Color(0.75f, 0.45f, 0.15f);
                case "aoe": return new Color(0.65f, 0.55f, 0.12f);
                case "ranged": return new Color(0.22f, 0.4f, 0.75f);
                case "defense": return new Color(0.4f, 0.48f, 0.56f);
                case "buff": return new Color(0.7f, 0.58f, 0.2f);
                case "beam": return new Color(0.75f, 0.3f, 0.55f);
                case "domain": return new Color(0.45f, 0.2f, 0.6f);
                case "melee": return new Color(0.62f, 0.3f, 0.22f);
                case "shield": return new Color(0.4f, 0.48f, 0.56f);
                case "magic": return new Color(0.45f, 0.25f, 0.68f);
                case "explosive": return new Color(0.78f, 0.42f, 0.12f);
                case "mounted": return new Color(0.5f, 0.4f, 0.25f);
                case "custom": return new Color(0.2f, 0.55f, 0.3f);
                case "modded": return new Color(0.55f, 0.35f, 0.55f);
                default: return new Color(0.38f, 0.38f, 0.38f);
            }
        }

        // One badge per tag while they fit, at most `max` of them. Returns the x
        // just past the last badge drawn.
        private float Badges(float x, float y, float maxRight, string[] tags, int max)
        {
            // Drawing stops at the first tag that would cross maxRight, so later, shorter tags are
            // not tried.
            int n = 0;
            foreach (string t in tags)
            {
                if (n >= max) break;
                // The badge width is the measured label width plus 2 px, at a fixed height of 20.
                float bw = obBadge.CalcSize(new GUIContent(t)).x + 2f;
                if (x + bw > maxRight) break;
                Rect r = new Rect(x, y, bw, 20f);
                Fill(r, TagTint(t));
                GUI.Label(r, t, obBadge);
                // The 5 px gap is added after every badge, so the returned x includes a trailing
                // gap. Example: x = 10 with two badges 40 wide returns 100.
                x += bw + 5f;
                n++;
            }
            return x;
        }

        // Each text is clipped with '...' when it does not fit in two lines.
        // Measured with Unity's own CalcHeight rather than assumed, and the clip
        // points are cached per grid slot so they are not recomputed every repaint.
        private string Clipped(int i, float width)
        {
            // Clip points depend on the width, so a change of more than half a pixel drops every
            // cached entry. The key i is an index into obModel.Text, which is why UseBrowserModel
            // also clears this cache.
            if (Mathf.Abs(width - obClippedWidth) > 0.5f)
            {
                obClipped.Clear();
                obClippedWidth = width;
            }
            string hit;
            if (obClipped.TryGetValue(i, out hit)) return hit;
            string full = obModel.Text[i] ?? "";
            // The limit is two text lines plus 2 px of slack.
            float tall = obText.lineHeight * 2f + 2f;
            // Text that already fits is cached unchanged.
            if (obText.CalcHeight(new GUIContent(full), width) <= tall) { obClipped[i] = full; return full; }
            // binary search over the character count: CalcHeight grows with it
            int lo = 0, hi = full.Length;
            while (lo < hi)
            {
                // mid rounds up so that when lo = hi - 1 the step still moves. The prefix of
                // length lo is always the longest one known to fit with "...".
                int mid = (lo + hi + 1) / 2;
                string test = full.Substring(0, mid).TrimEnd() + "...";
                if (obText.CalcHeight(new GUIContent(test), width) <= tall) lo = mid; else hi = mid - 1;
            }
            // When not even "..." alone fits, lo stays 0 and the result is just "...".
            hit = full.Substring(0, lo).TrimEnd() + "...";
            obClipped[i] = hit;
            return hit;
        }

        private string ViewLabel()
        {
            if (obView == "\u0001fav") return "Favourites";
            if (obView == "\u0001recent") return "Recent";
            if (obView == "\u0001all") return "All";
            if (obView == "\u0001other") return "Other";
            return obGroup == null ? obView : obView + " - " + obGroup;
        }

        /// <summary>
        /// A search made only of whitespace counts as no search.
        /// </summary>
        private bool Searching { get { return !string.IsNullOrEmpty((optionSearch ?? "").Trim()); } }

        // Cheap: just returns the cached list when nothing changed, the common
        // path. The key's parts are "\n"-separated because option names contain ","
        // (aoe strength shows "(25,100)"), which a comma join collided on.
        private List<int> BrowserMatches()
        {
            // Favourites and recent lists are looked up on every call, even when the cached result
            // is returned.
            HashSet<string> starred = Favourites(optionTitle);
            List<string> recent = Recent(optionTitle);
            // favVersion and recentVersion are part of the key, so starring an option or
            // remembering a pick changes it and forces a new filter.
            string key = obView + "\n" + obGroup + "\n" + optionSearch + "\n"
                       + optionTag + "\n" + favVersion + "\n" + recentVersion;
            if (obCache != null && key == obCacheKey) return obCache;
            obCacheKey = key;
            obCache = obModel.Filter(obView, obGroup, optionSearch, optionTag, starred, recent);
            // The two counts use no group, search or tag, so they report whole-list totals
            // regardless of the current filters. They are only recomputed when the key changes.
            obFavCount = obModel.Filter("\u0001fav", null, null, null, starred, recent).Count;
            obRecentCount = obModel.Filter("\u0001recent", null, null, null, starred, recent).Count;
            return obCache;
        }

        private void ShowView(string view, string group)
        {
            // Changing view clears the search text and scrolls the grid to the top. The next
            // BrowserMatches call then sees a new key and filters again.
            obView = view;
            obGroup = group;
            optionSearch = "";
            obGridScroll = Vector2.zero;
        }

#region AbilityGallery
        // ---- ability gallery --------------------------------------------------
        // Plays each ability once in try mode, records how many hits and how much
        // damage it did, and waits for a rating. Ratings are kept in a tab-separated
        // file (GalleryPath).

        // Lists the catalogue entries that pass the category and unrated filters.
        internal void BuildGalleryOrder()
        {
            // galleryOrder holds indices into MC_AbilityCatalog.Actions, not names, and null
            // catalogue entries are skipped.
            galleryOrder.Clear();
            for (int i = 0; i < MC_AbilityCatalog.Actions.Length; i++)
            {
                AbAction a = MC_AbilityCatalog.Actions[i];
                if (a == null) continue;
                // A null galleryCategory means every category.
                if (galleryCategory != null && a.Category != galleryCategory) continue;
                // The unrated filter checks galleryRows, so ratings must already be loaded for it
                // to exclude anything.
                if (galleryUnratedOnly && galleryRows.ContainsKey(a.Name)) continue;
                galleryOrder.Add(i);
            }
        }

        internal List<string> GalleryCategories()
        {
            // Categories come back in order of first appearance in the catalogue, without
            // duplicates or nulls. DrawGallery rebuilds this list on each call.
            List<string> result = new List<string>();
            foreach (AbAction a in MC_AbilityCatalog.Actions)
                if (a != null && a.Category != null && !result.Contains(a.Category))
                    result.Add(a.Category);
            return result;
        }

        // Per frame: while an ability plays, wait for its test to end, then read the
        // result and hold until it is rated or skipped.
        internal void GalleryTick()
        {
            if (!galleryRunning) return;
            // If the active asset is no longer the host blueprint, including when it is not a
            // UnitBlueprint at all, the gallery ends.
            if (MCCreatorController._instance.ActiveAsset as Landfall.TABS.UnitBlueprint != galleryHost)
            {
                FinishGallery("the open unit changed");
                return;
            }
            // When the test stops running, the state moves from playing to waiting and the result
            // is read once. Waiting holds until a rate, step or filter call clears it. With
            // neither flag set, the next ability plays.
            if (galleryPlaying)
            {
                if (testRunning) return;
                galleryPlaying = false;
                galleryWaiting = true;
                ReadGalleryResult();
                return;
            }
            if (galleryWaiting) return;
            // StepGallery can set galleryPos to exactly Count. The first tick that sees this value
            // ends the gallery, with a message that depends on whether the filtered list was
            // empty.
            if (galleryPos >= galleryOrder.Count) { FinishGallery(galleryOrder.Count == 0 ? "nothing left to rate with these filters" : "all rated"); return; }
            PlayGallery();
        }

        internal void PlayGallery()
        {
            // Snapshots of the error counter and the error list length let ReadGalleryResult count
            // and show only the errors raised by this play.
            galleryErrors0 = MC_Debug.ErrorCount;
            galleryErrorList0 = MC_Debug.Errors().Count;
            galleryHits = 0;
            galleryDamage = 0f;
            galleryErrorsSeen = 0;
            galleryErrorText = null;
            slowMo = 1f;    // dealt damage is time-scaled: rating every ability at 0.1 slow-motion is a long watch
            try
            {
                // The try slot receives the catalogue index stored at the current position.
                SetTrySlot(galleryHost, galleryOrder[galleryPos]);
                StartTry(1);
            }
            catch (Exception e) { MC_Debug.Caught("gallery " + CurrentGalleryAction()?.Name, e); }
            // Playing is taken from testRunning rather than assumed, so an exception or a refused
            // start leads straight to the waiting state.
            galleryPlaying = testRunning;
            if (!galleryPlaying)
            {
                // Failed to start: show the result so far and let the rater judge it.
                galleryWaiting = true;
                ReadGalleryResult();
                if (galleryErrorText == null) galleryErrorText = "Couldn't start this ability.";
            }
        }

        internal void ReadGalleryResult()
        {
            // Group 1 of GalleryResult is read as the hit count and group 2 as the damage. Without
            // a match, the zeros set in PlayGallery remain.
            if (testResult != null)
            {
                Match m = GalleryResult.Match(testResult);
                if (m.Success)
                {
                    galleryHits = int.Parse(m.Groups[1].Value);
                    galleryDamage = float.Parse(m.Groups[2].Value);
                }
            }
            galleryErrorsSeen = MC_Debug.ErrorCount - galleryErrors0;
            List<MC_Debug.Entry> list = MC_Debug.Errors();
            // Only the first new error is shown, with newlines flattened and cut to 140
            // characters. The list-length check covers a counter that rose while the list did not
            // grow.
            if (galleryErrorsSeen > 0 && galleryErrorList0 < list.Count)
            {
                string t = list[galleryErrorList0].text.Replace("\n", " ");
                galleryErrorText = t.Substring(0, Mathf.Min(140, t.Length));
            }
        }

        internal AbAction CurrentGalleryAction()
        {
            // Returns null both before the start and at the end position equal to Count.
            if (galleryPos < 0 || galleryPos >= galleryOrder.Count) return null;
            return MC_AbilityCatalog.Actions[galleryOrder[galleryPos]];
        }

        internal void RateGallery(int rating)
        {
            AbAction a = CurrentGalleryAction();
            if (a == null) return;
            // Rating during playback reads the partial result and stops the test, so the row
            // records what had happened up to then.
            if (galleryPlaying)
            {
                ReadGalleryResult();
                StopTest(false);
                galleryPlaying = false;
            }
            // Keyed by name, so a new rating replaces any earlier one for the same ability,
            // including ones loaded from the file.
            galleryRows[a.Name] = new GalleryRow { Name = a.Name, Category = a.Category ?? "",
                Rating = GalleryRatings[rating], Hits = galleryHits, Damage = galleryDamage,
                Errors = galleryErrorsSeen, Note = galleryNote ?? "",
                When = DateTime.Now.ToString("yyyy-MM-dd HH:mm") };
            // The file is rewritten after every rating, so it is up to date after each one.
            SaveGalleryRatings();
            galleryNote = "";
            // Stepping clears the waiting flag, so the next tick plays the following ability.
            StepGallery(1);
        }

        // Moves by one, over the filtered list; past the end the next pass finishes.
        internal void StepGallery(int by)
        {
            // Any running test is stopped, and both flags are cleared so the next GalleryTick
            // calls PlayGallery at the new position.
            if (testRunning) StopTest(false);
            galleryPlaying = false;
            galleryWaiting = false;
            // The upper bound is Count, not Count - 1. Example: with Count 3 and position 2, a
            // skip gives 3, which GalleryTick turns into finishing, while BACK at 0 stays at 0.
            galleryPos = Mathf.Clamp(galleryPos + by, 0, galleryOrder.Count);
        }

        // Plays the current ability again without moving.
        internal void ReplayGallery()
        {
            // A zero step keeps the position but clears the flags, so the next tick plays the same
            // ability again.
            StepGallery(0);
        }

        internal void FinishGallery(string why)
        {
            // The guard makes repeated calls, such as from CLOSE and then a tick, do nothing.
            if (!galleryRunning) return;
            galleryRunning = false;
            galleryPlaying = false;
            galleryWaiting = false;
            if (testRunning) StopTest(false);
            // Slow motion and the host's powers are set back from the values held in
            // gallerySlowMoBefore and galleryPowersBefore.
            slowMo = gallerySlowMoBefore;
            RestorePowers(galleryHost, galleryPowersBefore);
            SaveGalleryRatings();
            int bad = 0;
            // Every stored row whose rating is not exactly "great" counts as bad, including rows
            // from earlier sessions and other categories.
            foreach (GalleryRow r in galleryRows.Values) if (r.Rating != "great") bad++;
            MC_Debug.Crumb("gallery", "ability gallery " + why);
            MCCreator._instance.Message_OK("Ability gallery " + why + ". "
                + galleryRows.Count + " of " + MC_AbilityCatalog.Actions.Length + " rated, " + bad
                + " marked bad.\n\nRatings: " + GalleryPath);
        }

        // Ratings accumulate across sessions and key on the ability NAME, so
        // re-running resumes instead of starting over.
        internal void LoadGalleryRatings()
        {
            // The rows are cleared first, so a missing or unreadable file leaves an empty set.
            galleryRows.Clear();
            try
            {
                if (!File.Exists(GalleryPath)) return;
                foreach (string line in File.ReadAllLines(GalleryPath))
                {
                    string[] f = line.Split('\t');
                    // The header line and lines with fewer than 8 fields are skipped, and fields
                    // past the eighth are ignored. A name seen twice keeps its last line.
                    if (f.Length < 8 || f[0] == "name") continue;
                    GalleryRow r = new GalleryRow { Name = f[0], Category = f[1], Rating = f[2], Note = f[6], When = f[7] };
                    // A number that fails to parse leaves the field at 0. Damage is parsed with
                    // the invariant culture, matching how it is written.
                    int.TryParse(f[3], out r.Hits);
                    float.TryParse(f[4], NumberStyles.Float,
                        CultureInfo.InvariantCulture, out r.Damage);
                    int.TryParse(f[5], out r.Errors);
                    galleryRows[r.Name] = r;
                }
            }
            catch (Exception e) { Debug.LogWarning("UC++ : gallery ratings couldn't be read: " + e.Message); }
        }

        internal void SaveGalleryRatings()
        {
            System.Text.StringBuilder t = new System.Text.StringBuilder();
            t.AppendLine("name\tcategory\trating\thits\tdamage\terrors\tnote\twhen");
            // Rows are written in catalogue order and only for abilities still in the catalogue,
            // so stored names missing from it are left out of the file.
            foreach (AbAction a in MC_AbilityCatalog.Actions)
            {
                GalleryRow r;
                if (a != null && galleryRows.TryGetValue(a.Name, out r))
                    t.AppendLine(string.Join("\t", new[] { r.Name, r.Category, r.Rating,
                        r.Hits.ToString(), r.Damage.ToString("0", CultureInfo.InvariantCulture),
                        r.Errors.ToString(), Clean(r.Note), r.When }));
            }
            try
            {
                Directory.CreateDirectory(MC_Debug.Folder);
                File.WriteAllText(GalleryPath, t.ToString());
            }
            catch (Exception e) { Debug.LogWarning("UC++ : gallery ratings couldn't be saved: " + e.Message); }
        }

        private static string Clean(string s)
        {
            // Null becomes "", and tab, newline and carriage return each become a space.
            return (s ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
        }

        internal void DrawGallery(float width)
        {
            if (!galleryRunning)
            {
                // Clearing the focus flag keeps it from staying true after the panel stops being
                // drawn.
                galleryNoteFocused = false;
                return;
            }
            Rect r = new Rect(width * 0.5f - 500f, 844f, 1000f, 214f);
            Block(r);
            GUI.Box(r, GUIContent.none, uiBox);
            GUI.Box(r, GUIContent.none, uiBox);
            float inX = r.x + 18f, y = r.y + 10f;
            AbAction a = CurrentGalleryAction();
            int total = MC_AbilityCatalog.Actions.Length;
            // The position is capped at Count, so at the end position the header reads "3 / 3"
            // rather than "4 / 3", and an empty list shows "0 / 0".
            GUI.Label(new Rect(inX, y, 700f, 34f), "ABILITY GALLERY   "
                + Mathf.Min(galleryPos + 1, galleryOrder.Count) + " / " + galleryOrder.Count
                + "   (" + galleryRows.Count + " of " + total + " rated)", uiHeader);
            // The method returns right after closing, so no further controls are drawn for a
            // gallery that has ended.
            if (MC_Pad.Button(new Rect(r.xMax - 98f, y + 2f, 80f, 30f), "CLOSE", uiSmall))
            {
                FinishGallery("closed");
                return;
            }
            y += 38f;
            GUIStyle small = uiSmallLabel();
            if (a != null)
            {
                string rated;
                GalleryRow row;
                rated = galleryRows.TryGetValue(a.Name, out row) ? ("   [rated " + row.Rating + "]") : "";
                GUI.Label(new Rect(inX, y, 960f, 24f), "<b>" + a.Name + "</b>   "
                    + a.Category + rated, MC_GuiCache.Derived("gallery.rich", small, st => { st.richText = true; }));
                y += 24f;
                GUI.Label(new Rect(inX, y, 960f, 22f), a.Desc ?? "", small);
                y += 24f;
                // While playing, a hint is shown. Otherwise the line shows the hit count, the
                // damage rounded to a whole number, and any error count and text in red through
                // rich text.
                string sofar =
                    galleryPlaying ? "Playing...  (rate any time; R replays)"
                    : galleryHits + " hit(s), about " + galleryDamage.ToString("0") + " damage"
                      + (galleryErrorsSeen > 0
                          ? "   <color=#ff6060>" + galleryErrorsSeen + " error(s): " + galleryErrorText + "</color>"
                          : "");
                GUI.Label(new Rect(inX, y, 960f, 22f), sofar, MC_GuiCache.Derived("gallery.rich", small, st => { st.richText = true; }));
            }
            y += 30f;
            float ax = inX;
            string[] names = { "1  GREAT", "2  LOOKS BAD", "3  WORKS BAD", "4  BOTH BAD" };
            // The button index is the rating index passed to RateGallery.
            for (int i = 0; i < names.Length; i++)
            {
                if (MC_Pad.Button(new Rect(ax, y, 140f, 32f), names[i], uiSmall)) RateGallery(i);
                ax += 146f;
            }
            ax += CardGap;
            if (MC_Pad.Button(new Rect(ax, y, 100f, 32f), "R  REPLAY", uiSmall)) ReplayGallery();
            ax += 106f;
            if (MC_Pad.Button(new Rect(ax, y, 90f, 32f), "B  BACK", uiSmall)) StepGallery(-1);
            ax += 96f;
            if (MC_Pad.Button(new Rect(ax, y, 90f, 32f), "N  SKIP", uiSmall)) StepGallery(1);
            y += 40f;
            List<string> cats = GalleryCategories();
            // Index -1 stands for "All categories".
            int i2 = galleryCategory == null ? -1 : cats.IndexOf(galleryCategory);
            if (MC_Pad.Button(new Rect(inX, y, 30f, 28f), "<", uiSmall))
            {
                // Pressing "<" from -1 wraps to the last category. Example: with categories A, B,
                // C, it goes from all to C, then B.
                i2 = i2 <= -1 ? cats.Count - 1 : i2 - 1;
                SetGalleryFilter(i2 < 0 ? null : cats[i2], galleryUnratedOnly);
            }
            GUI.Label(new Rect(inX + 36f, y + 2f, 190f, 26f), galleryCategory ?? "All categories", small);
            if (MC_Pad.Button(new Rect(inX + 230f, y, 30f, 28f), ">", uiSmall))
            {
                // Pressing ">" from the last category wraps to -1, which means all categories
                // again.
                i2 = i2 >= cats.Count - 1 ? -1 : i2 + 1;
                SetGalleryFilter(i2 < 0 ? null : cats[i2], galleryUnratedOnly);
            }
            if (MC_Pad.Button(new Rect(inX + 270f, y, 150f, 28f), galleryUnratedOnly ? "UNRATED ONLY" : "ALL ABILITIES", uiSmall))
                SetGalleryFilter(galleryCategory, !galleryUnratedOnly);
            GUI.Label(new Rect(inX + 436f, y + 2f, 50f, 26f), "Note:", small);
            GUI.SetNextControlName("galleryNote");
            // The note is limited to 200 characters and stays in place until a rating clears it.
            galleryNote = GUI.TextField(new Rect(inX + 486f, y, 476f, 28f), galleryNote ?? "", 200, uiField);
            // Focus is read right after the field is drawn, in the same pass.
            galleryNoteFocused = GUI.GetNameOfFocusedControl() == "galleryNote";
        }

        internal void SetGalleryFilter(string category, bool unratedOnly)
        {
            // Changing a filter stops any test, rebuilds the order and restarts at position 0. The
            // cleared flags let the next tick play the first ability of the new list.
            if (testRunning) StopTest(false);
            galleryCategory = category;
            galleryUnratedOnly = unratedOnly;
            BuildGalleryOrder();
            galleryPos = 0;
            galleryPlaying = false;
            galleryWaiting = false;
        }
#endregion
#region FirstRunGuide
        // Paged modal shown once on the first start; a flag file in the save folder
        // records that it was seen.
        internal static string GuideFlag
        {
            // The flag file sits in MCInit's save folder.
            get { return Path.Combine(MCInit._instance.Path_SaveFiles, "guide_seen.dat"); }
        }

        /// <summary>
        /// A guidePage of 0 or more means the guide is open, and -1 means closed.
        /// </summary>
        internal void OpenGuide() { guidePage = 0; }

        internal void CheckGuide()
        {
            // The check runs only once for the life of this component.
            if (guideChecked) return;
            guideChecked = true;
            try
            {
                if (!File.Exists(GuideFlag))
                {
                    // The guide is opened before the flag is written, so it still shows this time
                    // even if writing the file fails.
                    guidePage = 0;
                    File.WriteAllText(GuideFlag, "The UC++ first-run guide was shown on "
                        + DateTime.Now.ToString("yyyy-MM-dd HH:mm")
                        + ". Delete this file to see it again on the next start (or press GUIDE).");
                }
            }
            catch (Exception) { }
        }

        internal bool DrawGuide(float width)
        {
            // Returns false when nothing is drawn and true when the guide took this pass.
            if (guidePage < 0) return false;
            // Clamping keeps the page index valid for GuidePages whatever value was set earlier.
            guidePage = Mathf.Clamp(guidePage, 0, GuidePages.Length - 1);
            // Over EVERYTHING, including the reference card and the bars.
            MC_Pad.Layer(3);
            const float w = 900f, h = 560f;
            float screenH = 1080f;
            // The window is centred on the given width and a 1080 height.
            Rect r = new Rect((width - w) / 2f, (screenH - h) / 2f, w, h);
            Block(new Rect(0f, 0f, width, screenH));   // nothing behind it may take a click
            GUI.Box(r, GUIContent.none, uiBox);
            GUI.Box(r, GUIContent.none, uiBox);
            // Each page is a pair: element 0 is the title and element 1 is the body text.
            string[] page = GuidePages[guidePage];
            GUI.Label(new Rect(r.x + 24f, r.y + 16f, w - 200f, 40f), page[0], uiHeader);
            GUI.Label(new Rect(r.xMax - 160f, r.y + 22f, 140f, 30f),
                (guidePage + 1) + " / " + GuidePages.Length, uiSmallLabel());
            GUIStyle body = MC_GuiCache.Derived("guide.body", uiValue, c => {
                c.wordWrap = true;
                c.alignment = TextAnchor.UpperLeft;
            });
            GUI.Label(new Rect(r.x + 24f, r.y + 70f, w - 48f, h - 140f), page[1], body);
            float by = r.yMax - 58f;
            // BACK appears only from the second page on.
            if (guidePage > 0 && MC_Pad.Button(new Rect(r.x + 24f, by, 140f, 40f), "BACK", uiButton))
                guidePage--;
            if (MC_Pad.Button(new Rect(r.xMax - 324f, by, 140f, 40f), "CLOSE", uiButton))
            { guidePage = -1; return true; }
            bool last = guidePage == GuidePages.Length - 1;
            // On the last page, this button reads DONE and closes the guide instead of moving on.
            if (MC_Pad.Button(new Rect(r.xMax - 164f, by, 140f, 40f), last ? "DONE" : "NEXT", uiButton))
                guidePage = last ? -1 : guidePage + 1;
            return true;
        }
#endregion
#region ParameterBrowser
        internal bool OpenBrowser(string[] options, int current, string paramName)
        {
            // obModel is cleared first, so every false return leaves no browser model in place.
            obModel = null;
            if (options.Length < 5) return false;   // small enums keep their toggle button
            try
            {
                string[] series, pinSeries, desc2, codes;
                // OptionMore may return null for any of its lists. A list whose length does not
                // match the options is then discarded.
                MC_AbilityEd.OptionMore(paramName, out series, out pinSeries, out desc2, out codes);
                // a list whose length does not match the options is dropped
                if (series != null && series.Length != options.Length) series = null;
                if (pinSeries != null && pinSeries.Length != options.Length) pinSeries = null;
                if (desc2 != null && desc2.Length != options.Length) desc2 = null;
                // plain enum-like lists have no separate series: the option title
                // stands in for one
                if (optionCats == null && series == null)
                {
                    series = new string[options.Length];
                    for (int i = 0; i < options.Length; i++)
                        series[i] = options[i] == "None" || options[i] == "(none)" || options[i] == ""
                            ? "" : (optionTitle ?? "Options");
                }
                MC_OptionBrowserModel m = MC_OptionBrowserModel.Build(options, optionCats,
                    optionDescs, series, pinSeries, desc2, current,
                    CatRank, OptionChips(), codes);
                UseBrowserModel(m, current);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : option browser could not be built, using the plain list: " + e.Message);
                obModel = null;
                return false;
            }
        }

        internal void UseBrowserModel(MC_OptionBrowserModel m, int current)
        {
            // HomeOf sets the view and group to the ones where the current option lives.
            m.HomeOf(current, out obView, out obGroup);
            // The current option is selected unless it belongs to no series.
            obSelected = current >= 0 && current < m.Names.Length
                && m.SeriesOf[current].Length > 0 ? current : -1;
            obScrollToSelected = obSelected >= 0;
            obSideScroll = Vector2.zero;
            obSideToActive = true;
            obGridScroll = Vector2.zero;
            // Clearing the cache key forces BrowserMatches to filter the new model. The clip cache
            // holds indices from the previous model, so it is cleared too.
            obCacheKey = null;
            obCache = null;
            obClipped.Clear();
            // The model is assigned last, after every view field is ready.
            obModel = m;
        }

        private static bool UvBox(Sprite s, out Rect box)
        {
            // The extremes start inverted (min at 1, max at 0) so the first UV point sets them.
            box = default(Rect);
            try
            {
                Vector2[] uv = s.uv;
                if (uv == null || uv.Length == 0) return false;
                float x0 = 1f, y0 = 1f, x1 = 0f, y1 = 0f;
                foreach (Vector2 p in uv)
                {
                    x0 = Mathf.Min(x0, p.x); y0 = Mathf.Min(y0, p.y);
                    x1 = Mathf.Max(x1, p.x); y1 = Mathf.Max(y1, p.y);
                }
                Texture tex = s.texture;
                // UV bounds are turned into texture pixels. Example: u from 0.25 to 0.5 on a
                // 256-wide texture gives x 64 and width 64.
                box = new Rect(x0 * tex.width, y0 * tex.height, (x1 - x0) * tex.width, (y1 - y0) * tex.height);
                // A box of 1 px or less in either direction, or any exception, counts as no usable
                // box.
                return box.width > 1f && box.height > 1f;
            }
            catch (Exception) { return false; }
        }

        // Draws only the sprite's own part of its texture (textureRect, or the box
        // around its UVs when that is unavailable), letterboxed and centred in the
        // rect over a plain board.
        private void DrawIcon(Rect r, int i)
        {
            // obIcon maps an option index to its sprite. An exception from it is treated as no
            // sprite.
            if (obIcon == null || Event.current.type != EventType.Repaint) return;
            Sprite s = null;
            try { s = obIcon(i); } catch (Exception) { }
            // The board is drawn before the sprite check, so slots without an icon still show it.
            Fill(r, new Color(0f, 0f, 0f, 0.22f));
            if (s == null || s.texture == null) return;
            Rect box;
            // When textureRect throws, the box around the sprite's UVs is used. If that also
            // fails, only the board stays.
            try { box = s.textureRect; }
            catch (Exception) { if (!UvBox(s, out box)) return; }
            // The height is clamped to at least 1 so the division cannot be by zero.
            float aspect = box.width / Mathf.Max(1f, box.height);
            Rect d = r;
            // A wide sprite is fitted to the width and centred vertically; otherwise it is fitted
            // to the height and centred horizontally. Example: a 100x100 rect and a 200x100 box
            // give aspect 2, so the height is 50 at y + 25.
            if (aspect > 1f)
            {
                d.height = r.width / aspect;
                d.y = r.y + (r.height - d.height) / 2f;
            }
            else
            {
                d.width = r.height * aspect;
                d.x = r.x + (r.width - d.width) / 2f;
            }
            Texture tex = s.texture;
            // Texture coordinates are the box divided by the texture size, so only the sprite's
            // own region is sampled.
            GUI.DrawTextureWithTexCoords(d, tex, new Rect(
                box.x / tex.width, box.y / tex.height, box.width / tex.width, box.height / tex.height));
        }

        internal static string RecentKey(string title)
        {
            // The key is FavKey's result with its first seven characters (the "MC_Fav_" prefix)
            // replaced, so favourites and recents for a title share the same suffix.
            return "MC_Recent_" + FavKey(title).Substring("MC_Fav_".Length);
        }

        internal static List<string> Recent(string title)
        {
            string key = RecentKey(title);
            List<string> list;
            // The same cached list object is returned each time, and RememberRecent changes it in
            // place.
            if (recentCache.TryGetValue(key, out list)) return list;
            list = new List<string>();
            try
            {
                // The stored value is joined with newlines; empty entries and duplicates are
                // dropped on load.
                foreach (string n in PlayerPrefs.GetString(key, "").Split('\n'))
                    if (n.Length > 0 && !list.Contains(n)) list.Add(n);
            }
            catch (Exception) { }
            recentCache[key] = list;
            return list;
        }

        internal static void RememberRecent(string title, string name)
        {
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(name)) return;
            List<string> list = Recent(title);
            // The name moves to the front. Example: [a, b, c] with b gives [b, a, c], then entries
            // past RecentMax are cut.
            list.Remove(name);
            list.Insert(0, name);
            if (list.Count > RecentMax) list.RemoveRange(RecentMax, list.Count - RecentMax);
            // Bumping recentVersion changes BrowserMatches' cache key, so the recent view and its
            // count refresh.
            recentVersion++;
            try { PlayerPrefs.SetString(RecentKey(title), string.Join("\n", list.ToArray())); PlayerPrefs.Save(); }
            catch (Exception) { }
        }
#endregion
    }
}
