/*
 * Builds a searchable index over options given as parallel arrays of names, categories,
 * descriptions, series, groups and details, then answers browser queries against it. Build works
 * out each option's series and group, strips markup, pulls out #tags, folds a lower-case search
 * string, and tallies series and their groups in first-seen order. It then sorts the series by an
 * authored order, then by rank, then by first appearance. Filter, HomeOf and Where all read the
 * arrays and the sorted SeriesList that Build fills, so Build must run first. Retired options join
 * no series and are hidden unless they are the current one.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GarneNo
{
    public sealed class MC_OptionBrowserModel
    {
        public const string Retired = "Retired";
        /// <summary>
        /// Filter checks these view keys before it treats a view as a series name; the leading \x01
        /// sets them apart from ordinary names.
        /// </summary>
        public const string ViewFavourites = "\x01" + "fav";
        public const string ViewRecent = "\x01" + "recent";
        public const string ViewAll = "\x01" + "all";
        public const string ViewOther = "\x01" + "other";

        /// <summary>
        /// Groups and GroupCounts are parallel lists. Count covers every option in the series,
        /// including those with no group.
        /// </summary>
        public sealed class Series
        {
            public string Name;
            public int Count;
            public List<string> Groups = new List<string>();
            public List<int> GroupCounts = new List<int>();
        }
        public readonly List<Series> SeriesList = new List<Series>();
        /// <summary>
        /// Indices of options that are not retired and have an empty series.
        /// </summary>
        public readonly List<int> Loose = new List<int>();

        public string[] Names;
        public string[] SeriesOf;
        public string[] GroupOf;
        public string[] Text;
        public string[][] Tags;
        public string[] Detail;
        /// <summary>
        /// This option stays visible even when retired; -1 means there is none.
        /// </summary>
        public int Current = -1;

        /// <summary>
        /// One lower-case string per option, searched by Filter with ordinal substring matching.
        /// </summary>
        private string[] hay;
        /// <summary>
        /// Matches only tags that start with a lower-case letter, and stops at the first space or
        /// other character outside the set.
        /// </summary>
        private static readonly Regex TagRx = new Regex(@"#([a-z][a-z0-9-]*)", RegexOptions.Compiled);
        private static readonly Regex MarkupRx = new Regex(@"<[^>]*>", RegexOptions.Compiled);

        public static MC_OptionBrowserModel Build(string[] names, string[] cats, string[] descs,
                                                   string[] series, string[] groups, string[] details,
                                                   int current, Func<string, int> rank, string[] phrases = null,
                                                   string[] order = null)
        {
            var m = new MC_OptionBrowserModel();
            int n = names.Length;
            m.Names = names; m.Current = current;
            m.SeriesOf = new string[n]; m.GroupOf = new string[n]; m.Text = new string[n];
            m.Tags = new string[n][]; m.Detail = new string[n]; m.hay = new string[n];

            var at = new Dictionary<string, Series>();
            var firstAt = new Dictionary<string, int>();
            for (int i = 0; i < n; i++)
            {
                string c = Pick(cats, i);
                // Retired as a category overrides any series. Otherwise the series falls back to
                // the category, then to "": for example, category "Tools" with no series gives
                // series "Tools".
                string s = c == Retired ? Retired : (Pick(series, i) ?? c ?? "");
                string g = s == Retired ? "" : (Pick(groups, i) ?? "");
                m.SeriesOf[i] = s; m.GroupOf[i] = g;
                string t = MarkupRx.Replace(Pick(descs, i) ?? "", "");
                // Protect multi-word tags from being split by the greedy TagRx.
                if (phrases != null)
                    foreach (string ph in phrases)
                        if (ph != null && ph.IndexOf(' ') > 0)
                            t = Regex.Replace(t, "#" + Regex.Escape(ph.TrimStart('#')), "#" + TagKey(ph), RegexOptions.IgnoreCase);
                // Tags keep their first-seen order, and repeats are dropped.
                var tags = new List<string>();
                foreach (Match mm in TagRx.Matches(t)) if (!tags.Contains(mm.Groups[1].Value)) tags.Add(mm.Groups[1].Value);
                m.Tags[i] = tags.ToArray();
                // The body text keeps what is left after the tags are removed, with whitespace
                // runs collapsed to single spaces.
                m.Text[i] = Regex.Replace(TagRx.Replace(t, ""), @"\s+", " ").Trim();
                m.Detail[i] = Pick(details, i);
                // Name, series, group and body, tags as words, folded to one case.
                m.hay[i] = (names[i] + " \n" + s + " \n" + g + " \n" + m.Text[i] + " \n" + string.Join(" ", Array.ConvertAll(m.Tags[i], x => "#" + x))).ToLowerInvariant();

                // Retired options go into neither a series nor Loose.
                if (s == Retired) continue;
                if (s.Length == 0) { m.Loose.Add(i); continue; }
                // firstAt keeps the index of a series' first option, which breaks ties in the sort
                // below.
                if (!at.TryGetValue(s, out var se)) { se = new Series { Name = s }; at[s] = se; firstAt[s] = i; m.SeriesList.Add(se); }
                se.Count++;
                if (g.Length > 0)
                {
                    int gi = se.Groups.IndexOf(g);
                    if (gi < 0) { se.Groups.Add(g); se.GroupCounts.Add(1); }
                    else se.GroupCounts[gi]++;
                }
            }
            // An authored series order (named and per-series group lists) wins before the ranking.
            var os = new Dictionary<string, int>();
            // The first position of a name wins. Entries are either series names or "Series/Group"
            // keys, and SortGroups reads the latter.
            if (order != null) for (int i = 0; i < order.Length; i++) if (order[i] != null && !os.ContainsKey(order[i])) os[order[i]] = i;
            // Series listed in order come first; unlisted ones get int.MaxValue. Next comes rank,
            // ascending, where a null rank makes every rank 0. Last comes first appearance,
            // because List.Sort is not stable.
            m.SeriesList.Sort((a, b) =>
            {
                int ka = os.TryGetValue(a.Name, out var oa) ? oa : int.MaxValue;
                int kb = os.TryGetValue(b.Name, out var ob) ? ob : int.MaxValue;
                if (ka != kb) return ka.CompareTo(kb);
                int ra = rank != null ? rank(a.Name) : 0;
                int rb = rank != null ? rank(b.Name) : 0;
                return ra == rb ? firstAt[a.Name].CompareTo(firstAt[b.Name]) : ra.CompareTo(rb);
            });
            if (os.Count > 0) foreach (var se in m.SeriesList) SortGroups(se, os);
            return m;
        }

        /// <summary>
        /// Insertion sort on each group's authored position. It is stable, so unlisted groups keep
        /// their first-seen order, and the counts move with their groups. For example, order ["A",
        /// "A/y"] with groups [x, y] gives keys [MaxValue, 1], so the result is [y, x].
        /// </summary>
        private static void SortGroups(Series se, Dictionary<string, int> os)
        {
            int n = se.Groups.Count;
            var idx = new int[n]; var key = new int[n];
            for (int i = 0; i < n; i++) { idx[i] = i; key[i] = os.TryGetValue(se.Name + "/" + se.Groups[i], out var o) ? o : int.MaxValue; }
            for (int i = 1; i < n; i++)
            {
                int t = idx[i]; int j = i - 1;
                while (j >= 0 && key[idx[j]] > key[t]) { idx[j + 1] = idx[j]; j--; }
                idx[j + 1] = t;
            }
            var ng = new List<string>(n); var cs = new List<int>(n);
            foreach (int i in idx) { ng.Add(se.Groups[i]); cs.Add(se.GroupCounts[i]); }
            se.Groups = ng; se.GroupCounts = cs;
        }

        // Show "super hero" as #super-hero: one word, lower case, the same key the catalog tags by.
        public static string TagKey(string tag) => tag?.TrimStart('#').Trim().ToLowerInvariant().Replace(' ', '-');

        private static string Pick(string[] a, int i) => a != null && i < a.Length ? a[i] : null;

        /// <summary>
        /// True when there are one or two loose options.
        /// </summary>
        public bool LooseAsButtons => Loose.Count > 0 && Loose.Count <= 2;

        public bool Hidden(int i) => SeriesOf[i] == Retired && i != Current;

        /// <summary>
        /// A non-empty search overrides the view and the group: every word must appear in the
        /// option's haystack. The tag filter always applies, and hidden options are always skipped.
        /// </summary>
        public List<int> Filter(string view, string group, string search, string tag, ICollection<string> favourites, IList<string> recent)
        {
            var o = new List<int>();
            string[] need = (search ?? "").Trim().ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            bool searching = need.Length > 0;

            // Without a search, the Recent view keeps the order of the recent list, skips names
            // that are unknown or repeated, and returns before the sort below.
            if (!searching && view == ViewRecent)
            {
                if (recent != null) foreach (var nm in recent) { int i = Array.IndexOf(Names, nm); if (i >= 0 && !Hidden(i) && TagOk(i, tag) && !o.Contains(i)) o.Add(i); }
                return o;
            }

            for (int i = 0; i < Names.Length; i++)
            {
                if (Hidden(i)) continue;
                if (!TagOk(i, tag)) continue;
                bool show;
                if (searching)
                {
                    bool all = true;
                    // For example, "Red  Car" splits into ["red", "car"]. Both must appear
                    // somewhere in the name, series, group, text or tags.
                    foreach (var w in need) if (hay[i].IndexOf(w, StringComparison.Ordinal) < 0) { all = false; break; }
                    show = all;
                }
                else switch (view)
                {
                    case ViewAll: show = true; break;
                    case ViewFavourites: show = favourites != null && favourites.Contains(Names[i]); break;
                    case ViewOther: show = SeriesOf[i].Length == 0; break;
                    default: show = SeriesOf[i] == view && (group == null || GroupOf[i] == group); break;
                }
                if (show) o.Add(i);
            }
            // Follow the authored series and group order.
            var sr = new Dictionary<string, int>();
            for (int i = 0; i < SeriesList.Count; i++) sr[SeriesList[i].Name] = i;
            o.Sort((a, b) =>
            {
                // Options whose series is not in SeriesList, the loose ones, get -1 and sort
                // first. Within a series, ungrouped options (IndexOf -1) come before grouped ones,
                // and option index breaks the remaining ties.
                int sa = sr.TryGetValue(SeriesOf[a], out var x) ? x : -1;
                int sb = sr.TryGetValue(SeriesOf[b], out var y) ? y : -1;
                if (sa != sb) return sa.CompareTo(sb);
                if (sa >= 0)
                {
                    var gl = SeriesList[sa].Groups;
                    int gx = gl.IndexOf(GroupOf[a]), gy = gl.IndexOf(GroupOf[b]);
                    if (gx != gy) return gx.CompareTo(gy);
                }
                return a.CompareTo(b);
            });
            return o;
        }

        /// <summary>
        /// The requested tag is normalised, so "#Super Hero" matches the key "super-hero".
        /// </summary>
        private bool TagOk(int i, string tag) => tag == null || Array.IndexOf(Tags[i], TagKey(tag)) >= 0;

        /// <summary>
        /// Picks the view and group that show option i. An index out of range or a retired option
        /// gets ViewAll with no group. A loose option gets ViewAll when loose options show as
        /// buttons, and ViewOther otherwise. A group is given only when its series has more than
        /// one group.
        /// </summary>
        public void HomeOf(int i, out string view, out string group)
        {
            view = ViewAll; group = null;
            if (i < 0 || i >= Names.Length || SeriesOf[i] == Retired) return;
            if (SeriesOf[i].Length == 0) { view = LooseAsButtons ? ViewAll : ViewOther; return; }
            view = SeriesOf[i];
            string sv = view;
            var se = SeriesList.Find(x => x.Name == sv);
            group = GroupOf[i].Length > 0 && se != null && se.Groups.Count > 1 ? GroupOf[i] : null;
        }

        /// <summary>
        /// Returns "Series - Group", or just the series when there is no group, or "" for a loose
        /// option.
        /// </summary>
        public string Where(int i)
        {
            string s = SeriesOf[i], g = GroupOf[i];
            if (s.Length == 0) return "";
            return g.Length > 0 ? s + " - " + g : s;
        }
    }
}
