/*
 * Handles the creator's per-frame hotkeys, draws a status line and a per-ability fight readout,
 * and checks ability slots for setups that cannot work in a fight. It also holds the fields and
 * small record types used by the arena, test fight, gallery, swing preview and search tools.
 * Ctrl+S stamps savedNote, which DrawEditStatus reads to flash "Saved." for two seconds.
 * DrawEditStatus runs SlotWarnings over slots ab1 to ab32 and caches the total in warnCount. It
 * counts again only when the unit or undo count changes, or after 0.25 s.
 */
using Landfall.TABS;
using GarneNo.Fields;
using GarneNo.Helpers;
using Sirenix.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
namespace GarneNo
{
	// The in-battle creator. START runs a test fight for the unit open in the creator.
	//   MORE holds the rest (SUMMARY, ARENA, AUTO BALANCE, SHARE, IMPORT)
	// controls: Space = start/stop.
	public partial class MC_EditorTools : MonoBehaviour
	{
		internal int bulkSlot = 1;
		internal int wizTier = 1;
		/// <summary>
		/// Starts at -10 so that, even at time zero, more than 2 s seem to have passed and no
		/// "Saved." flash shows at startup.
		/// </summary>
		internal float savedNote = -10f;

		// ----------------------------------------------------------------------- shortcuts
		// global hotkeys
		internal void Shortcuts()
		{
			// Hotkeys are ignored while the editor is hidden, an option dialog or the guide book
			// is open, or a text field has focus, so typed characters never fire shortcuts.
			if (!EditorVisible || optionTitle != null || guidePage >= 0 || TypingSomewhere()) return;
			bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
			bool editMode = MC_HelperFunctions.IsEditMode(MCCreatorController._instance.CurrentMode);
			// The else-if chain lets at most one shortcut act per frame, and Ctrl combinations are
			// tested first.
			try
			{
				// Unscaled time is used so the two-second flash runs the same during slow motion.
				if (ctrl && Input.GetKeyDown(KeyCode.S) && editMode && !testRunning) { MCCreator._instance.SaveAndContinue(); savedNote = Time.unscaledTime; }        // save + keep editing
				else if (ctrl && Input.GetKeyDown(KeyCode.D) && !editMode) { MCCreator._instance.CloneSelected(); } // clone the item (list view)
				else if (ctrl && Input.GetKeyDown(KeyCode.F) && editMode) { focusSearchNext = true; }            // find a setting
				else if (!ctrl && Input.GetKeyDown(KeyCode.Space) && editMode && CanTest)                        // Space = start / stop
				{
					// Space stops whatever is running: it cancels balancing and the arena first,
					// then stops the test fight.
					if (testRunning || arenaRunning) { CancelBalance(); CancelArena(true); StopTest(true); }
					else StartTest();
				}
				else if (!ctrl && editMode && !testRunning && MCCreatorController._instance.ActiveAsset is UnitBlueprint k) // TRY slot: keys 1-9
				{
					// Mathf.Min(9, 32) is 9, so rows 1 to 9 map to KeyCode.Alpha1 to Alpha9. Only
					// enabled slots react, and break makes the lowest pressed digit win.
					for (int row = 1; row <= Mathf.Min(9, 32); row++)
						if (Input.GetKeyDown(KeyCode.Alpha0 + row) && MC_UnitPowerStore.B(k, "ab" + row + ".enabled"))
						{ MC_TryAbility.Run(row); break; }
				}
			}
			catch (Exception ex) { MC_Debug.Caught("shortcut", ex); }
		}

		// A small status line under the buttons: unsaved changes, ability warnings, saved flash.
		internal void DrawEditStatus(UnitBlueprint unit)
		{
			// The line sits right of the search box and 96 px above StackY.
			float x = PanelRight + SearchWidth + CardGap;
			float y = StackY - 96f;
			string s = null;
			// For 2 s after a save, "Saved." replaces the unsaved-changes count.
			if (Time.unscaledTime - savedNote < 2f) s = "<color=#88ff99>Saved.</color>";
			else if (MC_Undo.Count > 0) s = "<color=#ffcc66>* Unsaved changes (" + MC_Undo.Count + ")</color>   Ctrl+S saves";
			if (unit != null)
			{
				// This throttles the 32-slot scan. At 60 fps with no edits, it runs about four
				// times a second instead of sixty.
				if (warnUnit != unit || warnUndo != MC_Undo.Count || Time.unscaledTime - warnAt >= 0.25f)
				{
					int n = 0;
					for (int i = 1; i <= 32; i++) n += MC_EditorTools.SlotWarnings(unit, "ab" + i).Count;
					warnCount = n;
					warnUnit = unit; warnUndo = MC_Undo.Count; warnAt = Time.unscaledTime;
				}
				int warns = warnCount;
				// Warnings are appended after any save or undo text, with "warning" pluralised
				// unless the count is exactly 1.
				if (warns > 0) s = (s != null ? s + "     " : "") + "<color=#ff7766>! " + warns + " ability warning" + (warns == 1 ? "" : "s") + "</color> (shown on the slot, all of them in MORE > SUMMARY)";
			}
			// With nothing to report, no label is drawn at all.
			if (s == null) return;
			GUIStyle st = MC_GuiCache.Derived("usability.status", uiSmallLabel(), style =>
			{
				style.richText = true; style.fontSize = 16; style.wordWrap = true; style.clipping = TextClipping.Clip;
			}); // small line; clipped to the panel width
			// Width is at least 120 px even when the panel edge is close.
			float w = Mathf.Max(120f, GuiRight - x);
			// Height follows the wrapped text but stays between 40 and 70 px.
			GUI.Label(new Rect(x, y, w, Mathf.Clamp(st.CalcHeight(new GUIContent(s), w), 40f, 70f)), s, st);
		}

