/*
 * Runs a modal picker over a list of option names, plus a separate effect picker. OpenItemBrowser
 * builds a browser model, fills the shared option* and ob* fields and disables the current
 * EventSystem. DrawOptionPicker then redraws the picker each GUI pass, as a plain list, as rich
 * cards or through the browser model. The picker counts as open while optionTitle is non-null.
 * Pick and CancelOptionPicker both end it through CloseOptionPicker before running their callback,
 * so a callback that opens another picker is not closed by the first picker's cleanup.
 * DrawEffectPicker lists the database's effects by name and applies the chosen one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GarneNo.Database;

namespace GarneNo {
public partial class MC_EditorTools : MonoBehaviour
{
    // Close the option picker, keep its scroll for next time and give the paused event
    // system its input back.
    internal void CloseOptionPicker() {
        // Scroll positions are keyed by title, so each picker title keeps its own position;
        // nothing is saved when no picker is open.
        if (optionTitle != null) savedScroll[optionTitle] = optionScroll;
        optionTitle = null; optionPicked = null; optionCancelled = null;
        obIcon = null; obChipsOverride = null; obClassic = null; obModel = null;
        // Re-enables the EventSystem that OpenItemBrowser disabled and forgets it, so a second
        // close does not touch it.
        if (pausedEvents != null) { pausedEvents.enabled = true; pausedEvents = null; }
    }
    /// <summary>
    /// The callback is read before closing because CloseOptionPicker clears optionCancelled. An
    /// exception in the callback is only logged, and the picker stays closed.
    /// </summary>
    internal void CancelOptionPicker() { var cancel = optionCancelled; CloseOptionPicker(); try { if (cancel != null) cancel(); } catch (Exception e) { Debug.LogWarning("UC++ : option picker cancel failed: " + e.Message); } }
    // Open the browser for one of the item-kind options - the tile picker, or, when the
    // creator is in classic mode, the classic parent/preview picker over the same lists.
    internal static bool OpenItemBrowser(string title, string[] names, string[] descs, string[] series,
        string[] groups, string[] details, string[] order, string[] chips,
        Func<int, Sprite> icon, int current, Action<int> picked, Action cancelled, Action classic) {
        EnsureHost();
        var tools = Instance;
        // With no instance the caller gets false and no picker state is touched.
        if (tools == null) return false;
        MC_OptionBrowserModel model;
        // If the model cannot be built, this returns false before any field changes, so a picker
        // already open stays open.
        try { model = MC_OptionBrowserModel.Build(names, null, descs, series, groups, details, current, null, null, order); }
        catch (Exception e) { Debug.LogWarning("UC++ : item browser could not be built: " + e.Message); return false; }
        if (tools.optionTitle != null) tools.CloseOptionPicker();   // an open picker closes first, keeping its scroll
        // Clears categories left by an earlier picker, so they do not drive the card layout of
        // this one.
        tools.optionCats = null;
        tools.optionDescs = descs;
        tools.optionTitle = title; tools.optionList = names; tools.optionCurrent = current;
        tools.optionPicked = picked; tools.optionCancelled = cancelled;
        tools.obIcon = icon; tools.obChipsOverride = chips; tools.obClassic = classic;
        // Each opening starts with an empty search, no tag and the scroll at the top. The list
        // jumps to the current item only when there is one (current >= 0), and the search field
        // takes focus on the first draw.
        tools.optionSearch = ""; tools.optionTag = null; tools.optionScroll = Vector2.zero; tools.scrollToCurrent = current >= 0; tools.optionFocus = true;
        tools.UseBrowserModel(model, current);
        tools.pausedEvents = EventSystem.current;
        // With the EventSystem disabled, uGUI elements under the overlay do not react while it is
        // open.
        if (tools.pausedEvents != null) tools.pausedEvents.enabled = false;
        return true;
    }
    internal void DrawOptionPicker(float width) {
        if (obModel != null) { DrawOptionBrowser(width); return; }  // the classic option state's browser
        // Enter triggers the top match - EVERY Enter, wherever the cursor is, before the
        // search field swallows the keypress.
        var ev = Event.current;
        if (ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter)) {
            var quick = OptionMatches();
            if (quick.Count > 0) { ev.Use(); Pick(quick[0]); return; }
        }
        MC_Pad.Layer(3);
        MC_Pad.Back(CancelOptionPicker);
        // The dimmer and the blocked area cover the full width and a fixed reference height of
        // 1080.
        Block(new Rect(0, 0, width, 1080));
        GUI.Box(new Rect(0, 0, width, 1080), GUIContent.none, uiDim());
        // The panel is at most 900 wide and keeps at least 40 on each side. For example, width
        // 1920 gives w = 900 at x = 510, and the 860-high panel sits at y = 110.
        float w = Mathf.Min(900, width - 80), h = 860f;
        var panel = new Rect((width - w) / 2, (1080 - h) / 2, w, h);
        Block(panel);
        GUI.Box(panel, GUIContent.none, uiBox);
        GUI.Label(new Rect(panel.x + 24, panel.y + 14, w - 48, 34), optionTitle.ToUpperInvariant(), uiHeader);
        GUI.SetNextControlName("MC_OptionSearch");
        // The field stops 150 short of the right edge, leaving room for the 140-wide cancel button
        // and a gap.
        optionSearch = GUI.TextField(new Rect(panel.x + 24, panel.y + 58, w - 48 - 150, 40), optionSearch ?? "", uiField);
        // Focus is forced only once after opening, so the user can click elsewhere afterwards.
        if (optionFocus) { GUI.FocusControl("MC_OptionSearch"); optionFocus = false; }
        // The placeholder shows only while the field is empty and unfocused.
        if (string.IsNullOrEmpty(optionSearch) && GUI.GetNameOfFocusedControl() != "MC_OptionSearch")
            GUI.Label(new Rect(panel.x + 32, panel.y + 58, CardMinW, 40), "Search...", uiSmallLabel());
        if (MC_Pad.Button(new Rect(panel.x + w - 24 - 140, panel.y + 58, 140, 40), "CANCEL", uiButton) || (ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape)) { CancelOptionPicker(); return; }
        var matches = OptionMatches();

        if (ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter))
            { if (matches.Count > 0) { Pick(matches[0]); return; } }

        float y = panel.y + 104;
        var chips = OptionChips();
        if (chips != null) {
            // Chips share the row equally with the "all" chip. For example, w = 900 with 3 chips
            // gives (900 - 48) / 4 = 213 per chip.
            float cw = (w - 48) / (chips.Length + 1);
            if (MC_Pad.Button(new Rect(panel.x + 24, y, cw - 4, 30), "all", optionTag == null ? uiButtonActive : uiButton)) optionTag = null;
            for (int i = 0; i < chips.Length; i++) {
                string tg = chips[i];
                // Tag labels drop their first character, so every tag needs at least one
                // character. Clicking the active chip clears it, and any change resets the scroll.
                if (MC_Pad.Button(new Rect(panel.x + 24 + (i + 1) * cw, y, cw - 4, 30), tg.Substring(1), optionTag == tg ? uiButtonActive : uiButton)) { optionTag = optionTag == tg ? null : tg; optionScroll = Vector2.zero; }
            }
            y += 36;
            // Matches are fetched again because a chip click above may have changed optionTag.
            matches = OptionMatches();
        }
        GUI.Label(new Rect(panel.x + 24, y, w - 48, 26), matches.Count + " of " + optionList.Length + "  -  click to choose, the star keeps it at the top, Enter picks the first match, Esc cancels", uiSmallLabel());
        var view = new Rect(panel.x + 24, y + 32, w - 48, panel.yMax - y - 56);

        // Categories or descriptions switch to the card layout, which has variable row heights.
        if (optionCats != null || optionDescs != null) { DrawRichOptions(view, matches); return; }

        if (scrollToCurrent) {
            scrollToCurrent = false;
            int idx = matches.IndexOf(optionCurrent);
            // Puts the current row 40% of the way down the view. For example, index 30 in a
            // 600-high view gives 1320 - 240 = 1080. A current item that was filtered out gives
            // index -1 and scrolls to the top.
            optionScroll = new Vector2(0, Mathf.Max(0, idx * 44f - view.height * 0.4f));
        }
        optionScroll = MC_Pad.BeginScroll(view, optionScroll, new Rect(0, 0, view.width - ToolGroupGap, matches.Count * 44f));
        // Only the visible rows are drawn, plus two above and a few below. For example, scroll 880
        // in a 640-high view draws rows 18 to 35.
        int first = Mathf.Max(0, (int)(optionScroll.y / 44) - 2);
        int last = Mathf.Min(matches.Count, first + (int)(view.height / 44) + 4);
        for (int k = first; k < last; k++) {
            var i = matches[k];
            // The star button spans the whole row; the option button is 56 narrower so the star
            // stays clickable. A click the star used skips the row.
            if (StarButton(new Rect(0, k * 44f, view.width - 26, 38), i)) continue;
            if (i == optionCurrent) MC_Pad.NextPrefer();
            // EndScroll runs before Pick and the return, so every BeginScroll is matched.
            if (MC_Pad.Button(new Rect(0, k * 44f, view.width - 26 - 56, 38), (Favourites(optionTitle).Contains(optionList[i]) ? "* " : "") + optionList[i], i == optionCurrent ? uiButtonActive : uiButton)) { MC_Pad.EndScroll(); Pick(i); return; }
        }
        MC_Pad.EndScroll();
    }

    // The rich picker: each option as a titled card with its what/why paragraph,
    // wrapped (the standard styles clip to one line), the current one highlighted.
    internal void DrawRichOptions(Rect view, List<int> matches) {
        if (uiOptionRich == null) { uiOptionRich = new GUIStyle(uiButton) { alignment = TextAnchor.MiddleLeft, richText = true, wordWrap = true,
            padding = new RectOffset(18, 18, 6, 6) }; }
        // Group headers appear only with categories and a blank search; whitespace alone counts as
        // blank.
        bool grouped = optionCats != null && string.IsNullOrEmpty((optionSearch ?? "").Trim());
        var favs = Favourites(optionTitle);
        float contentW = view.width - 26 - 56;
        // The first pass only measures the total height and the current row's y, using the same
        // header and row rules as the drawing pass. Both passes must stay in step.
        float y = 0; float scrollTarget = -1; string lastCat = null;
        foreach (var index in matches) {
            string cat = favs.Contains(optionList[index]) ? "Favourites" : (optionCats != null && index < optionCats.Length ? optionCats[index] : "");
            // A header of 40 is added each time the category differs from the previous row's,
            // unless the category is empty.
            if (grouped && cat != lastCat) { lastCat = cat; if (!string.IsNullOrEmpty(lastCat)) y += 40; }
            if (index == optionCurrent) scrollTarget = y;
            y += RichRowHeight(RichLabel(index, false), contentW);
        }
        // With no current row among the matches, scrollTarget stays -1 and the scroll is left
        // alone.
        if (scrollToCurrent) { scrollToCurrent = false; if (scrollTarget >= 0) optionScroll = new Vector2(0, Mathf.Max(0, scrollTarget - view.height * 0.4f)); }
        optionScroll = MC_Pad.BeginScroll(view, optionScroll, new Rect(0, 0, view.width - ToolGroupGap, y));
        float ty = 0;
        lastCat = null;
        foreach (var index in matches) {
            string cat = favs.Contains(optionList[index]) ? "Favourites" : (optionCats != null && index < optionCats.Length ? optionCats[index] : "");
            if (grouped && cat != lastCat) { lastCat = cat;
                if (!string.IsNullOrEmpty(lastCat)) { GUI.Label(new Rect(4, ty + 6, view.width - 30, 34), cat == "Favourites" ? "FAVOURITES" : lastCat.ToUpperInvariant(), uiHeader); ty += 40; } }
            bool current = index == optionCurrent;
            var label = RichLabel(index, current);
            // Height is measured from the non-current label so it matches the first pass; the
            // current label differs only in its colour code.
            float rowH = RichRowHeight(RichLabel(index, false), contentW);
            var rs = uiOptionRich;
            // Copies the active button's normal and hover looks onto the wrapped rich style for
            // the highlighted card.
            if (current) { var act = uiButtonActive; rs = MC_GuiCache.Derived("picker.current", uiOptionRich, s => { s.normal = act.normal; s.hover = act.hover; }); }
            if (StarButton(new Rect(0, ty, view.width - 26, rowH - 6), index)) { ty += rowH; continue; }
            if (current) MC_Pad.NextPrefer();
            if (MC_Pad.Button(new Rect(0, ty, contentW, rowH - 6), label, rs)) { MC_Pad.EndScroll(); Pick(index); return; }
            ty += rowH;
        }
        MC_Pad.EndScroll();
    }

    // The option's caption (bold) and its description (grey, smaller) - richText, so the long
    // descriptions wrap to as many lines as they need.
    string RichLabel(int index, bool current) {
        // Dark grey reads on the highlighted background; the other cards use translucent white.
        string dim = current ? "#333333" : "#ffffffaa";
        var label = "<b>" + Fields.MC_UIField.CaptionOf(optionList[index]) + "</b>";
        // A description line is added only when the array reaches this index and the entry is
        // non-empty.
        if (optionDescs != null && index < optionDescs.Length && !string.IsNullOrEmpty(optionDescs[index]))
            label += "\n<size=16><color=" + dim + ">" + optionDescs[index] + "</color></size>";
        return label;
    }
    float RichRowHeight(string label, float width) {
        // Heights depend on the wrap width, so the cache is cleared when the content width moves
        // by more than half a pixel.
        if (Mathf.Abs(width - richRowWidth) > 0.5f) { richRowHeights.Clear(); richRowWidth = width; }
        float height;
        if (!richRowHeights.TryGetValue(label, out height)) {
            // Cards are at least 64 high, plus CardGap below the wrapped text.
            height = Mathf.Max(64, Mathf.Ceil(uiOptionRich.CalcHeight(new GUIContent(label), width)) + CardGap);
            richRowHeights[label] = height;
        }
        return height;
    }

    internal void Pick(int index) {
        var picked = optionPicked;
        // Recent choices are recorded only for browser-model pickers and only for an index inside
        // the list.
        if (obModel != null && optionList != null && index >= 0 && index < optionList.Length)
            RememberRecent(optionTitle, optionList[index]);
        // Closing before the callback lets a callback that opens a new picker keep it open; the
        // picked index is passed unchecked.
        CloseOptionPicker();
        try { if (picked != null) picked(index); } catch (Exception e) { Debug.LogError("UC++ option pick failed: " + e); }
    }

    /// <summary>
    /// Built once: a 55% black fill used to dim everything behind the picker.
    /// </summary>
    internal GUIStyle uiDim() { if (dimStyle == null) { dimStyle = new GUIStyle(); dimStyle.normal.background = Solid(new Color(0.00f, 0.00f, 0.00f, 0.55f)); } return dimStyle; }
    /// <summary>
    /// Clearing pickerField closes this picker, both on cancel and after a choice.
    /// </summary>
    internal void DrawEffectPicker(Rect area) {
        GUI.Label(new Rect(area.x, area.y, area.width, 28), "Pick an effect for " + pickerField.Field.Name, uiValue);
        pickerSearch = GUI.TextField(new Rect(area.x, area.y + 32, area.width - 130, 30), pickerSearch ?? "", uiField);
        if (MC_Pad.Button(new Rect(area.x + area.width - 120, area.y + 32, 120, 30), "CANCEL", uiSmall)) { pickerField = null; return; }
        var names = new List<GameObject>();
        // The match is a case-insensitive substring test, and an empty search lists every non-null
        // effect.
        var needle = (pickerSearch ?? "").ToLowerInvariant();
        foreach (GameObject fx in MC_DatabaseMaster._instance.FX.Values) {
            if (fx == null) continue;
            if (needle == "" || fx.name.ToLowerInvariant().Contains(needle)) names.Add(fx);
        }
        names.Sort((a, b) => string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase));
        var view = new Rect(area.x, area.y + 70f, area.width, area.height - 70f);
        pickerScroll = MC_Pad.BeginScroll(view, pickerScroll, new Rect(0, 0, view.width - ToolGroupGap, names.Count * 32f));
        int first = Mathf.Max(0, (int)(pickerScroll.y / 32) - 2);
        // Rows are 32 apart, and the same windowing as the option list draws only the visible
        // range.
        int last = Mathf.Min(names.Count, first + (int)(view.height / 32) + 4);
        for (int i = first; i < last; i++) {
            // Break, not return, so EndScroll below still runs after a choice.
            if (MC_Pad.Button(new Rect(0, i * 32, view.width - 24, 30), names[i].name, uiSmall)) { Apply(pickerUnit, pickerIndex, pickerField, names[i]); pickerField = null; break; }
        }
        MC_Pad.EndScroll();
    }
}
}
