/*
 * A partial MonoBehaviour that holds the editor tools' state fields and draws the Editor2 windows,
 * the preview buttons and the ability settings window with immediate-mode GUI. Ed2Buttons
 * registers toolbar and MORE-menu buttons; their click delegates set ed2Window, which
 * DrawEd2Window turns into either the section copy/paste list or the look presets list. Ed2Tick
 * runs each frame and resets ed2Window to 0 when the preview is hidden, no unit is edited or a
 * test fight runs. In the ability window, MeasureAbilities and DrawAbilityWindow walk the same
 * rows with the same heights and share the open/closed keys in openSections. DrawField then picks
 * a control by field type and sends each parsed value to Apply. Picking a GameObject value sets
 * the picker fields, and while pickerField is set the ability window draws the effect picker
 * instead of the list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using Landfall.TABS;
using GarneNo.Database;
using GarneNo.Fields;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace GarneNo
{
    public partial class MC_EditorTools : UnityEngine.MonoBehaviour
    {
        internal int ed2Window = 0; // 0 off, 1 copy/paste section, 2 look presets

        /// <summary>
        /// One scroll position shared by the section window and the look presets window, because
        /// only one of them is shown at a time.
        /// </summary>
        private UnityEngine.Vector2 ed2Scroll;

        /// <summary>
        /// Name of the look whose DELETE button was clicked once; a second click on the same row
        /// deletes it, and null means nothing is armed.
        /// </summary>
        private string ed2Armed;

        /// <summary>
        /// Cached section list built by MC_Ed2Sections.List(); each pair's int is the nesting depth
        /// used to indent the row. It is set to null whenever the COPY / PASTE SECTION button is
        /// clicked, so it is rebuilt the next time the window opens.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<GarneNo.Fields.MC_UIGroup, int>> ed2Groups;

        internal UnityEngine.Vector2 abilityScroll;

        /// <summary>
        /// Unit, ability field and scroll position of the open effect picker; DrawField sets all of
        /// them when a GameObject field's button is clicked.
        /// </summary>
        internal Landfall.TABS.UnitBlueprint pickerUnit;

        /// <summary>
        /// While this is non-null, DrawAbilityWindow draws the effect picker in place of the
        /// ability list.
        /// </summary>
        internal MC_AbilityField pickerField;

        /// <summary>
        /// Reset to zero each time a picker is opened, so a new pick starts at the top of its list.
        /// </summary>
        internal UnityEngine.Vector2 pickerScroll;

        internal const float ArenaTimeLimit = 75f;

        internal const float ArenaRealLimit = 100f;

        internal const float ArenaSlowFrame = 0.07f;

        internal static readonly int[] ArenaRoundChoices = { 1, 5, 10 };

        internal static readonly float[] ArenaSpeeds = { 1f, 2f, 4f };

        internal bool opponentSimilar;

        internal bool arenaRunning;

        internal bool arenaPanelOpen;

        internal bool arenaCancelled;

        internal Landfall.TABS.UnitBlueprint arenaUnit;

        internal int arenaTotal;

        internal float arenaNextAt;

        internal float arenaRoundReal;

        internal bool arenaThrottled;

        internal string arenaStatus;

        internal float arenaMyCost;

        internal float arenaTheirCost;

        internal int arenaFair;

        private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> arenaRowsCache;

        internal UnityEngine.Vector2 arenaScroll;

        internal bool arenaSlotTaken;

        private System.Collections.Generic.List<Landfall.TABS.UnitBlueprint> arenaRefs;

        private Landfall.TABS.UnitBlueprint similarFor;

        private Landfall.TABS.UnitBlueprint similarUnit;

        internal const int BalanceRounds = 7;

        internal const float BalanceTimeLimit = 75f;

        internal const float BalanceSpeed = 2f;

        internal const int BalanceMaxSide = 8;

        internal bool balanceRunning;

        internal Landfall.TABS.UnitBlueprint balanceUnit;

        internal Landfall.TABS.UnitBlueprint balanceRef;

        internal int balanceRed;

        internal int balanceBlue;

        internal float balanceLo;

        internal float balanceHi;

        internal float balancePrice;

        internal int balanceRound;

        internal float balanceNextAt;

        internal string balanceStatus;

        internal System.Collections.Generic.List<Landfall.TABS.UnitBlueprint> balanceRefs;
        internal bool summaryOpen;

        internal UnityEngine.Vector2 summaryScroll;

        /// <summary>
        /// Holds a single trigger name; lookups with Contains are exact and case-sensitive.
        /// </summary>
        internal static readonly System.Collections.Generic.HashSet<string> TimerTriggers = new System.Collections.Generic.HashSet<string> { "Every X seconds" };

        /// <summary>
        /// Static, so it is shared by every instance and holds whichever component last assigned
        /// it.
        /// </summary>
        public static MC_EditorTools Instance;

        internal bool previewFx;

        internal bool testRunning;

        internal Landfall.TABS.UnitBlueprint opponent;

        internal int distanceMode;

        internal static readonly string[] DistanceNames = { "AUTO", "CLOSE", "MID", "FAR" };

        internal string testResult;

        internal float testStartTime;

        internal float nextTestCheck;

        internal Vector3 lastFrameCentre;

        internal float lastFrameSize;

        internal GUIStyle buttonStyle;

        internal static GameObject host;

        internal bool lastVisible;

        internal float nextLogoCheck;

        internal float logoBurstUntil;

        internal bool slowFixedLogged;

        internal GUIStyle uiButton;

        internal GUIStyle uiButtonActive;

        internal GUIStyle uiBox;

        internal GUIStyle uiHeader;

        internal GUIStyle uiLabel;

        internal GUIStyle uiValue;

        internal GUIStyle uiField;

        internal GUIStyle uiSmall;

        /// <summary>
        /// Static cache of solid-colour textures keyed by Color32, shared by all instances of the
        /// editor tools.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<UnityEngine.Color32, UnityEngine.Texture2D> solids = new System.Collections.Generic.Dictionary<UnityEngine.Color32, UnityEngine.Texture2D>();

        /// <summary>
        /// Left edge of the ability window, also passed as the x position of the gizmo bar.
        /// </summary>
        internal const float PanelRight = 1050f;

        internal const float ButtonRowY = 906f;

        // advanced settings live in a separate window so the main panel stays small
        internal bool abilitiesOpen = false;

        /// <summary>
        /// Static list of rectangles, shared across instances.
        /// </summary>
        internal static readonly System.Collections.Generic.List<UnityEngine.Rect> blockRects = new System.Collections.Generic.List<UnityEngine.Rect>();

        internal static float blockScale;

        internal GUIStyle smallRich;

        private UnityEngine.EventSystems.EventSystem hoverPaused;

        private static int toolsCollapsed = -1;

        internal bool revertArmed;

        internal float revertArmedUntil;

        internal bool failuresShown;

        internal string toolbarTip;

        internal static readonly System.Collections.Generic.Dictionary<string, UnityEngine.Color> GroupColours = new System.Collections.Generic.Dictionary<string, UnityEngine.Color>();

        internal GUIStyle groupCaption;

        internal GUIStyle uiButtonPrimary;

        internal static readonly int[] ToolbarFonts = { 20 };

        internal const float MaxToolbarLift = 160f;

        internal float toolbarLift;

        internal const float ToolGap = 6f;

        internal const float ToolGroupGap = 20f;

        internal GUIStyle tipStyle;

        internal static readonly string[] GalleryRatings = { "great", "looks bad", "works bad", "both bad" };

        internal bool galleryRunning;

        internal Landfall.TABS.UnitBlueprint galleryHost;

        internal System.Collections.Generic.Dictionary<string, string> galleryPowersBefore;

        internal int galleryPos;

        internal bool galleryPlaying;

        internal bool galleryWaiting;

        internal int galleryErrors0;

        internal int galleryErrorList0;

        internal int galleryHits;

        internal float galleryDamage;

        internal int galleryErrorsSeen;

        internal string galleryErrorText;

        internal bool galleryNoteFocused;

        internal string galleryCategory;

        /// <summary>
        /// Captures two integers from text such as "3 hit(s), about 120 damage": group 1 is 3 and
        /// group 2 is 120. Decimals or thousands separators do not match \d+.
        /// </summary>
        internal static readonly Regex GalleryResult = new Regex(@"(\d+) hit\(s\), about (\d+) damage");

        // { title, body } for each topic that the GUIDE button's tip names, told in the tools' own tips.
        internal static readonly string[][] GuidePages =
        {
            new[] { "Making items", "NEW, CLONE, EDIT and DELETE work on the item picked in the list; Ctrl+D clones it.\n\n"
                + "While editing: UNDO the last change (Ctrl+Z), REDO what you just undid (Ctrl+Y). REVERT throws away every change since you opened this item (press twice to confirm). "
                + "Ctrl+S saves and keeps editing, DONE saves, Ctrl+F finds a setting.\n\n"
                + "COPY / PASTE SECTION: copy a whole section (a weapon, a prop, the body sizes, a Unit Powers section...) and paste it onto this or another unit. "
                + "LOOK PRESETS: save how this unit looks (body, colours, props, sizes, looks settings) under a name and put that look on another unit." },
            new[] { "Abilities", "Basic view shows the main fields of each ability slot; Advanced also shows combos, modifiers, conditions, casting and cost. Remembered.\n\n"
                + "Keys 1-9 try a slot while editing. SLOT BOARD: all six ability slots on one board: drag one onto another to reorder them, or copy a slot to other units.\n\n"
                + "ABILITIES: the game's own special-ability parts on this unit (blocking, dodging, spells...) with their settings. "
                + "ABILITY GALLERY: every ability in the catalog, one after another, fired at training dummies." },
            new[] { "The example units", "The premade characters and the sample units are hidden in the Local list of the unit browsers, so only your own units show there. "
                + "They stay in the Item Picker and in battles (Settings: Show premades in the Local list).\n\n"
                + "Premade characters you changed are not replaced when the premades are updated. A copy of every premade is kept in SavedFiles/BackupFiles/Premades before it is updated.\n\n"
                + "UNIT WIZARD: answer three questions (role, element, tier) and get a new unit with matching abilities, looks and a fair cost." },
            new[] { "Testing", "START starts a test fight in the preview with the settings to the right (Space starts and stops it). "
                + "SIZE: how many units fight on each side: 1, 3, 5 or 10. VS: who it fights: a mirror copy of itself, a game unit of similar cost (~), or click to pick any unit. "
                + "GAP: how far apart the two sides start. FOES: FIGHT, the other side fights back; DUMMIES, it just stands there to be hit, to measure damage.\n\n"
                + "SPEED slows the fight down to watch it closely. RESTART starts the same test fight again, STOP goes back to editing.\n\n"
                + "The ARENA fights the unit against the VS opponent round after round, then shows the win rate, fight time, damage, HP left, ability use, costs and a fair cost." },
            new[] { "Balancing", "FAIR COST sets the unit's gold cost from its health, damage, speed and abilities.\n\n"
                + "AUTO BALANCE finds a fair cost by fighting: a series of quick even-gold test fights against vanilla units, then sets the cost.\n\n"
                + "BULK EDIT: apply one change (cost, health, size, an ability slot, an aura) to every unit in a faction. "
                + "SUMMARY: a card of what the unit does in battle: its abilities, what sets them off, what it reacts to and its damage." },
            new[] { "Sharing", "SHARE saves the unit with every custom weapon, projectile and unit it uses as one file and copies a share code to the clipboard.\n\n"
                + "The other player copies the code (or puts the file in Shared\\Inbox) and presses MORE > IMPORT, which adds a shared unit from a share code on the clipboard, or from the .ucpp files in the Shared\\Inbox folder.\n\n"
                + "HISTORY: earlier saved versions of this unit: put one back with a click." },
        };

        internal bool guideChecked;

        internal const int BrowserMin = 30;

        internal MC_OptionBrowserModel obModel;

        internal string obView;

        internal string obGroup;

        private float obClickTime;

        private UnityEngine.Vector2 obSideScroll;

        private UnityEngine.Vector2 obGridScroll;

        private bool obScrollToSelected;

        private bool obSideToActive;

        private string obCacheKey;

        private System.Collections.Generic.List<int> obCache;

        private int obFavCount;

        private int obRecentCount;

        internal static int favVersion;

        internal static int recentVersion;

        private GUIStyle obSide;

        private GUIStyle obSideOn;

        private GUIStyle obSideSub;

        private GUIStyle obSideSubOn;

        private GUIStyle obName;

        private GUIStyle obText;

        private GUIStyle obWhere;

        private GUIStyle obBadge;

        private GUIStyle obDetailText;

        private GUIStyle obStats;

        private GUIStyle obBasis;

        private const float CardH = 116f;

        private const float CardGap = 10f;

        private const float CardMinW = 300f;

        private const float SideW = 290f;

        private const float DetailH = 200f;

        internal const int SmallMin = 5;

        internal static readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> recentCache = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();

        internal const int RecentMax = 16;

        internal string optionTitle;

        private string[] optionList;

        internal int optionCurrent;

        internal Action<int> optionPicked;

        internal Action optionCancelled;

        internal Func<int, Sprite> obIcon;

        internal string[] obChipsOverride;

        internal Action obClassic;

        private string[] optionCats;

        internal string optionTag;

        internal static readonly string[] OptionTags = new string[0];

        private string[] optionDescs;

        internal GUIStyle uiOptionRich;

        public const string RetiredCategory = "Retired";

        internal static readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<string>> favCache = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<string>>();

        private static UnityEngine.Texture2D starFilled;

        private static UnityEngine.Texture2D starOutline;

        internal Vector2 optionScroll;

        internal bool optionFocus;

        internal EventSystem pausedEvents;

        internal static bool redrawRequested;

        internal static readonly System.Collections.Generic.List<string> groupRedraws = new System.Collections.Generic.List<string>();

        internal bool scrollToCurrent;

        private static readonly System.Collections.Generic.Dictionary<string, float> richRowHeights = new System.Collections.Generic.Dictionary<string, float>();

        private static float richRowWidth;

        internal GUIStyle dimStyle;

        internal bool swingPreview;

        internal bool meleeRangeNext;

        internal GameObject swingModel;

        internal Quaternion swingBaseRot;

        internal Vector3 swingBasePos;

        internal Vector3 swingGrip;

        internal float swingClock;

        internal bool swingHitDone;

        internal float swingPlanLength;

        internal int dummyMode;

        internal static readonly string[] DummyNames = new string[0];

        internal string lastFieldSearch;

        internal GUIStyle searchRow;

        internal GUIStyle valueShadow;

        internal const float SmokeSpeed = 2f;

        internal const float SmokeFightTime = 25f;

        internal const float SmokeTryLimit = 45f;

        internal List<SmokeItem> smokeQueue;

        internal int smokeIndex;

        internal bool smokeRunning;

        internal bool smokeItemRunning;

        internal float smokeItemStart;

        internal float smokeNextAt;

        internal Landfall.TABS.UnitBlueprint smokeHost;

        internal Landfall.TABS.UnitBlueprint smokeBlueprint;

        internal Dictionary<string, string> smokePowersBefore;

        internal int smokeErrors0;

        internal int smokeErrorList0;

        internal float smokeMinFps;

        internal int smokeSlowFrames;

        internal int smokeProblems;

        private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> statsRows;

        private string statsTitle;

        private object statsAsset;

        private AssetType statsType;

        internal UnityEngine.Vector2 statsScroll;

        internal GUIStyle smallLabel;

        /// <summary>
        /// Starts as NaN, so every comparison against it is false until a real value is stored.
        /// </summary>
        internal static float costFitA = float.NaN;

        internal static float costFitB;

        internal static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<float, float>> vanillaValues;

        internal bool dummies;

        internal int tryingSlot;

        internal float tryFireAt;

        internal float tryEndAt;

        internal float tryDummyHealth;

        internal IAbilityUnit tryPowers;

        internal float tryBusyCheck;

        internal bool tryBusy;

        internal bool slotsOpen;

        internal int dragSlot;

        internal int copySlot;
        internal Vector2 copyScroll;

        internal int bulkFaction;

        internal int bulkOp = 0;

        internal bool bulkArmed;

        internal static readonly string[] BulkOps = { "Cost +20%", "Cost -20%", "Health +25%", "Health -20%", "Size +10%", "Size -10%", "Suggested cost", "Copy ability slot", "Copy aura", "Abilities off" };

        internal Vector2 historyScroll;

        internal int wizRole;

        internal int wizElement = 0;

        internal static readonly string[] WizRoles = { "Brawler", "Archer", "Caster", "Buffer", "Tank", "Assassin", "Summoner" };

        // In the order of MakeWizardUnit's colours and sound sets (MC_Feel.SoundSetNames 2, 4, 3, 6, 7, 5, 9, 10).
        internal static readonly string[] WizElements = { "Fire", "Ice", "Lightning", "Dark", "Holy", "Wind", "Water", "Energy" };

        // One per health and size factor of MakeWizardUnit; tier 1 adds no suffix, tier 3 is a boss.
        internal static readonly string[] WizTiers = { "Weak", "Normal", "Elite", "Boss" };

        internal static System.Collections.Generic.Dictionary<AssetType, System.Collections.Generic.HashSet<string>> listFavs;

        internal static bool favouritesOnly;

        internal bool moreOpen;

        internal Rect moreRect;

        internal bool bulkOpen;

        internal bool historyOpen;

        internal bool wizardOpen;

        /// <summary>
        /// Static and public, so the selected tab is shared by all instances; it starts as "ALL",
        /// the first entry of Tabs.
        /// </summary>
        public static string Tab = "ALL";

        internal static readonly string[] Tabs = { "ALL", "LOOKS" };

        // the unit form's top-level groups and lists (MC_AssetHandler_Unit.InitFields), Unit Powers last
        internal static readonly System.Collections.Generic.HashSet<string> TopGroups = new System.Collections.Generic.HashSet<string>
        {
            "Unit Main", "UnitBase", "GooglyEyes", "Chubbyness", "Combat Main", "Unit Movement", "Props", "CombatMoves", "Unit Sounds", "Riders", "MCUnitPowers"
        };

        // the groups right under Unit Powers (MC_UnitPowerStore.AddGroups): the categories, and the sections without one
        internal static readonly System.Collections.Generic.HashSet<string> PowerGroups = new System.Collections.Generic.HashSet<string>
        {
            "MCX_cat_Abilities", "MCX_cat_Passives", "MCX_cat_Boss", "MCU_mount", "MCU_looks", "MCU_move", "MCU_tier"
        };

        /// <summary>
        /// Only "LOOKS" has an entry here; its five names are a subset of TopGroups, and "ALL" has
        /// no entry.
        /// </summary>
        internal static readonly System.Collections.Generic.Dictionary<string, string[]> TabTop = new System.Collections.Generic.Dictionary<string, string[]>
        {
            { "LOOKS", new[] { "UnitBase", "GooglyEyes", "Chubbyness", "Props", "MCUnitPowers" } }
        };

        /// <summary>
        /// Starts empty; nothing is added to it here.
        /// </summary>
        internal static readonly System.Collections.Generic.Dictionary<string, string[]> TabPowers = new System.Collections.Generic.Dictionary<string, string[]>();

        internal float tabsExtra;

        internal static readonly int[] TabFonts = { 20 };

        internal bool focusSearchNext;

        private int warnCount;

        private object warnUnit;

        /// <summary>
        /// Registers the preview and Editor2 buttons. add takes the label, click action,
        /// highlighted state and tip, and more collects entries for the MORE menu. The light,
        /// backdrop and turntable buttons appear whenever no test runs, while the gizmo, section,
        /// look and spawn-effect buttons need an edited unit.
        /// </summary>
        internal void Ed2Buttons(System.Action<string, System.Action, bool, string> add, System.Collections.Generic.List<MC_EditorTools.ToolButton> more, Landfall.TABS.UnitBlueprint editedUnit)
        {
            // During a test fight no button from this method is offered.
            if (testRunning) return;
            if (editedUnit != null)
            {
                // The label carries the current gizmo mode name, and the button is highlighted for
                // any mode above 0.
                add("GIZMO: " + MC_Ed2Gizmo.ModeNames[MC_Ed2Gizmo.Mode], MC_Ed2Gizmo.Cycle, MC_Ed2Gizmo.Mode > 0,
                    "Handles drawn over the preview: drag them to move, turn or size the left weapon, right weapon or a prop (click again for the next kind). Shift = faster, Ctrl = finer.");
            }
            add("LIGHT: " + MC_Ed2Stage.LightNames[MC_Ed2Stage.LightMode], MC_Ed2Stage.NextLight, MC_Ed2Stage.LightMode > 0,
                "Lighting of the preview: default, day, night, studio or sunset. Only the preview changes.");
            // Event.current can be null outside a GUI event, so the null check keeps the click
            // from throwing and then treats it as a plain click going forward.
            add("BG: " + MC_Ed2Backdrop.Names[MC_Ed2Backdrop.Mode],
                delegate { MC_Ed2Backdrop.Next(Event.current != null && Event.current.shift); },
                MC_Ed2Backdrop.Mode > 0,
                "Background behind the preview: TABS's own skies (forest cliffs, Renaissance, Viking, dusk, starry night), a blue sky or sunset, or a white, dark or green-screen studio. Shift-click goes back. Kept for next time.");
            add(MC_Ed2Stage.Turntable ? "TURNTABLE ON" : "TURNTABLE",
                delegate { MC_Ed2Stage.Turntable = !MC_Ed2Stage.Turntable; },
                MC_Ed2Stage.Turntable, "Keeps turning the preview around the item (let go of the mouse to see it turn).");
            // Past this point every button needs a unit, so only the preview buttons are added
            // when nothing is edited.
            if (editedUnit == null) return;
            // Editor2's whole-section clipboard.
            more.Add(new MC_EditorTools.ToolButton { Label = "COPY / PASTE SECTION", On = ed2Window == 1, Click = delegate { ed2Window = ed2Window == 1 ? 0 : 1; ed2Groups = null; }, Tip = "Copy a whole section (a weapon, a prop, the body sizes, a Unit Powers section...) and paste it onto this or another unit." });
            // Clicking while this window is shown sets ed2Window to 0 and closes it; clicking from
            // window 0 or 1 switches straight to the presets.
            more.Add(new MC_EditorTools.ToolButton { Label = "LOOK PRESETS", On = ed2Window == 2, Click = delegate { ed2Window = ed2Window == 2 ? 0 : 2; }, Tip = "Save how this unit looks (body, colours, props, sizes, looks settings) under a name and put that look on another unit." });
            // The unit's own spawn effect, played on demand.
            if (MC_UnitPowerStore.I(editedUnit, "ed2fx.kind") > 0)
            {
                // The local copy is captured by the delegate, so the effect played is that of the
                // unit edited when the button list was built.
                Landfall.TABS.UnitBlueprint u = editedUnit;
                more.Add(new MC_EditorTools.ToolButton { Label = "PLAY SPAWN FX", Click = delegate
                {
                    // Finds the first spawned preview object that has a Unit in its children; if
                    // the list is null or none has one, PlaySpawn receives null.
                    Landfall.TABS.Unit on = null;
                    System.Collections.Generic.List<UnityEngine.GameObject> spawned = MCModelViewer._instance.DisplayModel_SpawnedList;
                    if (spawned != null) foreach (UnityEngine.GameObject spa in spawned) { on = spa != null ? spa.GetComponentInChildren<Landfall.TABS.Unit>() : null; if (on != null) break; }
                    MC_Ed2Unit.PlaySpawn(on, u);
                }, Tip = "Plays this unit's spawn effect on the preview." });
            }
        }

        /// <summary>
        /// Per-frame update for the preview stage, backdrop and gizmo; the gizmo is only made
        /// active while the preview is visible, a unit is edited and no test runs.
        /// </summary>
        internal void Ed2Tick(bool visible, bool editing, Landfall.TABS.UnitBlueprint editedUnit)
        {
            MC_Ed2Stage.Tick(visible);
            MC_Ed2Backdrop.Tick(visible);
            MC_Ed2Gizmo.Tick(visible && editing && !testRunning, editedUnit, testRunning);
            // Closes the section or look window as soon as the preview hides, the unit goes away
            // or a test starts, so it is not still open afterwards.
            if (!visible || editedUnit == null || testRunning) ed2Window = 0;
        }

        /// <summary>
        /// Draws the gizmo handles and their control bar only while a unit is edited outside a test
        /// and the gizmo mode is not 0.
        /// </summary>
        internal void DrawEd2Overlay(Landfall.TABS.UnitBlueprint editedUnit, float guiScale)
        {
            if (editedUnit == null || testRunning || MC_Ed2Gizmo.Mode == 0) return;
            MC_Ed2Gizmo.Draw(this, guiScale);
            // The bar sits 196 px above StackY, raised further by tabsExtra, at the panel's right
            // edge.
            MC_Ed2Gizmo.DrawBar(this, editedUnit, PanelRight, StackY - 196f - tabsExtra);
        }

        /// <summary>
        /// Draws a 700 by 640 panel 24 px from the right of the screen at y 110; with width 1920
        /// its x is 1920 - 700 - 24 = 1196. The window body depends on ed2Window: 1 draws sections
        /// and any other value draws looks.
        /// </summary>
        internal void DrawEd2Window(Landfall.TABS.UnitBlueprint u, float width)
        {
            float right = 700f, h = 640f;
            Rect box = new Rect(width - right - 24f, 110f, right, h);
            Block(box);
            GUI.Box(box, GUIContent.none, uiBox);
            GUI.Box(box, GUIContent.none, uiBox);
            GUI.Label(new Rect(box.x + 16f, box.y + CardGap, right - 120f, 32f), ed2Window == 1 ? "COPY / PASTE SECTION" : "LOOK PRESETS", uiHeader);
            // CLOSE returns at once, so no window body is drawn in the frame it is pressed.
            if (MC_Pad.Button(new Rect(box.xMax - 90f, box.y + 12f, 74f, 30f), "CLOSE", uiButton)) { ed2Window = 0; return; }
            if (ed2Window == 1) { DrawSectionsWindow(box, u); return; }
            DrawLooksWindow(box, u);
        }

        private void DrawSectionsWindow(Rect box, Landfall.TABS.UnitBlueprint u)
        {
            // Built lazily on first draw after being cleared, rather than on every frame.
            if (ed2Groups == null) ed2Groups = MC_Ed2Sections.List();
            string title = MC_Ed2Sections.ClipTitle;
            // With nothing copied the label explains the copy-then-paste steps; otherwise it names
            // the copied section and how many values it holds.
            GUI.Label(new Rect(box.x + 16f, box.y + 46f, box.width - 32f, 44f), title == null ? "Nothing copied yet. COPY on a section, open another unit, then PASTE on the same section." : "Copied: " + title + " (" + MC_Ed2Sections.ClipCount + " values). PASTE puts them on the same section of this unit.", uiSmallLabel());
            ed2Filter = GUI.TextField(new Rect(box.x + 16f, box.y + 92f, box.width - 32f, 34f), ed2Filter ?? "", uiField);
            float row = 40f;
            // Filtering is a case-insensitive substring test on DisplayName. An empty filter keeps
            // every group, and a group with no DisplayName is dropped by any non-empty filter even
            // though its row would show ParamName.
            string f = (ed2Filter ?? "").ToLowerInvariant();
            List<KeyValuePair<GarneNo.Fields.MC_UIGroup, int>> visible = new List<KeyValuePair<GarneNo.Fields.MC_UIGroup, int>>();
            foreach (var e in ed2Groups)
            {
                if (f.Length > 0 && !(e.Key.DisplayName ?? "").ToLowerInvariant().Contains(f)) continue;
                visible.Add(e);
            }
            Rect area = new Rect(box.x + 12f, box.y + 134f, box.width - 24f, box.height - 146f);
            // Content height is one 40 px row per visible group, so 12 matches give 480 px of
            // scrollable content.
            Rect content = new Rect(0, 0, area.width - 24, visible.Count * row);
            ed2Scroll = MC_Pad.BeginScroll(area, ed2Scroll, content);
            for (int i = 0; i < visible.Count; i++)
            {
                GarneNo.Fields.MC_UIGroup g = visible[i].Key;
                float y = i * row;
                // Each depth level indents the label by 18 px and narrows it by the same amount;
                // depth 2 starts at x 44. ParamName is shown when DisplayName is null.
                GUI.Label(new Rect(8 + visible[i].Value * 18, y, content.width - 280 - visible[i].Value * 18, row - 4), MC_Names.Pretty(g.DisplayName ?? g.ParamName), uiValue);
                if (MC_Pad.Button(new Rect(content.width - 250f, y, 116f, row - 4), "COPY", uiButton)) MC_Ed2Sections.Copy(g);
                // PASTE is greyed out for any section the clipboard cannot go onto.
                GUI.enabled = MC_Ed2Sections.CanPaste(g);
                if (MC_Pad.Button(new Rect(content.width - 128f, y, 116f, row - 4), "PASTE", uiButton)) MC_Ed2Sections.Paste(g);
                // Re-enabling here stops the disabled state from leaking into the next row's COPY
                // button and later controls.
                GUI.enabled = true;
            }
            MC_Pad.EndScroll();
        }

        private void DrawLooksWindow(Rect box, Landfall.TABS.UnitBlueprint u)
        {
            GUI.Label(new Rect(box.x + 16f, box.y + 46f, box.width - 32f, 60f), "A look is the base and its colours, eyes, body sizes, props and sizes, and the looks settings of Unit Powers. APPLY replaces those on this unit (weapons, abilities and stats stay). REVERT in the toolbar undoes it.", uiSmallLabel());
            ed2PresetName = GUI.TextField(new Rect(box.x + 16f, box.y + 112f, box.width - 250f, 36f), ed2PresetName ?? "", uiField);
            // SAVE is disabled for an empty or whitespace-only name. The look is stored under the
            // trimmed name, and the field is cleared afterwards.
            GUI.enabled = !string.IsNullOrEmpty((ed2PresetName ?? "").Trim());
            if (MC_Pad.Button(new Rect(box.xMax - 226f, box.y + 112f, 210f, 36f), "SAVE THIS LOOK", uiButtonPrimary ?? uiButton)) { MC_Ed2Looks.Save(u, ed2PresetName.Trim()); ed2PresetName = ""; }
            GUI.enabled = true;
            // The names are fetched again every frame, so saves and deletes show up without any
            // refresh.
            List<string> names = MC_Ed2Looks.Names();
            float row = 46f;
            Rect area = new Rect(box.x + 12f, box.y + 160f, box.width - 24f, box.height - 172f);
            // At least one row of height is reserved so the "No saved looks yet." label has room
            // when the list is empty.
            Rect content = new Rect(0, 0, area.width - 24f, Mathf.Max(1, names.Count) * row);
            ed2Scroll = MC_Pad.BeginScroll(area, ed2Scroll, content);
            if (names.Count == 0) GUI.Label(new Rect(8, 0, content.width, 40), "No saved looks yet.", uiValue);
            for (int i = 0; i < names.Count; i++)
            {
                float y = i * row;
                GUI.Label(new Rect(8, y, content.width - 330f, row - 4), names[i], uiValue);
                if (MC_Pad.Button(new Rect(content.width - 320f, y, 150f, row - 6), "APPLY", uiButton)) MC_Ed2Looks.Apply(u, names[i]);
                // Only one name can be armed at a time, so clicking DELETE on another row moves
                // the arming there instead of deleting.
                bool armed = ed2Armed == names[i];
                if (MC_Pad.Button(new Rect(content.width - 164f, y, 150f, row - 6), armed ? "SURE?" : "DELETE", armed ? uiButtonActive : uiButton))
                {
                    if (armed) { MC_Ed2Looks.Delete(names[i]); ed2Armed = null; }
                    else ed2Armed = names[i];
                }
            }
            MC_Pad.EndScroll();
        }

        /// <summary>
        /// Returns the editable fields of an ability object. The first call for a GameObject runs
        /// MC_Abilities.GetFields, and later calls reuse that list from fieldCache, which matters
        /// because measuring and drawing ask for it many times each frame.
        /// </summary>
        internal List<MC_AbilityField> FieldsFor(GameObject ability)
        {
            List<MC_AbilityField> list;
            if (!fieldCache.TryGetValue(ability, out list)) { list = MC_Abilities.GetFields(ability); fieldCache[ability] = list; }
            return list;
        }

        /// <summary>
        /// Lays out the ability window from PanelRight (1050) to at most 980 px wide, ending 16 px
        /// above the toolbar. With screen width 1920 the width is min(980, 1920 - 1050 - 24) = 846.
        /// </summary>
        internal void DrawAbilityWindow(UnitBlueprint unit, float width)
        {
            float right = PanelRight;
            float top = 110f; // starts just under the menu's top tab row
            float w = Mathf.Min(980f, width - right - 24f);
            float bottom = toolbarTop - 16f; // the toolbar wraps - never under it
            float h = bottom - top;
            Rect box = new Rect(right, top, w, h);
            Block(box);
            MC_Pad.Back(delegate { abilitiesOpen = false; }); // controller B closes this window

            GUI.Box(box, GUIContent.none, uiBox);
            GUI.Label(new Rect(right + 16f, top + CardGap, w - 32f, 32f),
                "ABILITIES - " + GarneNo.Database.MC_DatabaseMaster._instance
                    .GetDisplayNameFromItem(unit, AssetType.UNIT), uiHeader);
            GUI.Label(new Rect(right + 16f, top + 42f, w - 32f, 24f),
                "Changes apply to this unit only and are saved when you press DONE.",
                uiSmallLabel());

            // While a picker is open it takes the whole body area and the ability list is skipped
            // for this frame.
            if (pickerField != null)
            {
                DrawEffectPicker(new Rect(right + 16f, top + 72f, w - 32f, h - 88f));
                return;
            }

            // A null child array is treated like an empty one, which leads to the "no special
            // abilities" message.
            GameObject[] powers = unit.objectsToSpawnAsChildren ?? new GameObject[0];
            Rect area = new Rect(right + 16f, top + 72f, w - 32f, h - 88f);
            // The content is measured before drawing, so the scroll view knows its full height. It
            // is never shorter than the visible area.
            float measured = MeasureAbilities(powers);
            abilityScroll = MC_Pad.BeginScroll(area, abilityScroll,
                new Rect(0, 0, area.width - 20f, Mathf.Max(measured, area.height)));
            float rowY = 0f;
            float rw = area.width - 24f;

            if (powers.Length == 0)
            {
                GUI.Label(new Rect(0, rowY, rw, 28f),
                    "This unit has no special abilities. Add some under 'Special Items' first.", uiValue);
            }

            for (int i = 0; i < powers.Length; i++)
            {
                GameObject g = powers[i];
                if (g == null) continue;
                // Section keys are "A" plus the slot index. MeasureAbilities builds the same keys,
                // and openSections remembers which slots are expanded.
                string key = "A" + i;
                bool open = openSections.Contains(key);
                if (MC_Pad.Button(new Rect(0, rowY, rw, 36f), (open ? "v  " : ">  ") + MC_Abilities.DisplayName(g), uiButton)) Toggle(key);
                rowY += 42f;
                if (!open) continue;

                if (FieldsFor(g).Count == 0)
                {
                    GUI.Label(new Rect(24f, rowY, rw - 24f, 28f), "No editable settings on this ability.", uiSmallLabel());
                    rowY += 34f;
                }
                // Fields are grouped by consecutive runs of the same Path and ComponentKey, and a
                // new sub-header is drawn whenever that pair changes. The list order decides the
                // grouping, so a component whose fields are not adjacent gets more than one
                // header.
                string current = null;
                bool subOpen = false;
                foreach (MC_AbilityField f in FieldsFor(g))
                {
                    string subKey = key + "|" + f.Path + "|" + f.ComponentKey;
                    if (subKey != current)
                    {
                        current = subKey;
                        subOpen = openSections.Contains(subKey);
                        if (MC_Pad.Button(new Rect(24f, rowY, rw - 24f, 30f), (subOpen ? "v  " : ">  ") + f.ComponentLabel, uiSmall)) Toggle(subKey);
                        rowY += 34f;
                    }
                    // Fields of a collapsed component are skipped, but its header has already been
                    // drawn and counted.
                    if (!subOpen) continue;
                    DrawField(unit, i, g, f, new Rect(48f, rowY, rw - 48f, 28f));
                    rowY += 32f;
                }
                // A 6 px gap separates one ability from the next; MeasureAbilities adds the same
                // gap.
                rowY += 6f;
            }
            MC_Pad.EndScroll();
        }

        /// <summary>
        /// Computes the height DrawAbilityWindow will use by adding the same row heights: 42 per
        /// ability header, 34 for the "no settings" note, 34 per component header, 32 per field of
        /// an open component and 6 per open ability, plus 40 at the end. One open ability with a
        /// component of 3 open fields and a second collapsed component gives 42 + 34 + 96 + 34 + 6
        /// + 40 = 252. Any change to the drawing heights must be mirrored here, or the scroll range
        /// will not fit the rows.
        /// </summary>
        internal float MeasureAbilities(GameObject[] abilities)
        {
            float rowY = 0f;
            for (int i = 0; i < abilities.Length; i++)
            {
                if (abilities[i] == null) continue;
                string key = "A" + i;
                rowY += 42f;
                // Collapsed abilities add only their header row, as in the drawing loop.
                if (!openSections.Contains(key)) continue;

                if (FieldsFor(abilities[i]).Count == 0) rowY += 34f;
                string current = null;
                for (int f = 0; f < FieldsFor(abilities[i]).Count; f++)
                {
                    MC_AbilityField field = FieldsFor(abilities[i])[f];
                    string subKey = key + "|" + field.Path + "|" + field.ComponentKey;
                    if (subKey != current)
                    {
                        current = subKey;
                        rowY += 34f;
                    }
                    // The component header is counted once per run, but field rows only when that
                    // run is open.
                    if (openSections.Contains(subKey)) rowY += 32f;
                }
                rowY += 6f;
            }
            return rowY + 40f;
        }

        /// <summary>
        /// Flips a section between open and closed: Remove returns false when the key was absent,
        /// and then the key is added.
        /// </summary>
        internal void Toggle(string key)
        {
            if (!openSections.Remove(key)) openSections.Add(key);
        }

        /// <summary>
        /// Draws one labelled control chosen by the field's type: bool, enum, GameObject, Vector3,
        /// or text for anything else. Every accepted change goes through Apply with the unit, slot
        /// index and field. The label takes 45% of the row up to 300 px, so a 500 px row gives 225
        /// and an 800 px row is capped at 300.
        /// </summary>
        internal void DrawField(UnitBlueprint unit, int index, GameObject ability, MC_AbilityField field, Rect row)
        {
            float labelW = Mathf.Min(300f, row.width * 0.45f);
            GUI.Label(new Rect(row.x, row.y, labelW, row.height), field.Field.Name, uiLabel);
            Rect control = new Rect(row.x + labelW, row.y, row.width - labelW, row.height);

            object value = MC_Abilities.GetValue(ability, field);
            Type t = field.Field.FieldType;
            // Text buffers are keyed by slot index and field key, so the same field on two ability
            // slots keeps separate typed text.
            string textKey = index + "|" + field.Key;

            if (t == typeof(bool))
            {
                // A value that is not a bool shows as OFF, and clicking it applies true.
                bool on = value is bool && (bool)value;
                if (MC_Pad.Button(new Rect(control.x, control.y, 90f, control.height), on ? "ON" : "OFF", on ? uiButtonActive : uiSmall))
                {
                    Apply(unit, index, field, !on);
                }
            }
            else if (t.IsEnum)
            {
                if (MC_Pad.Button(control, value != null ? value.ToString() : "-", uiSmall))
                {
                    Array names = Enum.GetValues(t);
                    // Steps to the next enum value and wraps around; with 3 values, the one at
                    // index 2 goes to (2 + 1) % 3 = 0. A value not found gives IndexOf -1, so the
                    // first value is chosen.
                    int at = (Array.IndexOf(names, value) + 1) % names.Length;
                    Apply(unit, index, field, names.GetValue(at));
                }
            }
            else if (t == typeof(GameObject))
            {
                GameObject current = value as GameObject;
                if (MC_Pad.Button(new Rect(control.x, control.y, control.width - 44f, control.height), current != null ? current.name : "None", uiSmall))
                {
                    // Clicking the name only opens the picker; the value changes later through the
                    // picker, not here.
                    pickerUnit = unit;
                    pickerIndex = index;
                    pickerField = field;
                    pickerSearch = "";
                    pickerScroll = Vector2.zero;
                }
                if (MC_Pad.Button(new Rect(control.x + control.width - 38f, control.y, 38f, control.height), "X", uiSmall))
                {
                    // The X button sets the reference to null.
                    Apply(unit, index, field, null);
                }
            }
            else if (t == typeof(Vector3))
            {
                Vector3 v = value is Vector3 ? (Vector3)value : Vector3.zero;
                // Three equal cells with 6 px gaps: (width - 12) / 3 each.
                float cell = (control.width - 12f) / 3f;
                float[] parts = { v.x, v.y, v.z };
                bool changed = false;
                for (int i = 0; i < 3; i++)
                {
                    string ck = textKey + "|" + i;
                    string shown;
                    // Once the user has typed into a cell, its buffer is shown instead of the
                    // stored value, so text like "1." or "-" stays while it is being typed.
                    // Otherwise the value shows with up to three decimals in invariant culture.
                    if (!textBuffers.TryGetValue(ck, out shown)) shown = parts[i].ToString("0.###", CultureInfo.InvariantCulture);
                    string edited = MC_Pad.TextField(new Rect(control.x + i * (cell + 6f), control.y, cell, control.height), shown, uiField);
                    if (edited != shown)
                    {
                        textBuffers[ck] = edited;
                        float n;
                        // Only cells that parse replace their component. The others keep their
                        // current value, and the whole vector is applied if any cell parsed.
                        if (float.TryParse(edited, NumberStyles.Float, CultureInfo.InvariantCulture, out n)) { parts[i] = n; changed = true; }
                    }
                }
                if (changed) Apply(unit, index, field, new Vector3(parts[0], parts[1], parts[2]));
            }
            else
            {
                string text;
                // Without a buffer, floats show with up to three decimals in invariant culture and
                // other types use MC_Abilities.Format.
                if (!textBuffers.TryGetValue(textKey, out text)) text = value is float ? ((float)value).ToString("0.###", CultureInfo.InvariantCulture) : MC_Abilities.Format(value);
                string edited = MC_Pad.TextField(control, text, uiField);
                if (edited != text)
                {
                    // The raw text is kept even when it does not parse, and Apply is only called
                    // once MC_Abilities.TryParse accepts it.
                    textBuffers[textKey] = edited;
                    object parsed;
                    if (MC_Abilities.TryParse(t, edited, out parsed)) Apply(unit, index, field, parsed);
                }
            }
        }
    }
}