		// What will not work when a fight starts.
		public static List<string> SlotWarnings(UnitBlueprint u, string slot)
		{
			var w = new List<string>();
			try
			{
				// A null unit or a disabled slot yields an empty list.
				if (u == null || !MC_UnitPowerStore.B(u, slot + ".enabled")) return w;
				AbAction a = MC_AbilityEd.MainAction(u, slot);
				AbTrigger t = MC_AbilityEd.Trigger(u, slot);
				// The slot name is expected to be "ab" plus a number. "ab12" gives row 12, and any
				// other format throws into the silent catch.
				int row = int.Parse(slot.Substring(2));
				// A missing unit is flagged only for Summon actions and Transform.
				if (a.Uses_(AbUse.Unit) && string.IsNullOrEmpty(MC_UnitPowerStore.S(u, slot + ".unit")))
					if (a.Category == "Summon" || a.Name == "Transform") w.Add(a.Name + " has no unit picked");
				// Values up to 0.05 count as zero for both the interval and the cooldown checks.
				if (t.Name == "Every X seconds" && MC_UnitPowerStore.F(u, slot + ".value") <= 0.05f) w.Add("fires every 0 s");
				if (t.HasCooldown && MC_UnitPowerStore.F(u, slot + ".cooldown") <= 0.05f && t.Name != "Possessed key held") w.Add("cooldown 0: it can fire every frame");
				int cond = MC_UnitPowerStore.I(u, slot + ".condition"); float cv = MC_UnitPowerStore.F(u, slot + ".condValue");
				// Conditions 1, 3 and 19 are flagged when their value is 0 or less. Conditions 2
				// and 20 are flagged when their value reaches ArenaRealLimit.
				if ((cond == 1 && cv <= 0) || (cond == 2 && cv >= ArenaRealLimit) || (cond == 3 && cv <= 0) ||
					(cond == 19 && cv <= 0) || (cond == 20 && cv >= ArenaRealLimit)) w.Add("condition can never be true");
				if (MC_UnitPowerStore.F(u, slot + ".chance") <= 0f) w.Add("chance 0%: it never fires");
				int ch = MC_UnitPowerStore.I(u, slot + ".chainTo");
				// A chainTo of 0 or less means no chain, so the "off" check below needs ch > 0.
				if (ch == row) w.Add("chains to itself (fires forever)");
				if (ch > 0 && !MC_UnitPowerStore.B(u, "ab" + ch + ".enabled")) w.Add("chains to ability " + ch + ", which is off");
				if (MC_UnitPowerStore.I(u, slot + ".comboAfter") == row) w.Add("'only right after' itself");
				// The trigger value is rounded before comparing. In slot ab3, a value of 2.6
				// rounds to 3 and is flagged.
				if (t.Name == "After its own slot fires" || t.Name == "Slot N fires" || t.Name == "Slot N hits")
					if (Mathf.RoundToInt(MC_UnitPowerStore.F(u, slot + ".value")) == row) w.Add("its trigger watches its own slot");
				// Values such as 0 or 10 fall outside the nine digit keys.
				if (t.Name == "Key pressed") { float k = MC_UnitPowerStore.F(u, slot + ".value"); if (k < 1 || k > 9) w.Add("key must be 1-9"); }
				// a 'fires its own shots' action without a shot chosen silently uses arrows
				bool hasRange = (u.RightWeapon != null && u.RightWeapon.GetComponentInChildren<RangeWeapon>(true) != null) ||
					(u.LeftWeapon != null && u.LeftWeapon.GetComponentInChildren<RangeWeapon>(true) != null);
				// All four must hold: the action uses projectiles, none is chosen, neither weapon
				// has a RangeWeapon (inactive children included), and the description says "its
				// own".
				if (a.Uses_(AbUse.Projectile) && string.IsNullOrEmpty(MC_UnitPowerStore.S(u, slot + ".projectile")) && !hasRange && a.Desc.Contains("its own")) w.Add("uses its own shots, but it has no ranged weapon (arrows are used)");
				// energy cost above the meter's cap can never be paid
				if (MC_UnitPowerStore.F(u, slot + ".energy") > MC_EditorTools.ArenaRealLimit) w.Add("costs more energy than the meter holds");
			}
			catch (Exception) { /* keep silent while a unit is half loaded */ }
			// If a check throws partway, the warnings gathered so far are still returned.
			return w;
		}

