/*
 * Draws a modal, searchable option browser and also keeps per-title favourites and handles panel
 * redraw requests. OpenOptionPicker fills the option arrays and resets the search state. After
 * that, DrawOptionBrowser runs on each GUI event: it handles Enter and Escape, draws the header
 * controls, then recomputes the matches and hands them to the sidebar, the card grid and the
 * detail pane, stopping as soon as one of them picks. Favourites come from a per-key cache backed
 * by PlayerPrefs, so the match ordering and the star buttons read the same set. Redraw requests
 * only set static flags, and LateUpdate drains them once per frame, trying a group-only redraw
 * before falling back to the whole panel.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GarneNo.Fields;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GarneNo {
    public partial class MC_EditorTools : MonoBehaviour {
        /// <summary>
        /// Keys are handled before any layout so that Enter or Escape can end the picker first.
        /// Each early return leaves the rest of the browser undrawn for that event.
        /// </summary>
        internal void DrawOptionBrowser(float width) {
            BrowserStyles();
            MC_OptionBrowserModel m = obModel;
            Event e = Event.current;
            bool enter = e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter);
            bool esc = e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape;
            List<int> matches = BrowserMatches();
            if (enter) {
                // Enter picks the selected option when it is still among the matches, or when no
                // search is active; otherwise it takes the first match. With obSelected 7 and
                // matches [3, 9] while searching, Enter picks 3. With no matches top is -1 and the
                // key is left unconsumed.
                int top = obSelected >= 0 && (matches.Contains(obSelected) || !Searching) ? obSelected : matches.Count > 0 ? matches[0] : -1;
                if (top >= 0) {
                    e.Use();
                    Pick(top);
                    return;
                }
            }
            // Escape works in two steps: while Searching, a press only clears the search text, and
            // only a press with no search active closes the picker.
            if (esc) {
                e.Use();
                if (Searching) {
                    optionSearch = "";
                } else {
                    CancelOptionPicker();
                    return;
                }
            }
            MC_Pad.Layer(3);
            MC_Pad.Back(CancelOptionPicker);
            // The blocked rect and the dim box cover the whole 1080-unit-tall canvas behind the
            // panel.
            Block(new Rect(0f, 0f, width, 1080f));
            GUI.Box(new Rect(0f, 0f, width, 1080f), GUIContent.none, uiDim());
            // The panel is at most 1760 wide, keeps at least a 30-unit margin on each side, is
            // 1000 tall and is centred. At width 1920 it spans x 80 to 1840 and y 40 to 1040.
            float w = Mathf.Min(1760f, width - 60f);
            float h = 1000f;
            Rect r = new Rect((width - w) / 2f, (1080f - h) / 2f, w, h);
            Block(r);
            GUI.Box(r, GUIContent.none, uiBox);
            float left = r.x + 24f;
            float right = r.xMax - 24f;
            GUI.Label(new Rect(left, r.y + 14f, w - 48f, 34f), optionTitle.ToUpperInvariant(), uiHeader);
            // cx is the left edge of CANCEL at the far right. searchRight starts there and moves
            // left as each extra header button is placed, so the search field gets whatever width
            // remains.
            float cx = right - 140f;
            float searchRight = cx;
            if (obClassic != null) {
                searchRight -= 198f;
                if (MC_Pad.Button(new Rect(searchRight, r.y + 56f, 190f, 40f), "CLASSIC LIST", uiButton)) {
                    // The callback is copied before CloseOptionPicker so it is still at hand after
                    // the picker state is reset, and is then invoked.
                    Action classic = obClassic;
                    CloseOptionPicker();
                    classic();
                    return;
                }
            }
            if (m.LooseAsButtons) {
                // Loose options are placed right to left, each one moving searchRight by its width
                // plus an 8-unit gap, so walking the list in reverse leaves them in list order
                // from left to right. Each button is at least 120 wide, or its caption width plus
                // 24.
                for (int i = m.Loose.Count - 1; i >= 0; i--) {
                    int ci = m.Loose[i];
                    string cap = MC_UIField.CaptionOf(m.Names[ci]).ToUpperInvariant();
                    float bw = Mathf.Max(120f, uiButton.CalcSize(new GUIContent(cap)).x + 24f);
                    searchRight -= bw + 8f;
                    if (ci == optionCurrent) {
                        MC_Pad.NextPrefer();
                    }
                    if (MC_Pad.Button(new Rect(searchRight, r.y + 56f, bw, 40f), cap, ci == optionCurrent ? uiButtonActive : uiButton)) {
                        Pick(ci);
                        return;
                    }
                }
            }
            GUI.SetNextControlName("MC_OptionSearch");
            // A null search is passed as empty so the text field never receives null.
            optionSearch = GUI.TextField(new Rect(left, r.y + 56f, searchRight - CardGap - left, 40f), optionSearch ?? "", uiField);
            // optionFocus is a one-shot flag set when the picker opens. Focusing by name depends
            // on the control name set just before the field.
            if (optionFocus) {
                GUI.FocusControl("MC_OptionSearch");
                optionFocus = false;
            }
            // The placeholder shows only while the field is empty and unfocused, so it disappears
            // once the user clicks in to type.
            if (string.IsNullOrEmpty(optionSearch) && GUI.GetNameOfFocusedControl() != "MC_OptionSearch") {
                GUI.Label(new Rect(left + 8f, r.y + 56f, 500f, 40f), obIcon != null || obClassic != null ? "Search everything..." : "Search every series...", uiSmallLabel());
            }
            if (MC_Pad.Button(new Rect(cx, r.y + 56f, 140f, 40f), "CANCEL", uiButton)) {
                CancelOptionPicker();
                return;
            }
            float chipsY = r.y + 56f + 48f;
            string[] chips = OptionChips();
            if (chips != null) {
                // The row is split into equal cells, one for "all" plus one per chip. With w 1760
                // and 7 chips each cell is 1712 / 8 = 214 wide, and each button is drawn 4
                // narrower to leave a gap.
                float cw = (w - 48f) / (chips.Length + 1);
                if (MC_Pad.Button(new Rect(left, chipsY, cw - 4f, 30f), "all", optionTag == null ? uiButtonActive : uiButton)) {
                    optionTag = null;
                    obGridScroll = Vector2.zero;
                }
                for (int i2 = 0; i2 < chips.Length; i2++) {
                    string tag = chips[i2];
                    // Chip labels drop the tag's first character. Clicking the active chip again
                    // clears the filter, and any change resets the grid scroll.
                    if (MC_Pad.Button(new Rect(left + (i2 + 1) * cw, chipsY, cw - 4f, 30f), tag.Substring(1), optionTag == tag ? uiButtonActive : uiButton)) {
                        optionTag = optionTag == tag ? null : tag;
                        obGridScroll = Vector2.zero;
                    }
                }
                chipsY += 38f;
            }
            // Matches are recomputed here because a chip click above may have changed optionTag,
            // and again after the sidebar, since a view switch can change the result.
            matches = BrowserMatches();
            Rect side = new Rect(left, chipsY, SideW, r.yMax - 16f - chipsY);
            if (DrawBrowserSidebar(side)) {
                matches = BrowserMatches();
            }
            float contentX = side.xMax + 16f;
            float contentW = right - contentX;
            string scope = Searching ? "matches for \"" + optionSearch.Trim() + "\"" : "in " + ViewLabel();
            GUI.Label(new Rect(contentX, chipsY, contentW, 26f), matches.Count + " " + scope + "  -  click shows it below, double-click or CHOOSE picks it, the star keeps it in Favourites", uiSmallLabel());
            // The grid gets the height left between the caption line and the fixed-height detail
            // pane, with CardGap between them.
            Rect view = new Rect(contentX, chipsY + 30f, contentW, r.yMax - 16f - DetailH - CardGap - (chipsY + 30f));
            // A true result means a card was picked, so the detail pane is not drawn for this
            // event.
            if (DrawBrowserGrid(view, matches)) {
                return;
            }
            DrawBrowserDetail(new Rect(contentX, view.yMax + CardGap, contentW, DetailH));
        }
        /// <summary>
        /// Builds the sidebar rows and draws them in a scroll view. Returns true when a row click
        /// switched the view, so the caller knows to recompute its matches.
        /// </summary>
        private bool DrawBrowserSidebar(Rect area) {
            MC_OptionBrowserModel m = obModel;
            Fill(area, new Color(0f, 0f, 0f, 0.18f));
            bool searching = Searching;
            List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
            entries.Add(new KeyValuePair<string, string>("\u0001fav", null));
            entries.Add(new KeyValuePair<string, string>("\u0001recent", null));
            entries.Add(new KeyValuePair<string, string>("\u0001all", null));
            foreach (MC_OptionBrowserModel.Series s in m.SeriesList) {
                entries.Add(new KeyValuePair<string, string>(s.Name, null));
                // Group sub-rows are listed only under the series currently shown, and only when
                // it has more than one group.
                if (s.Name == obView && s.Groups.Count > 1) {
                    foreach (string g in s.Groups) {
                        entries.Add(new KeyValuePair<string, string>(s.Name, g));
                    }
                }
            }
            // The Other row appears only when loose options are not already shown as header
            // buttons.
            if (m.Loose.Count > 0 && !m.LooseAsButtons) {
                entries.Add(new KeyValuePair<string, string>("\u0001other", null));
            }
            // Header rows are 40 tall and group rows 34. The scroll-target loop and the drawing
            // loop below use the same heights and must stay in step with this sum.
            float contentH = 0f;
            foreach (KeyValuePair<string, string> entry in entries) {
                contentH += entry.Value != null ? 34f : 40f;
            }
            Rect view = new Rect(area.x + 4f, area.y + 4f, area.width - 8f, area.height - 8f);
            // A one-shot request to bring the active row into view, with its top about 40% down
            // the visible area. For a row at y 800 in a 500-tall view the scroll becomes 600, and
            // rows near the top clamp to 0.
            if (obSideToActive) {
                obSideToActive = false;
                float y = 0f;
                foreach (KeyValuePair<string, string> entry in entries) {
                    if (entry.Key == obView && entry.Value == obGroup) {
                        obSideScroll = new Vector2(0f, Mathf.Max(0f, y - view.height * 0.4f));
                        break;
                    }
                    y += entry.Value != null ? 34f : 40f;
                }
            }
            obSideScroll = MC_Pad.BeginScroll(view, obSideScroll, new Rect(0f, 0f, view.width - ToolGroupGap, contentH));
            float cy = 0f;
            bool switched = false;
            for (int k = 0; k < entries.Count; k++) {
                string view2 = entries[k].Key;
                string group = entries[k].Value;
                bool sub = group != null;
                float rh = sub ? 34f : 40f;
                // While searching no row is highlighted, because the grid then shows search
                // results rather than the selected view.
                bool on = !searching && view2 == obView && group == obGroup;
                string label;
                int count;
                switch (view2) {
                case "\u0001fav":
                    label = "Favourites";
                    count = obFavCount;
                    break;
                case "\u0001recent":
                    label = "Recent";
                    count = obRecentCount;
                    break;
                case "\u0001all":
                    label = "All";
                    // All shows no count; a count of -1 suppresses the number below.
                    count = -1;
                    break;
                case "\u0001other":
                    label = "Other";
                    count = m.Loose.Count;
                    break;
                default:
                    MC_OptionBrowserModel.Series s = m.SeriesList.Find(x => x.Name == view2);
                    if (sub) {
                        label = group;
                        // A group with no entry in GroupCounts shows 0 instead of failing on the
                        // index.
                        int gi = s.Groups.IndexOf(group);
                        count = gi >= 0 && gi < s.GroupCounts.Count ? s.GroupCounts[gi] : 0;
                    } else {
                        label = view2;
                        count = s.Count;
                    }
                    break;
                }
                Rect row = new Rect(0f, cy, view.width - 22f, rh - 4f);
                GUIStyle st = sub ? (on ? obSideSubOn : obSideSub) : (on ? obSideOn : obSide);
                if (on) {
                    MC_Pad.NextPrefer();
                }
                if (MC_Pad.Button(row, label, st)) {
                    ShowView(view2, group);
                    switched = true;
                }
                if (count >= 0) {
                    // The count is drawn right-aligned over the same row with a derived style,
                    // cached for each sub/on combination. Its backgrounds are removed so only the
                    // number appears over the button.
                    GUIStyle cs = MC_GuiCache.Derived("browser.count" + (sub ? ".sub" : "") + (on ? ".on" : ""), st, delegate(GUIStyle so) {
                        so.alignment = TextAnchor.MiddleRight;
                        so.normal.background = null;
                        so.hover.background = null;
                        so.fontSize = 15;
                    });
                    GUI.Label(row, count.ToString(), cs);
                }
                cy += rh;
            }
            MC_Pad.EndScroll();
            return switched;
        }
        /// <summary>
        /// Lays the matches out as a grid of fixed-height cards and draws only the rows near the
        /// scroll position. Returns true once a card is picked.
        /// </summary>
        private bool DrawBrowserGrid(Rect view, List<int> matches) {
            MC_OptionBrowserModel m = obModel;
            Event e = Event.current;
            float innerW = view.width - 22f;
            // Columns aim at 310 units each including the gap, with at least one column. If innerW
            // + CardGap is 950, cols is 3, and rows is rounded up, so 7 matches need 3 rows.
            int cols = Mathf.Max(1, (int) ((innerW + CardGap) / 310f));
            float cellW = (innerW - CardGap * (cols - 1)) / cols;
            int rows = (matches.Count + cols - 1) / cols;
            float rowH = 126f;
            // A one-shot scroll that puts the selected card's row about 35% down the view. It is
            // skipped when the selection is not among the matches.
            if (obScrollToSelected) {
                obScrollToSelected = false;
                int idx = matches.IndexOf(obSelected);
                if (idx >= 0) {
                    obGridScroll = new Vector2(0f, Mathf.Max(0f, (idx / cols) * rowH - view.height * 0.35f));
                }
            }
            if (matches.Count == 0) {
                GUI.Label(new Rect(view.x, view.y + ToolGroupGap, view.width, 30f), Searching ? "Nothing matches that search." : "Nothing here yet.", uiSmallLabel());
                return false;
            }
            obGridScroll = MC_Pad.BeginScroll(view, obGridScroll, new Rect(0f, 0f, innerW, rows * rowH));
            // Rows are drawn from one above the first visible row to three past the visible row
            // count. At scroll 500 with a 600-tall view, firstRow is 2 and lastRow is 9, capped at
            // rows.
            int firstRow = Mathf.Max(0, (int) (obGridScroll.y / rowH) - 1);
            int lastRow = Mathf.Min(rows, firstRow + (int) (view.height / rowH) + 3);
            // Flat views show where each option comes from. A series view without a group shows
            // the group name instead, and inside a group nothing is shown, unless the option is in
            // use.
            bool flatGrid = Searching || obView == "\u0001all" || obView == "\u0001fav" || obView == "\u0001recent";
            bool showWhere = !flatGrid && obGroup == null;
            Vector2 mouse = e.mousePosition;
            for (int row = firstRow; row < lastRow; row++) {
                for (int col = 0; col < cols; col++) {
                    int vi = row * cols + col;
                    if (vi >= matches.Count) {
                        break;
                    }
                    int ci = matches[vi];
                    Rect r = new Rect(col * (cellW + CardGap), row * rowH, cellW, CardH);
                    bool sel = ci == obSelected;
                    bool current = ci == optionCurrent;
                    Color fill = current ? new Color(0.34f, 0.33f, 0.16f, 0.98f) : new Color(0.25f, 0.25f, 0.25f, 0.98f);
                    // Hover brightens the fill by adding ArenaSlowFrame to each colour channel,
                    // keeping the alpha.
                    if (r.Contains(mouse)) {
                        fill = new Color(fill.r + ArenaSlowFrame, fill.g + ArenaSlowFrame, fill.b + ArenaSlowFrame, fill.a);
                    }
                    Fill(r, fill);
                    Fill(new Rect(r.x, r.y, 5f, r.height), SeriesTint(m.SeriesOf[ci]));
                    if (sel) {
                        Frame(r, new Color(0.98f, 0.9f, 0.3f, 1f), 3f);
                    }
                    float textX = r.x + 16f;
                    if (obIcon != null) {
                        float box = ArenaRealLimit;
                        DrawIcon(new Rect(r.x + 12f, r.y + 8f, box, box), ci);
                        textX = r.x + 12f + box + 12f;
                    }
                    float textW = r.xMax - textX - 58f;
                    GUI.Label(new Rect(textX, r.y + 8f, textW, 26f), MC_UIField.CaptionOf(m.Names[ci]), obName);
                    float badgeX = Badges(textX, r.y + 38f, r.xMax - 12f, m.Tags[ci], 3);
                    string where = current ? "IN USE" : flatGrid ? m.Where(ci) : showWhere ? m.GroupOf[ci] : "";
                    // The location label is drawn only if the badges leave at least 40 units
                    // before the card's right edge.
                    if (!string.IsNullOrEmpty(where) && badgeX < r.xMax - 40f) {
                        GUI.Label(new Rect(badgeX + 4f, r.y + 38f, r.xMax - 12f - badgeX - 4f, ToolGroupGap), where, obWhere);
                    }
                    GUI.Label(new Rect(textX, r.y + 64f, r.xMax - 12f - textX, 48f), Clipped(ci, r.xMax - 12f - textX), obText);
                    // A star click toggles the favourite and skips the card's own button, so
                    // starring neither selects nor picks the card.
                    if (StarButton(new Rect(r.x, r.y + 4f, r.width - 2f, 36f), ci)) {
                        continue;
                    }
                    if (sel) {
                        MC_Pad.NextPrefer();
                    }
                    // The full-card button is invisible. A click on an already selected card picks
                    // it when the activation was not a mouse-up, or when it came within 0.45
                    // seconds of the last click. obClickTime is updated on every click, so a first
                    // click only selects.
                    bool mouseNow = e.type == EventType.MouseUp;
                    if (MC_Pad.Button(r, GUIContent.none, GUIStyle.none)) {
                        float now = Time.realtimeSinceStartup;
                        bool reActivate = sel && (!mouseNow || now - obClickTime < 0.45f);
                        obSelected = ci;
                        obClickTime = now;
                        if (reActivate) {
                            // EndScroll is called before returning so the scroll view begun above
                            // stays balanced.
                            MC_Pad.EndScroll();
                            Pick(ci);
                            return true;
                        }
                    }
                }
            }
            MC_Pad.EndScroll();
            return false;
        }
        /// <summary>
        /// Shows the selected option's caption, tags, location, text and stats, with the star and
        /// the CHOOSE button on the right. A selection out of range shows a hint instead.
        /// </summary>
        private void DrawBrowserDetail(Rect area) {
            MC_OptionBrowserModel m = obModel;
            Fill(area, new Color(0.18f, 0.18f, 0.18f, 0.98f));
            int i = obSelected;
            if (i < 0 || i >= m.Names.Length) {
                GUI.Label(new Rect(area.x + ToolGroupGap, area.y + ToolGroupGap, area.width - 40f, 30f), "Click a card to see it here. Double-click a card, or CHOOSE here, to pick it.", uiSmallLabel());
                return;
            }
            Fill(new Rect(area.x, area.y, 6f, area.height), SeriesTint(m.SeriesOf[i]));
            float textX = area.x + 22f;
            if (obIcon != null) {
                float box = area.height - 24f;
                DrawIcon(new Rect(textX, area.y + 12f, box, box), i);
                textX += box + 18f;
            }
            float chosenW = 220f;
            float textW = area.xMax - textX - chosenW - 40f;
            GUI.Label(new Rect(textX, area.y + CardGap, textW, 32f), MC_UIField.CaptionOf(m.Names[i]), uiHeader);
            string where = m.Where(i);
            // The in-use note is added after the location, or stands alone when the location is
            // empty.
            if (i == optionCurrent) {
                where = where.Length > 0 ? where + "  -  in use now" : "in use now";
            }
            float badgeEnd = Badges(textX, area.y + 46f, textX + textW, m.Tags[i], 12);
            if (where.Length > 0) {
                GUI.Label(new Rect(badgeEnd + 4f, area.y + 46f, textX + textW - badgeEnd - 4f, ToolGroupGap), where, MC_GuiCache.Derived("browser.where.left", obWhere, delegate(GUIStyle s) {
                    s.alignment = TextAnchor.MiddleLeft;
                    s.fontSize = 15;
                }));
            }
            float textTop = area.y + 74f;
            string stats = m.Detail[i];
            // A stats line is reserved at the bottom only when there are stats, and the text area
            // above shrinks by its 26-unit height.
            float statsH = string.IsNullOrEmpty(stats) ? 0f : 26f;
            GUI.Label(new Rect(textX, textTop, textW, area.yMax - CardGap - statsH - textTop), m.Text[i], obDetailText);
            if (statsH > 0f) {
                GUI.Label(new Rect(textX, area.yMax - 8f - statsH, textW, statsH), stats, obStats);
            }
            float chosenX = area.xMax - chosenW - ToolGroupGap;
            StarButton(new Rect(chosenX, area.y + 14f, chosenW + 8f, 36f), i);
            // The star button spans this label's area, so the text sits left of the star within
            // the same 228-wide row.
            GUI.Label(new Rect(chosenX, area.y + 14f, chosenW - 56f, 36f), Favourites(optionTitle).Contains(m.Names[i]) ? "In Favourites" : "Add to Favourites", uiSmallLabel());
            // Falls back to the active button style when no primary style is set.
            GUIStyle primary = uiButtonPrimary ?? uiButtonActive;
            if (MC_Pad.Button(new Rect(chosenX, area.yMax - 70f, chosenW, 56f), "CHOOSE", primary)) {
                Pick(i);
            }
        }
        /// <summary>
        /// Returns the indices into optionList that pass the retired, search and tag filters, with
        /// favourites first; this order is the display order.
        /// </summary>
        internal List<int> OptionMatches() {
            string q = (optionSearch ?? "").Trim().ToLowerInvariant();
            List<int> found = new List<int>();
            for (int i = 0; i < optionList.Length; i++) {
                // Options in the retired category are hidden unless the option is the one
                // currently in use.
                if (optionCats != null && i < optionCats.Length && optionCats[i] == RetiredCategory && i != optionCurrent) {
                    continue;
                }
                // Search text is matched case-insensitively against name, category and description
                // joined by spaces.
                string hay = optionList[i] + " " + (optionCats != null ? optionCats[i] : "") + " " + (optionDescs != null ? optionDescs[i] : "");
                if (q != "" && !hay.ToLowerInvariant().Contains(q)) {
                    continue;
                }
                // The tag filter is case-sensitive. It accepts the tag followed by a space,
                // followed by '<', or at the very end of the text, so "#fire" does not match text
                // that only contains "#fireball".
                if (optionTag != null && hay.Contains(optionTag + " ") == false && !hay.EndsWith(optionTag) && hay.Contains(optionTag + "<") == false) {
                    continue;
                }
                found.Add(i);
            }
            HashSet<string> favs = Favourites(optionTitle);
            if (optionCats != null) {
                // With categories, favourites sort first, then by category rank, then by original
                // index. The index tie-break keeps list order even though List.Sort is not stable.
                found.Sort(delegate(int a, int b) {
                    bool favA = favs.Contains(optionList[a]);
                    bool favB = favs.Contains(optionList[b]);
                    if (favA != favB) {
                        return favB.CompareTo(favA);
                    }
                    int ra = CatRank(optionCats[a]);
                    int rb = CatRank(optionCats[b]);
                    if (ra == rb) {
                        return a.CompareTo(b);
                    }
                    return ra.CompareTo(rb);
                });
            } else if (favs.Count > 0) {
                // Without categories, favourites move to the front. FindAll and RemoveAll keep the
                // relative order of both parts.
                List<int> starred = found.FindAll(i => favs.Contains(optionList[i]));
                found.RemoveAll(i => favs.Contains(optionList[i]));
                found.InsertRange(0, starred);
            }
            return found;
        }
        /// <summary>
        /// Active categories rank by their catalogue position and passive ones from 1000 up. A
        /// category found in neither list gets 999.
        /// </summary>
        private static int CatRank(string cat) {
            int a = Array.IndexOf(MC_AbilityCatalog.Categories, cat);
            if (a < 0) {
                return 1000 + Array.IndexOf(MC_AbilityEd.PassiveCats, cat);
            }
            return a;
        }
        /// <summary>
        /// Chooses the tag chips for the current options. An explicit override comes first;
        /// otherwise any "#damage" or "#reactive" description selects the chip set. Null means no
        /// chip row is drawn.
        /// </summary>
        private string[] OptionChips() {
            if (obChipsOverride != null) {
                return obChipsOverride;
            }
            if (optionDescs == null) {
                return null;
            }
            if (Array.Exists(optionDescs, (string d) => d != null && d.Contains("#damage"))) {
                return OptionTags;
            }
            if (Array.Exists(optionDescs, (string d) => d != null && d.Contains("#reactive"))) {
                // Passive chips are '#' followed by the lower-cased category name.
                return Array.ConvertAll(MC_AbilityEd.PassiveCats, (string c) => "#" + c.ToLowerInvariant());
            }
            return null;
        }
        /// <summary>
        /// Digits are removed before the key is built, so titles that differ only in numbers share
        /// one favourites list. "Slot 2 Ability" becomes "MC_Fav_Slot  Ability", keeping the
        /// doubled inner space because Trim only affects the ends.
        /// </summary>
        internal static string FavKey(string title) {
            string stem = Regex.Replace(title ?? "", "[0-9]", "");
            return "MC_Fav_" + stem.Trim();
        }
        /// <summary>
        /// The set is loaded from PlayerPrefs once per key and then cached. Callers get the cached
        /// instance itself, so changes made through it are seen everywhere.
        /// </summary>
        internal static HashSet<string> Favourites(string title) {
            string key = FavKey(title);
            HashSet<string> set;
            if (favCache.TryGetValue(key, out set)) {
                return set;
            }
            set = new HashSet<string>();
            try {
                // Favourites are stored as names separated by newlines, and empty pieces are
                // dropped. If reading fails, whatever was read so far is cached.
                foreach (string n in PlayerPrefs.GetString(key, "").Split('\n')) {
                    if (n.Length > 0) {
                        set.Add(n);
                    }
                }
            }
            catch (Exception) {
            }
            favCache[key] = set;
            return set;
        }
        internal void ToggleFavourite(int index) {
            HashSet<string> set = Favourites(optionTitle);
            string name = optionList[index];
            // Remove returns false when the name was absent, and then it is added, so membership
            // toggles in one step.
            if (!set.Remove(name)) {
                set.Add(name);
            }
            // The whole set is written back after every toggle, in HashSet enumeration order.
            favVersion++;
            try {
                PlayerPrefs.SetString(FavKey(optionTitle), string.Join("\n", new List<string>(set).ToArray()));
                PlayerPrefs.Save();
            }
            catch (Exception) {
            }
        }
        /// <summary>
        /// Draws a 44x36 star button at the right end of the row, centred vertically, and toggles
        /// the favourite on click. Returns true so callers can skip their own click handling.
        /// </summary>
        internal bool StarButton(Rect row, int index) {
            bool fav = Favourites(optionTitle).Contains(optionList[index]);
            Rect b = new Rect(row.xMax - 52f, row.y + (row.height - 36f) / 2f, 44f, 36f);
            bool clicked = MC_Pad.Button(b, GUIContent.none, fav ? uiButtonActive : uiButton);
            // The texture is drawn only on repaint, tinted gold when favourited and translucent
            // white otherwise. GUI.color is restored afterwards.
            if (Event.current.type == EventType.Repaint) {
                float box = Mathf.Min(b.width, b.height) - 8f;
                Rect r = new Rect(b.x + (b.width - box) / 2f, b.y + (b.height - box) / 2f, box, box);
                Color was = GUI.color;
                GUI.color = fav ? new Color(1f, 0.78f, 0.1f, 1f) : new Color(1f, 1f, 1f, 0.55f);
                GUI.DrawTexture(r, StarTexture(fav));
                GUI.color = was;
            }
            if (clicked) {
                ToggleFavourite(index);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each star texture is built on first use and kept in a static field.
        /// </summary>
        private static Texture2D StarTexture(bool filled) {
            if (filled) {
                if (starFilled == null) {
                    starFilled = MakeStar(true);
                }
                return starFilled;
            }
            if (starOutline == null) {
                starOutline = MakeStar(false);
            }
            return starOutline;
        }
        /// <summary>
        /// Rasterises a five-pointed star into a 64x64 white texture whose alpha is the coverage of
        /// 3x3 samples per pixel; five of nine samples inside give alpha 141. The outline version
        /// counts only samples inside the outer star and outside a copy scaled to 55%, which leaves
        /// a band.
        /// </summary>
        private static Texture2D MakeStar(bool filled) {
            Vector2[] outer = StarPoints(0.47f);
            Vector2[] inner = StarPoints(0.47f * 0.55f);
            Texture2D t = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            Color32[] pixels = new Color32[64 * 64];
            for (int y = 0; y < 64; y++) {
                for (int x = 0; x < 64; x++) {
                    int hits = 0;
                    for (int sy = 0; sy < 3; sy++) {
                        for (int sx = 0; sx < 3; sx++) {
                            // Each sample is mapped to coordinates centred on the texture, from
                            // -0.5 to just under 0.5.
                            Vector2 p = new Vector2((x + (sx + 0.5f) / 3f) / 64f - 0.5f, (y + (sy + 0.5f) / 3f) / 64f - 0.5f);
                            if (InPoly(outer, p)) {
                                if (filled || !InPoly(inner, p)) {
                                    hits++;
                                }
                            }
                        }
                    }
                    pixels[y * 64 + x] = new Color32(255, 255, 255, (byte) (hits * 255 / 9));
                }
            }
            t.SetPixels32(pixels);
            // The pixels are uploaded without mipmaps and the CPU copy is released, so the texture
            // cannot be read back afterwards.
            t.Apply(false, true);
            return t;
        }
        /// <summary>
        /// Ten vertices alternate between the outer radius and 40% of it, 36 degrees apart,
        /// starting straight up. The whole shape is shifted down by 0.02.
        /// </summary>
        private static Vector2[] StarPoints(float outerR) {
            Vector2[] p = new Vector2[10];
            for (int i = 0; i < 10; i++) {
                float a = Mathf.PI / 2f + i * Mathf.PI / 5f;
                float r = (i % 2 == 0) ? outerR : outerR * 0.4f;
                p[i] = new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r - 0.02f);
            }
            return p;
        }
        /// <summary>
        /// Even-odd test: for each edge that crosses the point's height, the result flips when the
        /// point lies left of the crossing. The division never uses zero, because a crossing edge
        /// has endpoints at different heights.
        /// </summary>
        private static bool InPoly(Vector2[] poly, Vector2 p) {
            bool inside = false;
            int j = poly.Length - 1;
            for (int i = 0; i < poly.Length; j = i++) {
                if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x) {
                    inside = !inside;
                }
            }
            return inside;
        }
        /// <summary>
        /// Requests only set static flags; LateUpdate does the redraw.
        /// </summary>
        public static void RequestPanelRedraw() {
            redrawRequested = true;
        }
        /// <summary>
        /// A null or empty name asks for the whole panel. Otherwise the group is queued once.
        /// </summary>
        public static void RequestPanelRedraw(string groupParam) {
            if (string.IsNullOrEmpty(groupParam)) {
                redrawRequested = true;
                return;
            }
            if (!groupRedraws.Contains(groupParam)) {
                groupRedraws.Add(groupParam);
            }
        }
        /// <summary>
        /// Runs per-frame upkeep first, then any queued redraw. The unit-power tick is guarded, so
        /// a failure there only logs a warning.
        /// </summary>
        internal void LateUpdate() {
            MC_PFx.ReportActivity();
            GuardPanelClicks();
            MC_Compat.RestoreUserContentSoon();
            MC_ColorExtras.Ensure();
            try {
                MC_UnitPowerStore.Tick();
            }
            catch (Exception e) {
                Debug.LogWarning("UC++ : unit powers: " + e.Message);
            }
            if (!redrawRequested && groupRedraws.Count == 0) {
                return;
            }
            // The whole-panel flag is cleared before redrawing, so a request raised during the
            // redraw stays set for the next frame.
            bool whole = redrawRequested;
            redrawRequested = false;
            double t0 = MC_LoadTiming.Now;
            string done = "whole panel";
            try {
                if (!whole) {
                    done = string.Join(", ", groupRedraws.ToArray());
                    // A false result means one of the queued groups was not found, and the whole
                    // panel is redrawn instead.
                    whole = !MC_Fields_RedrawGroups(groupRedraws);
                    if (whole) {
                        done = "whole panel (group not found: " + done + ")";
                    }
                }
                // The queue is cleared after the group attempt and also on exception, so a failing
                // group is not retried every frame.
                groupRedraws.Clear();
                if (whole) {
                    MC_Fields_Redraw();
                }
            }
            catch (Exception e) {
                groupRedraws.Clear();
                Debug.LogWarning("UC++ : panel refresh failed: " + e.Message);
            }
            MC_LoadTiming.Log("panel refresh " + done + " in " + MC_LoadTiming.Ms(t0));
            try {
                MCCreator pc = MCCreator._instance;
                // The content panel's layout is marked for rebuild after any refresh; failures
                // here are ignored.
                LayoutRebuilder.MarkLayoutForRebuild(pc.ContentPanel.GetComponent<RectTransform>());
            }
            catch (Exception) {
            }
        }
        /// <summary>
        /// Finds every named group before touching any, so one missing name redraws nothing and
        /// returns false. With no edit root it returns true without redrawing. PauseRefresh stays
        /// set during the redraw and is cleared in finally, even on exception.
        /// </summary>
        internal static bool MC_Fields_RedrawGroups(List<string> groupParams) {
            MC_FieldHolder holder = MC_FieldMaster._instance.GetEditFieldHolder();
            if (holder == null || holder.RootField == null) {
                return true;
            }
            List<MC_UIGroup> targets = new List<MC_UIGroup>();
            foreach (string p in groupParams) {
                MC_UIGroup found = FindGroup(holder.RootField, p);
                if (found == null) {
                    return false;
                }
                targets.Add(found);
            }
            MCCreatorController._instance.PauseRefresh = true;
            try {
                foreach (MC_UIGroup target in targets) {
                    target.Redraw();
                    MC_UIGroup parent = target.ParentElement as MC_UIGroup;
                    if (parent != null) {
                        // Each redrawn group is shown only if its parent group is open and the
                        // hook allows the parameter.
                        target.FieldItem.fieldObject.SetActive(parent.IsOpen && MC_Hooks.Visible(target.ParamName));
                    }
                    // Every enclosing group gets the header hook, so headers above the changed
                    // group can update.
                    for (MC_UIElement e = target.ParentElement; e != null; e = e.ParentElement) {
                        MC_UIGroup g = e as MC_UIGroup;
                        if (g != null) {
                            MC_Hooks.GroupHeader?.Invoke(g);
                        }
                    }
                }
                return true;
            }
            finally {
                MCCreatorController._instance.PauseRefresh = false;
            }
        }
        /// <summary>
        /// Depth-first search by parameter name that only descends through group elements and
        /// returns the first match.
        /// </summary>
        internal static MC_UIGroup FindGroup(MC_UIElement e, string param) {
            MC_UIGroup group = e as MC_UIGroup;
            if (group != null && group.ParamName == param) {
                return group;
            }
            if (e.ChildList == null || e.ElementType != UI_ElementType.GROUP) {
                return null;
            }
            foreach (MC_UIElement c in e.ChildList) {
                if (c.ElementType == UI_ElementType.GROUP) {
                    MC_UIGroup r = FindGroup(c, param);
                    if (r != null) {
                        return r;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Redraws the whole field tree under PauseRefresh, and does nothing when there is no edit
        /// root.
        /// </summary>
        internal static void MC_Fields_Redraw() {
            MC_FieldHolder holder = MC_FieldMaster._instance.GetEditFieldHolder();
            if (holder == null || holder.RootField == null) {
                return;
            }
            MCCreatorController._instance.PauseRefresh = true;
            try {
                holder.RootField.Redraw();
            }
            finally {
                MCCreatorController._instance.PauseRefresh = false;
            }
        }
        /// <summary>
        /// Same as the overload below, with no parameter name.
        /// </summary>
        public static void OpenOptionPicker(string title, string[] options, int current, Action<int> picked) {
            OpenOptionPicker(title, options, current, null, picked);
        }
        /// <summary>
        /// Sets up the picker state on the single host instance and opens the browser. Nothing
        /// happens if no host can be found.
        /// </summary>
        public static void OpenOptionPicker(string title, string[] options, int current, string paramName, Action<int> picked) {
            EnsureHost();
            MC_EditorTools owner = Instance;
            if (owner == null) {
                return;
            }
            MC_AbilityEd.OptionInfo(paramName, out owner.optionCats, out owner.optionDescs);
            // Category and description arrays are dropped when their length differs from options,
            // because they are read with the same index as the options.
            if (owner.optionCats != null && owner.optionCats.Length != options.Length) {
                owner.optionCats = null;
            }
            if (owner.optionDescs != null && owner.optionDescs.Length != options.Length) {
                owner.optionDescs = null;
            }
            owner.optionTitle = title;
            owner.optionList = options;
            owner.optionCurrent = current;
            owner.optionPicked = picked;
            owner.optionSearch = "";
            owner.optionTag = null;
            owner.optionScroll = Vector2.zero;
            // Scrolling to the current option is requested only when there is one.
            owner.scrollToCurrent = current >= 0;
            owner.optionFocus = true;
            owner.OpenBrowser(options, current, paramName);
            // The active EventSystem is disabled while the picker is open, and a reference to it
            // is kept in pausedEvents.
            owner.pausedEvents = EventSystem.current;
            if (owner.pausedEvents != null) {
                owner.pausedEvents.enabled = false;
            }
        }
    }
}
