using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Landfall.TABS;
using GarneNo.Database;
using GarneNo.Helpers;
using UnityEngine;

namespace GarneNo;

public partial class MC_EditorTools : MonoBehaviour
{
	internal void OnGUI()
	{
		// This runs before the visibility check, so it happens on every GUI event even while the
		// editor is hidden.
		MC_Pad.Begin();
		// Cleared before the visibility check, so a hidden editor leaves no stale rectangles
		// behind.
		if (Event.current.type == EventType.Layout)
		{
			// a new frame: re-measure the toolbar, the panels and the overlays from here
			blockRects.Clear();
		}
		if (!EditorVisible)
		{
			return;
		}
		// Everything is laid out on a screen 1080 units high. At 2560x1440 the scale is 1.333 and
		// screenWidth is 1920.
		blockScale = Screen.height / 1080f;
		EnsureStyles();
		float scale = Screen.height / 1080f;
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));
		float screenWidth = Screen.width / scale;
		AssetType currentAssetType = CurrentAssetType;
		bool editing = MC_HelperFunctions.IsEditMode(MCCreatorController._instance.CurrentMode);
		UnitBlueprint unitBlueprint = (editing && currentAssetType == AssetType.UNIT) ? (MCCreatorController._instance.ActiveAsset as UnitBlueprint) : null;
		if (unitBlueprint == null)
		{
			// Closed whenever no unit is being edited, so the abilities window doesn't reappear on
			// the next unit opened.
			abilitiesOpen = false;
		}
		// The option picker returns early, so nothing else is drawn while it is open.
		if (optionTitle != null)
		{
			DrawOptionPicker(screenWidth);
			return;
		}
		if (MCPicker._instance.IsOpen)
		{
			// the game's own item or unit picker gets the whole screen
			return;
		}
		CheckGuide();
		if (DrawGuide(screenWidth))
		{
			return;
		}
		// They've asked that the tools can be collapsed
		bool isCollapsed = ToolsCollapsed;
		// No lift while collapsed, so StackY falls back to ButtonRowY.
		if (isCollapsed)
			toolbarLift = 0;
		else
		{
			DrawToolbar(currentAssetType, editing, unitBlueprint);
			// the ED2 panels live above the toolbar now (in the top bar)
			DrawEd2Overlay(unitBlueprint, scale);
		}
		DrawCollapseToggle(); // But always show the collapse/uncollapse button
		bool running = testRunning || arenaRunning;
		if (!isCollapsed)
		{	if (editing && !running)
			{
				if (currentAssetType == AssetType.UNIT)
				{
					DrawTabs();
				}
				DrawEditStatus(unitBlueprint);
			}
			else if (!editing&& !running)
			{
				DrawListFavourites(currentAssetType);
			}
		}
		if (editing && !running  && !isCollapsed)
		{
			DrawFieldSearch();
		}
		MC_Pad.Layer(1);
		if (MC_ShootingRange.Open && currentAssetType == AssetType.PROJECTILE)
		{
			MC_ShootingRange.DrawOverlay(this);
			MC_ShootingRange.DrawPanel(this, PanelRight, 110f);
		}
		if (testRunning && MC_MeleeRange.Active)
		{
			MC_MeleeRange.DrawPanel(this, PanelRight, 110f);
		}
		DrawGallery(screenWidth);
		DrawTooltip();
		// Only one window is drawn per frame; the order of this chain is their priority.
		if (abilitiesOpen && unitBlueprint != null)
		{
			DrawAbilityWindow(unitBlueprint, screenWidth);
		}
		else if (wizardOpen && !testRunning && currentAssetType == AssetType.UNIT)
		{
			DrawWizard(screenWidth);
		}
		else if (slotsOpen && unitBlueprint != null && !testRunning)
		{
			DrawSlotBoard(unitBlueprint, screenWidth);
		}
		else if (bulkOpen && !testRunning)
		{
			DrawBulk(unitBlueprint, screenWidth);
		}
		else if (historyOpen && unitBlueprint != null && !testRunning)
		{
			DrawHistory(unitBlueprint, screenWidth);
		}
		else if (ed2Window != 0 && unitBlueprint != null && !testRunning)
		{
			DrawEd2Window(unitBlueprint, screenWidth);
		}
		else if (unitBlueprint != null && !testRunning && MC_Hooks.EditorWindows != null && MC_Hooks.EditorWindows(unitBlueprint, screenWidth))
		{
		}
		else if (summaryOpen && unitBlueprint != null && !testRunning)
		{
			DrawSummary(unitBlueprint, screenWidth);
		}
		else if (!running && !isCollapsed)
		{
			// Reset only when idle with the tools shown, so a slot taken during a run stays taken
			// until then.
			arenaSlotTaken = false;
			if (arenaPanelOpen && unitBlueprint != null)
			{
				DrawArenaPanel(unitBlueprint, screenWidth);
			}
			DrawStats(currentAssetType, screenWidth);
		}
		else if (tryingSlot == 0 && unitBlueprint != null)
		{
			if (arenaRunning)
			{
				DrawArenaPanel(unitBlueprint, screenWidth);
			}
			else
			{
				DrawReadout(screenWidth);
			}
		}
	}

	/// Whether the whole lot is tucked away: you can go back to editing the base game normally without seeing `UC++`.
	internal static bool ToolsCollapsed {
		get {
			// A negative value means PlayerPrefs has not been read yet; it is read once and
			// cached. Any stored value other than 1 counts as expanded.
			if (toolsCollapsed < 0)
				toolsCollapsed = PlayerPrefs.GetInt("UCPP_ToolsCollapsed", 0);
			return toolsCollapsed == 1;
		}
		set {
			toolsCollapsed = value ? 1 : 0;
			PlayerPrefs.SetInt("UCPP_ToolsCollapsed", toolsCollapsed);
		}
	}

	/// The tool button that brings the tools back once they are collapsed.
	internal void DrawCollapseToggle()
	{
		bool hidden = ToolsCollapsed;
		if (!hidden)
			return;
		// 1030 + 40 ends 10 units above the bottom of the 1080-high layout.
		Rect r = new Rect(GuiRight - 96f, 1030f, 96f, 40f);
		Block(r);
		if (GUI.Button(r, new GUIContent(hidden ? "< UC++" : ">", hidden ? "Show the UC++ tools" : "Hide the UC++ tools"), uiButton))
			ToolsCollapsed = !hidden;
	}

	internal void DrawToolbar(AssetType type, bool editing, UnitBlueprint editedUnit)
	{
		// The buttons are collected first (with their click and tip), then laid out, then drawn.
		List<ToolButton> buttons = new List<ToolButton>();
		string group = "EDIT";
		bool running = testRunning || arenaRunning;
		// add captures the group variable itself, not its value, so each button takes whatever
		// group is set when add is called; reassigning group further down starts a new caption box
		// for the buttons after it.
		Action<string, Action, bool, string> add =
			(label, click, on, tip) => buttons.Add(new ToolButton { Label = label, Click = click, On = on, Tip = tip, Group = group });
		
		add(">", () => ToolsCollapsed = true, false, "Hide the UC++ tools (the toolbar and its panels). The < UC++ button in the bottom-right corner brings them back.");
		
		if (editing)
		{
			// They've asked for an undo button
			add(MC_Undo.Count > 0 ? "UNDO (" + MC_Undo.Count + ")" : "UNDO", MC_Undo.Undo, false, "Undo the last change (Ctrl+Z).");
			if (MC_Undo.RedoCount > 0)
				add("REDO (" + MC_Undo.RedoCount + ")", MC_Undo.Redo, false, "Redo what you just undid (Ctrl+Y).");
			
			// This is how you revert the unit
			if (!running)
			{
				// The first press only arms REVERT; a second press within 3 seconds reverts.
				// Unscaled time keeps slow motion from stretching the window.
				add(revertArmed ? "SURE? REVERT" : "REVERT", () =>
				{
					if (!revertArmed)
					{
						revertArmed = true;
						revertArmedUntil = Time.unscaledTime + 3f;
					}
					else
					{
						revertArmed = false;
						try
						{
							MCCreator._instance.RevertEdit();
						}
						catch (Exception ex)
						{
							Debug.LogError("UC++ revert failed: " + ex);
						}
					}
				}, revertArmed, "Throws away every change since you opened this item. Press twice to confirm.");
			}
		}
		// The arming expires here on every toolbar draw, even when the button is not shown.
		if (revertArmed && Time.unscaledTime > revertArmedUntil)
			revertArmed = false;
		
		/*
		 If there is a player unit open: 
		 	FAIR COST
			AUTO BALANCE
			ABILITY GALLERY
			SUMMARY
			SHARE
			SLOT BOARD
			BULK EDIT
			HISTORY
		*/
		List<ToolButton> extras = new List<ToolButton>(); // the extras behind the `MORE...` button
		if (editedUnit != null && !running)
		{
			add("FAIR COST", () => SetFairCost(editedUnit), false, "Sets the unit's gold cost from its health, damage, speed and abilities.");
			extras.Add(new ToolButton { Label = balanceRunning ? "BALANCING..." : "AUTO BALANCE", Click = () => StartBalance(editedUnit), On = balanceRunning,
				Tip = "Finds a fair cost by fighting: a series of quick even-gold test fights against vanilla units, then sets the cost." });
			extras.Add(new ToolButton { Label = galleryRunning ? "GALLERY OPEN" : "ABILITY GALLERY", Click = () => { if (galleryRunning) FinishGallery("closed"); else StartGallery(); }, On = galleryRunning,
				Tip = "Every ability in the catalog, one after another, fired at training dummies. Rate each one (1-4) and the ratings are saved for the ability overhaul (Ctrl+Shift+G)." });
			extras.Add(new ToolButton { Label = "SUMMARY", Click = () => summaryOpen = !summaryOpen, On = summaryOpen,
				Tip = "A card of what the unit does in battle: its abilities, what sets them off, what it reacts to and its damage." });
			extras.Add(new ToolButton { Label = "SHARE", Click = () => MC_Share.Export(editedUnit),
				Tip = "Saves the unit with every custom weapon, projectile and unit it uses as one file and copies a share code to the clipboard." });
			extras.Add(new ToolButton { Label = "SLOT BOARD", Click = () => slotsOpen = !slotsOpen, On = slotsOpen,
				Tip = "All six ability slots on one board: drag one onto another to reorder them, or copy a slot to other units." });
			extras.Add(new ToolButton { Label = "BULK EDIT", Click = () => bulkOpen = !bulkOpen, On = bulkOpen,
				Tip = "Apply one change (cost, health, size, an ability slot, an aura) to every unit in a faction." });
			extras.Add(new ToolButton { Label = "HISTORY", Click = () => historyOpen = !historyOpen, On = historyOpen,
				Tip = "Earlier saved versions of this unit: put one back with a click." });
		}
		
		// While nothing is running: Guide, Basic/Advanced View
		if (!running)
		{
			extras.Add(new ToolButton { Label = "GUIDE", Click = OpenGuide,
				Tip = "A short tour of UC++: making items, abilities, the example units, testing, balancing and sharing." });
			extras.Add(new ToolButton { Label = AdvancedView ? "BASIC VIEW" : "ADVANCED VIEW", Click = ToggleAdvancedView,
				Tip = "Basic shows the main fields of each ability slot; Advanced also shows combos, modifiers, conditions, casting and cost. Remembered." });
		}
		
		// Units, while nothing is running: UNIT WIZARD, IMPORT
		if (type == AssetType.UNIT && !running)
		{
			extras.Add(new ToolButton { Label = "UNIT WIZARD", Click = () => wizardOpen = !wizardOpen, On = wizardOpen,
				Tip = "Answer three questions (role, element, tier) and get a new unit with matching abilities, looks and a fair cost." });
			extras.Add(new ToolButton { Label = "IMPORT", Click = MC_Share.Import,
				Tip = "Adds a shared unit: from a share code on the clipboard, or from .ucpp files in UC++'s Shared\\Inbox folder." });
		}
		
		// The extras are tucked behind the MORE... button
		if (extras.Count > 0)
		{
			add("MORE...", () => moreOpen = !moreOpen, moreOpen, "More tools: " + string.Join(", ", extras.ConvertAll(b => b.Label.ToLowerInvariant()).ToArray()) + ".");
		}
		if (editedUnit != null)
		{
			add("ABILITIES", () => abilitiesOpen = !abilitiesOpen, abilitiesOpen, "The game's own special-ability parts on this unit (blocking, dodging, spells...) with their settings.");
		}
		
		// the tools for testing whatever is being edited: pick how big the fight is, what the other side is, how far apart they start
		group = "TEST FIGHT";
		if (running)
		{
			add("STOP", () => { CancelBalance(); CancelArena(true); StopTest(true); }, true, "Ends the test fight (or the arena run) and goes back to editing.");
			// Arena runs restart first, then a tried ability, and only then a plain test.
			add("RESTART", () => { int slot = tryingSlot; if (arenaRunning) RestartArena(); else if (slot != 0) StartTry(slot); else StartTest(); }, false, "Starts the same test fight again (or fires the tried ability again, or starts the arena run over).");
			if (arenaRunning)
			{
				// InvariantCulture keeps the decimal point a dot in every locale; "0.#" shows 1, 2
				// or 0.5.
				add("SPEED " + slowMo.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "x", ArenaNextSpeed, slowMo != 1f, "How fast the arena rounds run: 1x, 2x or 4x (drops by itself if the game gets slow).");
			}
			else
			{
				// Cycles 1 -> 0.5 -> 0.25 -> 1 and sets Time.timeScale, so the whole game slows,
				// not just the units. Any value under 0.5 is labelled 0.25x.
				add("SPEED " + (slowMo >= 1f ? "1x" : slowMo >= 0.5f ? "0.5x" : "0.25x"), () => { slowMo = slowMo >= 1f ? 0.5f : slowMo >= 0.5f ? 0.25f : 1f; Time.timeScale = slowMo; }, slowMo < 1f, "Slows the fight down to watch it closely: 1x, 0.5x or 0.25x.");
			}
		}
		else if (CanTest)
		{
			// Show the button to let users fight
			buttons.Add(new ToolButton { Label = "START " + testSize + "v" + testSize, Click = StartTest, Tip = "Starts a test fight in the preview with the settings to the right.", Group = group, Primary = true});
			// Cycles 1 -> 3 -> 5 -> 10 -> 1; any other value goes back to 1.
			add("SIZE " + testSize, () => testSize = (testSize == 1) ? 3 : ((testSize == 3) ? 5 : ((testSize == 5) ? 10 : 1)), false, "How many units fight on each side: 1, 3, 5 or 10.");
			string vs = opponent != null ? MC_Names.Pretty(MC_DatabaseMaster._instance.GetDisplayNameFromItem(opponent, AssetType.UNIT)) : "MIRROR";
			if (opponentSimilar)
				vs = "~" + ArenaSimilarName();
			// Names over 14 characters are cut to 13 plus a dot, so the label stays at most 14.
			if (vs.Length > 14)
				vs = vs.Substring(0, 13) + ".";
			add("VS " + vs.ToUpperInvariant(), PickOpponent, opponent != null || opponentSimilar, "Who it fights: a mirror copy of itself, a game unit of similar cost (~), or click to pick any unit.");
			add("GAP " + DistanceNames[distanceMode], () => distanceMode = (distanceMode + 1) % DistanceNames.Length, distanceMode != 0, "How far apart the two sides start: AUTO picks from their weapons' range, or CLOSE, MID or FAR.");
			add(dummies ? "FOES: DUMMIES" : "FOES: FIGHT", () => dummies = !dummies, dummies, "FIGHT: the other side fights back. DUMMIES: it just stands there to be hit, to measure damage.");
		}
		group = "ARENA";
		ArenaButtons(add, type, editedUnit, buttons); // the small fight between the designs you've built
		group = "PREVIEW";
		// SHOOTING RANGE is here because it needs the projectile on screen as well. 
		if (!testRunning && type == AssetType.PROJECTILE)
		{
			add("SHOOTING RANGE", () =>
			{
				ClearPreviewDummy();
				dummyMode = 0;
				List<GameObject> list = MCModelViewer._instance.DisplayModel_SpawnedList;
				MC_ShootingRange.Toggle((list != null && list.Count > 0 && list[0] != null) ? BoundsCenter(list[0]) : Vector3.zero);
				if (MC_ShootingRange.Open) MC_FrozenShot.On = false;
			}, MC_ShootingRange.Open, "Fire this projectile at targets and read its damage, speed and drop.");
		}
		else if (this.previewDummies.Count > 0)
		{
			this.ClearPreviewDummy();
		}
		
		if (!testRunning && type == AssetType.PROJECTILE)
			add("FROZEN SHOT", () =>
			{
				MC_FrozenShot.On = !MC_FrozenShot.On;
				if (MC_FrozenShot.On) MC_ShootingRange.Close();
				else MC_FrozenShot.Clear();
			}, MC_FrozenShot.On, "Fires the projectile and freezes it mid-air so you can look at its trail and effects.");
		if (!testRunning && type == AssetType.WEAPON)
		{
			GameObject weapon = MCCreatorController._instance.ActiveAsset as GameObject;
			if (weapon != null && weapon.GetComponentInChildren<MeleeWeapon>(true) != null)
			{
				add("SWING", () =>
				{
					swingPreview = !swingPreview;
					if (!swingPreview) EndSwingPreview();
				}, swingPreview, "Plays the weapon's swing in the preview, with its trail and Melee Kit swing behaviours.");
				add("MELEE RANGE", () =>
				{
					// stop the swing preview before the test
					EndSwingPreview();
					swingPreview = false;
					dummies = true;
					meleeRangeNext = true;
					StartTest();
				}, false, "A test against dummies that measures the weapon's damage, hits and reach.");
			}
		}
		if (!testRunning && (type == AssetType.PROJECTILE || type == AssetType.WEAPON))
			add("HIT FX", () =>
			{
				previewFx = !previewFx;
				if (!previewFx) ClearFx();
			}, previewFx, "Keeps playing the hit effect in the preview while you edit it.");
		if (!running && type == AssetType.UNIT)
			add("WALK", () =>
			{
				MC_UnitMovement.PreviewWalk = !MC_UnitMovement.PreviewWalk;
				if (MC_UnitMovement.PreviewWalk && MCModelViewer._instance.DisplayModel_SpawnedList != null)
				{
					foreach (GameObject spawned in MCModelViewer._instance.DisplayModel_SpawnedList)
					{
						if (spawned != null)
						{
							Unit unit = spawned.GetComponentInChildren<Unit>();
							if (unit != null)
								MC_UnitMovement.Attach(unit);
						}
					}
				}
			}, MC_UnitMovement.PreviewWalk, "The preview unit walks on the spot, showing its movement style, footsteps and lean.");
		else if (type != AssetType.UNIT)
			MC_UnitMovement.PreviewWalk = false;
		Ed2Buttons(add, extras, editedUnit); // the ED2 panels, the pool button and the corner extras, behind MORE...
		/*
		 * Ability buttons: the hooks' own, + SLOT, and TRY for every enabled slot
		 */
		group = "ABILITIES";
		if (!running && type == AssetType.UNIT && MC_AbilityEd.Installed)
		{
			if (MCCreatorController._instance.ActiveAsset is UnitBlueprint unit)
			{
				// Hook clicks are wrapped so the summary closes before the hook's own action runs.
				MC_Hooks.AbilityButtons?.Invoke(unit, (label, click, on, tip) => add(label, () => { summaryOpen = false; click(); }, on, tip));
				int slots = MC_AbilityCatalog.ShownSlots(unit);
				// At 32 slots the button is hidden. The click re-reads the count rather than using
				// slots: 4 shown stores 5.
				if (slots < 32)
				{
					UnitBlueprint host = unit;
					add("+ SLOT", () => { int n = MC_AbilityCatalog.ShownSlots(host) + 1; MC_UnitPowerStore.Set(host, "powerset.slotCount", n); MC_Banner.Show("ABILITY " + n + " ADDED", new Color(1f, 0.75f, 0.35f)); RequestPanelRedraw(); }, false,
						"Adds another ability slot to this unit (" + slots + " now, up to " + 32 + "). It appears under Unit Powers > Abilities.");
				}
				for (int slot = 1; slot <= 32; slot++)
				{
					if (MC_UnitPowerStore.B(unit, "ab" + slot + ".enabled"))
					{
						// A for loop has one shared variable, so each TRY click needs its own
						// copy; capturing slot directly would make every button fire the value
						// left after the loop.
						int s = slot;
						string what = MC_AbilityEd.MainAction(unit, "ab" + s).Name;
						add(MC_TryAbility.Running == s ? "TRYING " + s : "TRY " + s, () => MC_TryAbility.Run(s), MC_TryAbility.Running == s, "Fires ability " + s + " (" + what + ") for real, once, against three training dummies (its other abilities stay quiet). Ends by itself when it's over.");
					}
				}
			}
		}
		// Finished; Draw the collected buttons
		DrawToolButtons(buttons);
		// The More button can make this extend beyond the window
		MC_Pad.Layer(2);
		DrawMoreMenu(extras);
		MC_Pad.Layer(0);
		
		// Lastly, the status line above the toolbar
		string aim;
		if (!testRunning)
			aim = testResult;
		else
			aim = testResult ?? "Fighting...  " + (Time.time - testStartTime).ToString("0.0") + " s";
		string line = SmokeLine(BalanceLine(this.ArenaLine(aim)));
		if (!string.IsNullOrEmpty(line))
		{
			if (testRunning || CanTest || balanceRunning || arenaRunning || smokeRunning)
			{
				GUIStyle style = MC_GuiCache.Derived("toolbar.line", uiValueShadow(), delegate(GUIStyle s)
				{
					s.clipping = TextClipping.Clip;
				});
				GUI.Label(new Rect(1052f, toolbarTop - 36f, Mathf.Max(ArenaRealLimit, GuiRight - PanelRight - 2f), 30f), line, style);
			}
		}
	}

	/// Where the toolbar button row sits: `ButtonRowY` unless the toolbar has had to grow upwards to get the extra buttons in (`LayoutToolbar`).
	internal float StackY { get { return ButtonRowY - toolbarLift; } }
	
	/// Draws the toolbar's buttons in their groups, each group in a tinted box with its caption on top.
	internal void DrawToolButtons(List<ToolButton> buttons)
	{
		// Built once, on the first call; groupCaption doubles as the flag for the primary style.
		if (groupCaption == null)
		{
			groupCaption = new GUIStyle(uiSmallLabel()) { fontSize = 15, fontStyle = FontStyle.Bold, alignment = TextAnchor.LowerLeft };
			uiButtonPrimary = new GUIStyle(uiButton);
			uiButtonPrimary.normal.background = Solid(new Color(0.22f, 0.5f, 0.26f, 0.97f));
			uiButtonPrimary.hover.background = Solid(new Color(0.3f, 0.62f, 0.34f, 0.97f));
		}
		
		/*
		 The text is made smaller and smaller until the toolbar fits
		 */
		float screenW = GuiRight; // Point where the UC++ buttons end
		List<List<ToolButton>> groups = new List<List<ToolButton>>();
		
		// Loop through all the buttons and put them in their own groups
		foreach (ToolButton b in buttons)
		{
			// Groups are runs of consecutive buttons with the same Group, so a group whose buttons
			// are not added together becomes two separate boxes.
			if (groups.Count == 0 || groups[groups.Count - 1][0].Group != b.Group)
				groups.Add(new List<ToolButton>());
			groups[groups.Count - 1].Add(b);
		}
		
		// remember the font sizes to put them back afterwards
		int size = uiButton.fontSize;
		int size2 = uiButtonActive.fontSize;
		int size3 = uiButtonPrimary.fontSize;
		
		float top = 914f;
		float buttonHeight = 46f;
		float bottom = 0;
		float lift = 0;
		List<ToolSegment> list = null;
		
		// Fonts are tried in ToolbarFonts order, stopping at the first whose lift fits
		// MaxToolbarLift. If none fits, the last font's layout and lift are kept.
		foreach (int font in ToolbarFonts)
		{
			// All three styles share one size so ButtonWidth's floor, which reads uiButton,
			// matches every style.
			uiButton.fontSize = (uiButtonActive.fontSize = (uiButtonPrimary.fontSize = font));
			// Height follows the font: 20 gives 46.
			buttonHeight = Mathf.Round(font * 2.3f);
			list = LayoutToolbar(groups, PanelRight, screenW, top, buttonHeight, out bottom);
			// Rows ending below 1074 push the whole toolbar up. With top 914 and font 20 (height
			// 46, row 76), two rows end at 1036 for no lift; three rows end at 1112 for a lift of
			// 38.
			lift = Mathf.Max(0f, Mathf.Ceil(bottom - 1074f));
			if (lift <= MaxToolbarLift)
				break;
		}
		
		toolbarTip = null;
		toolbarLift = lift;
		toolbarTop = ButtonRowY - lift;
		toolbarRows = 1;
		Vector2 mouse = Event.current.mousePosition;
		
		foreach (ToolSegment seg in list)
		{
			toolbarRows = Mathf.Max(toolbarRows, seg.Row + 1);
			Color color = GroupColours.TryGetValue(seg.Group, out var c) ? c : Color.white;
			float x = seg.X;
			float y = seg.Y - lift;
			float width = seg.Width;
			// The box starts 24 above the buttons to hold the caption, and is 30 taller than them.
			Rect box = new Rect(x - 5f, y - 24f, width + CardGap, buttonHeight + 30f);
			
			GUI.DrawTexture(box, Solid(new Color(0f, 0f, 0f, 0.28f)));
			GUI.DrawTexture(new Rect(box.x, box.y, box.width, 3f), Solid(new Color(color.r, color.g, color.b, 0.9f)));
			// The caption style is shared, so its colour is swapped only for this label and put
			// back.
			Color textColor = groupCaption.normal.textColor;
			groupCaption.normal.textColor = color;
			
			// the group's caption
			GUI.Label(new Rect(x, y - 22f, width, 18f), MC_Lang.T(seg.Group), groupCaption);
			groupCaption.normal.textColor = textColor;
			Block(box);
			float buttonX = x;
			
			// Create the buttons within the header box
			for (int k = 0; k < seg.Buttons.Count; k++)
			{
				ToolButton toolButton = seg.Buttons[k];
				float buttonWidth = seg.Widths[k];
				Rect buttonRect = new Rect(buttonX, y, buttonWidth, buttonHeight);
				// The label is plain "UNDO" only when the undo count is zero, so this greys out
				// UNDO just when there is nothing to undo. Labels are compared before translation.
				GUI.enabled = toolButton.Label != "UNDO";
				GUIStyle style = (toolButton.On ? uiButtonActive : (toolButton.Primary ? uiButtonPrimary : uiButton));
				// DrawMoreMenu positions the menu from this rect, so it must be set before
				// DrawMoreMenu is called.
				if (toolButton.Label == "MORE...") moreRect = buttonRect;
				
				// STOP and CANCEL ARENA are the controller's back button
				if (toolButton.Label == "STOP" || toolButton.Label == "CANCEL ARENA")
					MC_Pad.NextIsBack();
				
				if (MC_Pad.Button(buttonRect, MC_Lang.T(toolButton.Label), style))
				{
					toolButton.Click();
				}
				GUI.enabled = true;
				
				
				// A button focused by the controller shows its tip just as hovering does.
				if (buttonRect.Contains(mouse) || MC_Pad.LastFocused)
				{
					if (!string.IsNullOrEmpty(toolButton.Tip))
						toolbarTip = MC_Lang.T(toolButton.Tip);
				}
				buttonX += buttonWidth + 6f;
			}
		}
		
		// Finished: reset all the text sizes
		uiButton.fontSize = size;
		uiButtonActive.fontSize = size2;
		uiButtonPrimary.fontSize = size3;
	
	}
	
	/// Lays the editing toolbar's buttons out over as many rows as they need. A group of buttons is moved to a new row whole when it doesn't fit the rest of the row; only a group wider than a row is split. Returns the segments; `bottom` says where the last row ends.
	internal List<ToolSegment> LayoutToolbar(List<List<ToolButton>> groups, float left, float right, float top, float h, out float bottom)
	{
		List<ToolSegment> result = new List<ToolSegment>();
		float rowH = h + 30f;
		int row = 0;
		float left2 = left;
		foreach (List<ToolButton> grp in groups)
		{
			int k;
			List<float> wids = new List<float>();
			// Starting at -6 leaves n-1 gaps of 6 for n buttons: widths 80 and 60 total 146.
			float total = -6f;
			foreach (ToolButton b in grp)
			{
				// Clamping to the row width means a single button always fits on a row of its own.
				float w = Mathf.Min(ButtonWidth(b), right - left);
				wids.Add(w);
				total += w + 6f;
			}
			// start the group on a new row if it doesn't fit the rest of this one
			if (left2 > left && left2 + total > right)
			{
				row++;
				left2 = left;
			}
			// for groups wider than a row, wrap as we go, at a button's edge
			ToolSegment seg = null;
			for (k = 0; k < grp.Count; k++)
			{
				// The seg check keeps at least one button in each segment, so a clamped button
				// can't produce endless empty rows.
				if (seg != null && left2 + wids[k] > right)
				{
					row++;
					left2 = left;
					seg = null;
				}
				if (seg == null)
				{
					seg = new ToolSegment { Group = grp[k].Group, X = left2, Y = top + row * rowH, Row = row, Width = -6f };
					result.Add(seg);
				}
				seg.Buttons.Add(grp[k]);
				seg.Widths.Add(wids[k]);
				seg.Width += wids[k] + 6f;
				left2 += wids[k] + 6f;
			}
			// Added to the 6 after the last button, groups end up 20 apart.
			left2 += 14f; // a bit more space between the groups
		}
		// row is zero-based, so one row ends at top + h.
		bottom = top + row * rowH + h;
		return result;
	}
	
	/// How wide a button is: its label plus some padding, but never narrower than three times the font size.
	internal float ButtonWidth(ToolButton b)
	{
		float floor = uiButton.fontSize * 3f;
		GUIStyle s = b.On ? uiButtonActive : (b.Primary ? uiButtonPrimary : uiButton);
		// At font 20 the floor is 60; a label measuring 80 gives ceil(94) = 94.
		return Mathf.Ceil(Mathf.Max(floor, s.CalcSize(new GUIContent(MC_Lang.T(b.Label))).x + 14f));
	}
	
	internal static string GalleryPath { get { return Path.Combine(MC_Debug.Folder, "ability_ratings.tsv"); } } // 1-4 per ability, for the ability overhaul to see what's good
	
	internal void GalleryKeys() // starts and stops the gallery by keys, and rates and steps through it while it is open
	{
		bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
		bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		if (ctrl && shift && Input.GetKeyDown(KeyCode.G))
		{
			if (galleryRunning) FinishGallery("closed");
			else StartGallery();
		}
		else if (galleryRunning && !galleryNoteFocused)
		{
			for (int r = 0; r < GalleryRatings.Length; r++)
				if (Input.GetKeyDown((KeyCode)((int)KeyCode.Alpha1 + r)) || Input.GetKeyDown((KeyCode)((int)KeyCode.Keypad1 + r)))
				{ RateGallery(r); return; }
			if (Input.GetKeyDown(KeyCode.R)) ReplayGallery();
			else if (Input.GetKeyDown(KeyCode.N)) StepGallery(1);
			else if (Input.GetKeyDown(KeyCode.B)) StepGallery(-1);
		}
	}
	
	/// Opens the ability gallery on the open unit, for the designer to rate each ability 1-4. The unit's powers are kept to be put back, and the ratings go to `GalleryPath`.
	public void StartGallery()
	{
		// Refused while any other run holds the test scene.
		if (galleryRunning || smokeRunning || testRunning || balanceRunning || arenaRunning)
			return;
		UnitBlueprint u = MCCreatorController._instance.ActiveAsset as UnitBlueprint;
		if (u == null)
		{
			MCCreator._instance.Message_OK("Ability gallery: open a unit in UC++ first (its abilities are borrowed and put back).");
			return;
		}
		galleryHost = u;
		Dictionary<string, string> existing = MC_UnitPowerStore.Get(u, false);
		// A copy, so later edits to the store don't change the powers to be put back; null when
		// the unit had none.
		galleryPowersBefore = existing != null ? new Dictionary<string, string>(existing) : null;
		gallerySlowMoBefore = slowMo; // the gallery runs fights, so it borrows the slow motion switch too and hands it back
		LoadGalleryRatings();
		BuildGalleryOrder();
		galleryPos = 0;
		galleryPlaying = false;
		galleryWaiting = false;
		galleryNote = "";
		// Set last, once the order, position and flags are ready.
		galleryRunning = true;
		MC_Debug.Crumb("gallery", "ability gallery opened (" + galleryOrder.Count + " to go)");
	}
}