		// ----------------------------------------------------------------------- the fight readout (top right panel)
		// Bordered: header, a damage bar per row.
		internal void DrawReadout(float width)
		{
			List<KeyValuePair<int, MC_FightReadout.Stat>> rows = MC_FightReadout.Rows();
			// With no rows, no panel is drawn.
			if (rows.Count == 0) return;
			// The height grows 28 px per row. Three rows give 54 + 84 = 138 px.
			float w = 470f, h = 54f + rows.Count * 28f;
			// The panel is anchored 24 px from the right edge and 110 px from the top.
			Rect r = new Rect(width - w - 24f, 110f, w, h);
			Block(r);
			GUI.Box(r, GUIContent.none, uiBox);
			GUI.Label(new Rect(r.x + 16f, r.y + 8f, w - 32f, 30f), "ABILITIES IN THIS FIGHT", uiHeader);
			GUIStyle lab = MC_GuiCache.Derived("usability.readout", uiSmallLabel(), x => { x.richText = true; x.fontSize = 15; });
			// top starts at 1 so the bar ratio never divides by zero. If every damage value is
			// below 1, bars scale against 1.
			float y = r.y + 44f, top = 1f;
			// The row with the most damage gets the full-length bar.
			foreach (KeyValuePair<int, MC_FightReadout.Stat> p in rows) top = Mathf.Max(top, p.Value.damage);
			foreach (KeyValuePair<int, MC_FightReadout.Stat> p in rows)
			{
				MC_FightReadout.Stat s = p.Value;
				// Bar width is proportional to damage. 50 damage against a top of 200 gives a
				// quarter of 446 px, about 111 px.
				GUI.DrawTexture(new Rect(r.x + 12f, y + 22f, (w - 24f) * (s.damage / top), 3f), Solid(new Color(1f, 0.75f, 0.35f, 0.8f)));
				GUI.Label(new Rect(r.x + 12f, y, w - 24f, 26f),
					p.Key + ". " + s.name + "   <color=#ffffffaa>fired " + s.fires + "x, " + s.hits + " hits, " + s.damage.ToString("0", CultureInfo.InvariantCulture) + " dmg</color>", lab);
				y += 28f;
			}
		}

		private string ed2Filter = "";

		private string ed2PresetName = "";

		internal readonly HashSet<string> openSections = new HashSet<string>();

		internal readonly Dictionary<string, string> textBuffers = new Dictionary<string, string>();

		internal readonly Dictionary<GameObject, List<MC_AbilityField>> fieldCache = new Dictionary<GameObject, List<MC_AbilityField>>();

		internal int pickerIndex = -1;

		internal string pickerSearch = "";

		// MORE > ARENA
		internal int arenaRoundsWanted = 5;
		internal float arenaSpeed = 2f;
		internal float arenaSlowMoBefore = 1f;
		/// <summary>
		/// The default of 0.016 s corresponds to about 60 frames per second.
		/// </summary>
		internal float arenaFrameAvg = 0.016f; // real seconds per frame
		internal string arenaUnitName = "";
		internal string arenaEnemyName = "";
		internal int arenaSize = 1;
		// result per round
		internal readonly List<ArenaRound> arenaRounds = new List<ArenaRound>();
		// Per slot, accumulated over the series: times the ability fired, times it hit an enemy,
		// and the damage it did.
		internal readonly Dictionary<int, ArenaSlot> arenaSlots = new Dictionary<int, ArenaSlot>();
		private bool arenaRowsDirty = true;
		private int similarCost = -1;
		internal float balanceSlowMoBefore = 1f;
		internal readonly List<string> balanceLog = new List<string>();
		internal readonly List<UnityEngine.GameObject> fxSpawned = new List<UnityEngine.GameObject>();

		internal int testSize = 3; // units per side when starting from the editor
		internal float slowMo = 1f;
		internal float sideOutSince = -1f;
		internal readonly List<Unit> redSide = new List<Unit>();
		internal readonly List<Unit> blueSide = new List<Unit>();
		internal readonly List<GameObject> fighters = new List<GameObject>();
		internal readonly List<UnityEngine.Object> testTemp = new List<UnityEngine.Object>();
		internal readonly HashSet<UnityEngine.GameObject> unitsBeforeTest = new HashSet<UnityEngine.GameObject>();
		internal float slowSince = -1f;
		internal float toolbarTop = 906f;
		internal int toolbarRows = 1;
		// gallery rating
		internal float gallerySlowMoBefore = 1f;
		internal readonly List<int> galleryOrder = new List<int>();
		internal string galleryNote = "";
		internal bool galleryUnratedOnly = true;
		internal readonly Dictionary<string, GalleryRow> galleryRows = new Dictionary<string, GalleryRow>();
		internal int guidePage = -1; // the book page (index into GuidePages), -1 = book closed
		internal int obSelected = -1;
		private readonly Dictionary<int, string> obClipped = new Dictionary<int, string>();
		private float obClippedWidth = -1f;
		internal string optionSearch = "";
		// Scroll positions are kept per panel between frames.
		internal readonly Dictionary<string, Vector2> savedScroll = new Dictionary<string, Vector2>();
		internal int swingSeg = -1;
		internal float swingPlanAt = -99f;
		internal readonly List<SwingSeg> swingPlan = new List<SwingSeg>();
		internal readonly List<UnityEngine.GameObject> previewDummies = new List<UnityEngine.GameObject>();
		internal int dummySpawnedFor = -1;

		internal string fieldSearch = "";
		internal readonly List<KeyValuePair<MC_UIElement, string>> fieldHits = new List<KeyValuePair<MC_UIElement, string>>();
		internal float smokeSlowMoBefore = 1f;
		internal readonly StringBuilder smokeReport = new StringBuilder();
		private int statsUndo = -1;
		private float statsAt = -10f;
		internal float tryFiredAt = -1f;
		internal string tryName = "";
		internal readonly HashSet<string> copyTargets = new HashSet<string>();
		/// <summary>
		/// -1 differs from any undo count, so the first DrawEditStatus call always counts warnings.
		/// </summary>
		private int warnUndo = -1;
		/// <summary>
		/// -10 makes the 0.25 s refresh test pass from the start.
		/// </summary>
		private float warnAt = -10f;

		/// <summary>
		/// The outcome of one arena round. A list of these fills arenaRounds.
		/// </summary>
		internal class ArenaRound
		{
			public int result;
			public bool timeUp;
			public float time;
			public float dealt;
			public float taken;
			public float hpMine;
			public float hpTheirs;
			public int left;
			public int theirLeft;
		}

		/// <summary>
		/// The per-slot totals stored in arenaSlots.
		/// </summary>
		internal class ArenaSlot
		{
			public int fires;
			public int hits;
			public float damage;
			public string name = "";
		}

		/// <summary>
		/// One toolbar button: its label, click action, toggle state, tooltip, group name and a
		/// primary flag.
		/// </summary>
		internal class ToolButton
		{
			public string Label;
			public Action Click;
			public bool On;
			public string Tip;
			public string Group;
			public bool Primary;
		}

		/// <summary>
		/// A group of toolbar buttons placed at a position on a given toolbar row, with a list of
		/// widths kept beside the buttons.
		/// </summary>
		internal class ToolSegment
		{
			public string Group;
			public float X;
			public float Y;
			public float Width;
			public int Row;
			public List<ToolButton> Buttons = new List<ToolButton>();
			public List<float> Widths = new List<float>();
		}

		/// <summary>
		/// One entry in galleryRows: rating, hit, damage and error counts, a time text and a note
		/// that defaults to empty.
		/// </summary>
		internal class GalleryRow
		{
			public string Name;
			public string Category;
			public string Rating;
			public int Hits;
			public float Damage;
			public int Errors;
			public string When;
			public string Note = "";
		}

		/// <summary>
		/// One segment of swingPlan.
		/// </summary>
		internal class SwingSeg
		{
			public float dur;
			public float a0;
			public float a1;
			public int kind;
			public float lunge;
			public bool heavy;
			public bool spin;
		}

		/// <summary>
		/// A named unit entry with an Action index that defaults to -1.
		/// </summary>
		internal class SmokeItem
		{
			public string Name;
			public UnitBlueprint Unit;
			public int Action = -1;
		}

		// Plays a particle effect at a point, after an optional real-time delay (capped at 2 s).
		internal IEnumerator PlayParticle(int id, Vector3 pos, float delay)
		{
			// A 5 s delay is cut to 2 s. Real-time waiting keeps the delay the same in slow
			// motion.
			if (delay > 0f) yield return new WaitForSecondsRealtime(Mathf.Min(delay, 2f));
			// If no ParticlePlayer service is found, the null-conditional call does nothing, and
			// any exception from playing is swallowed.
			try { ServiceLocator.GetService<ParticlePlayer>()?.PlayEffect(id, pos, Vector3.up, (SkinnedMeshRenderer)null); }
			catch (Exception) { }
		}
	}
}
