using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using InControl;
using Landfall.TABS;
using GarneNo.Database;
using GarneNo.Fields;
using TFBGames;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace GarneNo
{
	public partial class MC_EditorTools : MonoBehaviour
	{
		//plays once and expires on its own; anything the ability itself spawned goes with it
		internal IEnumerator SpawnFxRoutine(GameObject template, Vector3 pos, Quaternion rot, float delay,
			MC_HitFxStyle style = null)
		{
			if (delay > 0f)
			{
				// Real time ignores the time scale, so slow-mo or a pause cannot stretch the wait.
				// The delay is capped at 2 s.
				yield return new WaitForSecondsRealtime(Mathf.Min(delay, 2f));
			}
			// The template can be destroyed during the wait.
			if (template == null) { yield break; }
			GameObject make = Instantiate(template, pos, rot);
			make.SetActive(true);
			if (style != null)
			{
				try { style.Decorate(make); }
				catch (Exception e) { Debug.LogWarning("UC++ : hit effect style preview: " + e.Message); }
			}
			fxSpawned.Add(make);
			Destroy(make, 4f);
			// Destroyed objects compare equal to null, so this prunes effects that expired
			// earlier. The one just added stays until its 4 s run out.
			fxSpawned.RemoveAll(delegate (GameObject g) { return g == null; });
		}

		internal void EnsurePreviewDummy(Vector3 pos)
		{
			previewDummies.RemoveAll(delegate (GameObject g) { return g == null; });
			if (dummyMode == 0 || testRunning) { ClearPreviewDummy(); return; }
			// A dummy stays until the mode changes. Switching mode clears it and spawns a fresh
			// one.
			if (previewDummies.Count > 0 && dummySpawnedFor == dummyMode) { return; }
			ClearPreviewDummy();
			UnitBlueprint soldier = FindVanillaUnit("SQUIRE", "PEASANT", "FARMER", "HALFLING");
			if (soldier == null) { return; }
			try
			{
				//the preview belongs in the editor's little scene, so stand it where the mouse aims it - not one
				//arbitrary step off whichever stage the editor was opened on
				Vector3 at = MC_PFx.Ground(pos + new Vector3(4f, 0f, 0f));
				// The dummy stands 4 to the right and faces left, back toward the aim point.
				GameObject[] made = soldier.Spawn(at, Quaternion.LookRotation(Vector3.left), Team.Blue, 1f);
				if (made == null) { return; }
				foreach (GameObject g in made)
				{
					if (g == null) { continue; }
					previewDummies.Add(g);
					if (g.GetComponent<Unit>() != null) { g.AddComponent<MC_TestDummy>(); if (dummyMode == 2) { g.AddComponent<MC_DummyStrafe>(); } }

				}
				// This is set only after a successful spawn. If the spawn fails it stays at -1, so
				// the next call tries again.
				dummySpawnedFor = dummyMode;
			}
			catch (Exception e) { Debug.LogWarning("UC++ : preview target failed: " + e.Message); }
		}

		//the dummy's body data, for placing per-body hurt circles on the target
		internal DataHandler PreviewDummyData()
		{
			foreach (GameObject g in previewDummies)
			{
				Unit u = g != null ? g.GetComponent<Unit>() : null;
				if (u != null && u.data != null && u.data.mainRig != null) { return u.data; }
			}
			return null;
		}

		//a projectile's launch rotation that lands it on where the unit is standing. Projectiles have no autoaim of
		//their own: the preview has to do the aiming, which for a unit that runs means solving for where it will BE
		//instead of where it is. Slower or straight-flying shots still need their arc, hence the gravity term.
		internal static Quaternion AimAt(GameObject projectile, Vector3 start, Vector3 target, Vector3 targetVelocity)
		{
			MoveTransform move = projectile.GetComponentInChildren<MoveTransform>(true);
			float speed = move != null ? move.selfImpulse.magnitude : 0f;
			float gravity = move != null ? Mathf.Max(0f, move.gravity) : 0f;
			if (speed < 1f) { return Quaternion.LookRotation(target - start); }
			//a moving unit is where it will be when the shot arrives, which itself depends on the shot's flight time
			Vector3 aimAt = target;
			// Three passes of predict-then-retime are enough to settle. Example: a target 30 away
			// at speed 60 takes 0.5 s, so at 5 per second sideways it leads by 2.5; the next pass
			// barely changes that.
			for (int i = 0; i < 3; i++)
			{
				float flight = (aimAt - start).magnitude / speed;
				aimAt = target + targetVelocity * flight;
			}
			Vector3 delta = aimAt - start;
			Vector3 flat = new Vector3(delta.x, 0f, delta.z);
			float dist = flat.magnitude;
			float drop = delta.y;
			if (gravity < 0.01f || dist < 0.1f)
			{
				return Quaternion.LookRotation(delta);
			}
			//the standard ballistic angle: raise the barrel far enough to clear the drop over that distance
			float s2 = speed * speed;
			float under = s2 * s2 - gravity * (gravity * dist * dist + 2f * drop * s2);
			// Negative under the root means the target is out of reach at this speed, so it falls
			// back to 45 degrees, the longest-range angle. Otherwise it takes the lower root, the
			// flatter shot. Example: speed 20, gravity 10, flat distance 20, no drop gives under
			// 120000, so atan((400 - 346.4) / 200) is about 15 degrees, which lands at exactly 20.
			float angle = under >= 0f ? Mathf.Atan((s2 - Mathf.Sqrt(under)) / (gravity * dist)) : 0.7853982f;
			return Quaternion.LookRotation(flat.normalized * Mathf.Cos(angle) + Vector3.up * Mathf.Sin(angle));
		}

		internal void ClearPreviewDummy()
		{
			foreach (GameObject g in previewDummies) { if (g != null) { Destroy(g); } }
			previewDummies.Clear();
			// -1 matches no mode, so the next EnsurePreviewDummy spawns again.
			dummySpawnedFor = -1;
		}

		internal void ClearFx()
		{
			ClearPreviewDummy();
			foreach (GameObject g in fxSpawned) { if (g != null) { Destroy(g); } }
			fxSpawned.Clear();
		}

		//centre of the whole model, from the renderers (the root's own position is wherever the pivot sits)
		internal static Vector3 BoundsCenter(GameObject go)
		{
			Renderer[] rends = go.GetComponentsInChildren<Renderer>(false);
			if (rends.Length == 0) { return go.transform.position; }
			Bounds b = rends[0].bounds;
			// The bounds are grown from the first renderer's bounds. Starting from a default
			// Bounds would pull the centre toward the world origin.
			for (int i = 1; i < rends.Length; i++) { b.Encapsulate(rends[i].bounds); }
			return b.center;
		}

		//the gallery ids and comments can stay buried in the menu, but the finder has to search what is shown
		internal static string CleanLabel(MC_UIElement e, out string options)
		{
			options = null;
			string label = e.DisplayName ?? "";
			string nice = MC_AbilityEd.Label(e.ParamName);
			if (!string.IsNullOrEmpty(nice)) { label = nice; }
			if (e.ParamType == UI_FieldType.DROPDOWN)
			{
				int colon = label.IndexOf(':');
				// Only the first colon splits. A label that starts with a colon is kept whole.
				if (colon > 0) { options = label.Substring(colon + 1); label = label.Substring(0, colon); }
			}
			return label.Trim();
		}

		//where a setting lives: the words of its section's titles, so similar names inside different sections can
		//be told apart in the list (and the words you typed show up in it)
		internal static string PathOf(MC_UIElement e)
		{
			List<string> parts = new List<string>();
			for (MC_UIElement up = e.ParentElement; up != null; up = up.ParentElement)
			{
				string t = MC_AbilityEd.Header(up.ParamName) ?? up.DisplayName;
				if (!string.IsNullOrEmpty(t) && up.ParentElement != null)
				{
					// Titles over 28 characters are cut to 27 plus a dot. The top-level element is
					// left out of the path.
					parts.Insert(0, t.Length > 28 ? t.Substring(0, 27) + "." : t);
				}
			}
			return string.Join(" > ", parts.ToArray());
		}

		//every setting whose name, or one of its dropdown options, holds the typed words; the list stops at 60
		internal void FindFields(MC_UIElement e, string q)
		{
			// Each call adds at most one hit, so the list stops at exactly 60. The query must
			// already be lower case.
			if (e == null || fieldHits.Count >= 60) { return; }
			if (e.ParentElement != null)
			{
				string options;
				string label = CleanLabel(e, out options);
				string where = PathOf(e);
				// A label match wins. The options are searched only when the label misses, and at
				// most one hit is added per setting.
				if (label.ToLowerInvariant().Contains(q))
				{
					fieldHits.Add(new KeyValuePair<MC_UIElement, string>(e,
						"<b>" + label + "</b>   <color=#ffffff88>" + where + "</color>"));
				}
				else if (options != null)
				{
					foreach (string option in options.Split('/'))
					{
						if (option.ToLowerInvariant().Contains(q))
						{
							fieldHits.Add(new KeyValuePair<MC_UIElement, string>(e,
								"<b>" + label + "</b> = " + option + "   <color=#ffffff88>" + where + "</color>"));
							break;
						}
					}
				}
			}
			if (e.ChildList == null) { return; }
			foreach (MC_UIElement child in e.ChildList) { FindFields(child, q); }
		}

		//the menu only exists once its sections have been filled in, so a search builds them first
		internal static void BuildForSearch(MC_UIGroup root)
		{
			double start = MC_LoadTiming.Now;
			UnitBlueprint u = MCCreatorController._instance.ActiveAsset as UnitBlueprint;
			// With no unit open, up to 32 slots are built.
			int shown = u != null ? MC_AbilityCatalog.ShownSlots(u) : 32;
			//building a deep section fires the live preview hooks along the way, and finding a setting should not
			//reset the stance on the way - the real edits already refreshed it when they happened
			bool paused = MCCreatorController._instance.PauseRefresh;
			MCCreatorController._instance.PauseRefresh = true;
			int built;
			try
			{
				//the ability slots past the ones the unit shows are skipped
				built = MC_UIGroup.FillAll(root, delegate (MC_UIGroup g)
				{
					int n;
					// "MCU_ab" is 6 characters long, so what follows is the slot number. Names
					// without a number after it are always built.
					return g.ParamName != null && g.ParamName.StartsWith("MCU_ab")
						&& int.TryParse(g.ParamName.Substring(6), out n) && n > shown;
				});
			}
			finally { MCCreatorController._instance.PauseRefresh = paused; }
			if (built > 0) { MC_LoadTiming.Log("field search built " + built + " sections in " + MC_LoadTiming.Ms(start)); }
		}

		internal void DrawFieldSearch()
		{
			MC_FieldHolder holder = MC_FieldMaster._instance.GetEditFieldHolder();
			if (holder == null || holder.RootField == null) { return; }
			if (searchRow == null)
			{
				searchRow = new GUIStyle(uiButton) { alignment = TextAnchor.MiddleLeft, richText = true, fontSize = 17,
					clipping = TextClipping.Clip, padding = new RectOffset(12, 8, 2, 2) };
			}
			//the same cards as the menus: quiet charcoal, soft edge
			Rect box = new Rect(PanelRight, StackY - 96f, SearchWidth, 40f);
			Block(box);
			GUI.SetNextControlName("MC_FieldSearch");
			fieldSearch = GUI.TextField(box, fieldSearch ?? "", uiField);
			if (focusSearchNext)
			{
				focusSearchNext = false;
				// Focus is set after the field is drawn, so the named control exists by then.
				GUI.FocusControl("MC_FieldSearch");
			}
			bool typing = GUI.GetNameOfFocusedControl() == "MC_FieldSearch";
			//nothing placeholds the box, so say what it is for while it is empty and unfocused
			if (string.IsNullOrEmpty(fieldSearch) && !typing)
			{
				GUI.Label(new Rect(box.x + 10f, box.y, box.width, box.height), "Find a setting...", uiSmallLabel());
			}

			string q = (fieldSearch ?? "").Trim().ToLowerInvariant();
			// The tree is rebuilt and searched only when the query changes, because the build can
			// be slow. Fewer than 2 characters searches nothing.
			if (q != lastFieldSearch)
			{
				lastFieldSearch = q;
				fieldHits.Clear();
				if (q.Length >= 2) { BuildForSearch(holder.RootField); FindFields(holder.RootField, q); }
			}
			if (q.Length < 2) { return; }
			Event e = Event.current;
			//Enter goes to the top match, and taking it back to the game would be a surprise
			if (typing && e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter))
			{
				if (fieldHits.Count > 0) { e.Use(); Reveal(fieldHits[0].Key); return; }
			}
			//Esc clears the strip instead of closing the editor (anyone who wants to close can click out)
			if (typing && e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
			{
				e.Use();
				fieldSearch = "";
				GUI.FocusControl(null);
				return;
			}

			//the matches open upward from the box, like the manage tab's picker lists
			int n = Mathf.Min(fieldHits.Count, 12);
			if (n == 0)
			{
				Rect none = new Rect(box.x, box.y - 40f, box.width, 36f);
				Block(none);
				GUI.Label(none, "  Nothing found", uiSmallLabel());
				return;
			}
			for (int i = 0; i < n; i++)
			{
				Rect row = new Rect(box.x, box.y - (i + 1) * 40f, Mathf.Clamp(GuiRight - box.x, box.width, 900f), 36f);
				Block(row);
				if (MC_Pad.Button(row, fieldHits[i].Value, searchRow)) { Reveal(fieldHits[i].Key); return; }
			}
		}

		//opens every group on the way down, then scrolls the list so the setting is in view with a flash on it
		internal void Reveal(MC_UIElement target)
		{
			fieldSearch = "";
			// Null never equals a query, so the next frame recomputes the hits.
			lastFieldSearch = null;
			fieldHits.Clear();
			GUI.FocusControl(null);
			try
			{
				List<MC_UIGroup> path = new List<MC_UIGroup>();
				for (MC_UIElement up = target.ParentElement; up != null; up = up.ParentElement)
				{
					MC_UIGroup g = up as MC_UIGroup;
					if (g != null) { path.Insert(0, g); }
				}
				if (target is MC_UIGroup) { path.Add((MC_UIGroup)target); }
				// The path runs root first, so each outer group is open before its inner one is
				// toggled. Groups that are already open stay open.
				foreach (MC_UIGroup g in path)
				{
					//HeadVisible, not activeInHierarchy: a whole ability slot's headers can be hidden while the unit
					//has no ability there. (The element being revealed has to be rendered, so: open the slot.)
					if (!g.IsOpen && g.FieldItem != null && g.FieldItem.HeadVisible) { g.Toggle(); }
				}
				StartCoroutine(ScrollTo(target));
			}
			catch (Exception e) { Debug.LogWarning("UC++ : find setting failed: " + e.Message); }
		}

		internal IEnumerator ScrollTo(MC_UIElement target)
		{
			// Waiting one frame lets the groups just opened lay out before any positions are read.
			yield return null;
			GameObject obj = target.FieldItem != null ? target.FieldItem.fieldObject : null;
			if (obj == null) { yield break; }
			if (!obj.activeInHierarchy)
			{
				MC_Banner.Show("That setting is hidden right now (turn its section on first)", Color.white);
				yield break;
			}
			Canvas.ForceUpdateCanvases();
			RectTransform rt = obj.GetComponent<RectTransform>();
			ScrollRect sr = obj.GetComponentInParent<ScrollRect>();
			if (rt != null && sr != null && sr.content != null)
			{
				RectTransform content = sr.content;
				RectTransform view = sr.viewport != null ? sr.viewport : sr.GetComponent<RectTransform>();
				//my distance below the content's top edge
				Vector3 local = content.InverseTransformPoint(rt.position);
				float below = content.rect.yMax - local.y;
				// Example: content 2000 tall and a view of 800 gives a range of 1200. An item 1000
				// down wants 1000 - 240 = 760, so the position is 1 - 760/1200, about 0.37 (1 is
				// the top).
				float range = content.rect.height - view.rect.height;
				// A range of 1 or less means the content fits in the view, so there is nothing to
				// scroll.
				if (range > 1f)
				{
					//leave a bit above it, so there is a wee sense of where it sits in the group
					float want = Mathf.Clamp(below - view.rect.height * 0.3f, 0f, range);
					sr.verticalNormalizedPosition = 1f - want / range;
				}
			}
			//flash a highlight on the label so the eye finds it
			Graphic flash = obj.GetComponentInChildren<Graphic>();
			if (flash != null)
			{
				Outline o = flash.gameObject.AddComponent<Outline>();
				o.effectColor = new Color(1f, 0.85f, 0.2f, 1f);
				o.effectDistance = new Vector2(4f, -4f);
				yield return new WaitForSecondsRealtime(2f);
				// The outline can already be gone by the end of the wait.
				if (o != null) { Destroy(o); }
			}
		}

		//floats the current tooltip (or toolbar hint) next to the cursor
		internal void DrawTooltip()
		{
			string text = MC_Tooltip.Current;            //what is being hovered right now
			bool fromBar = false;
			// A hovered tooltip shows only after 0.35 s. The toolbar hint fills the gap until
			// then.
			if (string.IsNullOrEmpty(text) || Time.unscaledTime - MC_Tooltip.Since < 0.35f)
			{
				if (string.IsNullOrEmpty(toolbarTip)) { return; }
				text = toolbarTip;
				fromBar = true;
			}
			if (tipStyle == null)
			{
				tipStyle = new GUIStyle(uiValue) { fontSize = 22, wordWrap = true, padding = new RectOffset(10, 10, 6, 6) };
				tipStyle.normal.background = Solid(new Color(0.12f, 0.12f, 0.12f, 0.95f));
			}
			float sc = Screen.height / 1080f;             //cursor lives in pixels; the GUI canvas is the 1080p design
			// Input measures y from the bottom and the GUI from the top. Example: at 1440 pixels
			// tall, sc is 1.333, and the bottom edge maps to y 1080.
			Vector2 cur = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) / sc;
			float w = 460f;
			float h = tipStyle.CalcHeight(new GUIContent(text), w);
			float screenW = Screen.width / Mathf.Max(0.01f, sc);
			//toolbar hints go above the cursor, field tooltips below it
			float x = Mathf.Min(cur.x + 18f, screenW - w - 10f);
			float y = fromBar ? cur.y - h - 22f : cur.y + 14f;
			GUI.Box(new Rect(x, y, w, h), text, tipStyle);
		}

		internal GUIStyle uiValueShadow()
		{
			if (valueShadow == null) { valueShadow = new GUIStyle(uiValue) { fontSize = 20 }; }
			return valueShadow;
		}

		//how wide the find box is right now: tracks the right edge of the layout, so it still reads as part of the
		//panels when a few more columns have opened and the panels have moved right
		internal static float SearchWidth
		{
			get { return Mathf.Clamp(GuiRight - PanelRight - CardMinW, 260f, 520f); }
		}

		//the list of testable units: mirror matches (vs itself), a game unit of similar cost, or any game or custom unit
		internal void PickOpponent()
		{
			List<Landfall.TABS.UnitBlueprint> units = new List<Landfall.TABS.UnitBlueprint>();
			foreach (Landfall.TABS.IDatabaseEntity e in MC_DatabaseMaster._instance.db.UnitList)
			{
				Landfall.TABS.UnitBlueprint u = e as Landfall.TABS.UnitBlueprint;
				if (u != null && u.UnitBase != null)
				{
					units.Add(u);
				}
			}
			//sorted by the names shown in the list
			units.Sort(delegate (Landfall.TABS.UnitBlueprint a, Landfall.TABS.UnitBlueprint b)
			{
				return string.Compare(OpponentName(a), OpponentName(b), StringComparison.OrdinalIgnoreCase);
			});
			// The first two entries are fixed, so unit i sits at i + 2, and the callback maps back
			// with n - 2.
			string[] names = new string[units.Count + 2];
			names[0] = "Mirror match (same unit)";
			names[1] = "Game unit of similar cost";
			int picked = opponentSimilar ? 1 : 0;
			for (int i = 0; i < units.Count; i++)
			{
				names[i + 2] = OpponentName(units[i]);
				if (!opponentSimilar && units[i] == opponent) { picked = i + 2; }
			}
			OpenOptionPicker("Test opponent", names, picked, delegate (int n)
			{
				opponentSimilar = n == 1;
				opponent = n <= 1 ? null : units[n - 2];
			});
		}

		internal static string OpponentName(Landfall.TABS.UnitBlueprint u)
		{
			string nice = MC_Names.Pretty(MC_DatabaseMaster._instance.GetDisplayNameFromItem(u, AssetType.UNIT));
			//a single-word vanilla name reads as one word ("Berserkertroll"); put the break back
			if (MC_DatabaseMaster._instance.IsVanilla(u.Entity.GUID) && nice.IndexOf(' ') < 0)
			{
				// This puts a space wherever a lower-case letter meets a capital, for example
				// "ShieldBearer" becomes "Shield Bearer".
				nice = Regex.Replace(nice, "(?<=[a-z])(?=[A-Z])", " ");
			}
			string cat = MC_Names.Category(u.Entity.Name, u.Entity.GUID, AssetType.UNIT);
			return string.IsNullOrEmpty(cat) ? nice : nice + "   (" + MC_Names.Pretty(cat) + ")";
		}

		//ctrl+shift+F10 toggles the smoke test from anywhere; it needs a unit open to wear each ability
		internal void SmokeKeys()
		{
			bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
			bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
			if (ctrl && shift && Input.GetKeyDown(KeyCode.F10))
			{
				if (smokeRunning) { FinishSmoke("stopped by hand"); }
				else { StartSmoke(true, true); }
			}
		}

		public void StartSmoke(bool abilities, bool premades)
		{
			// Only one kind of run can go at a time.
			if (smokeRunning || testRunning || balanceRunning || arenaRunning) { return; }
			UnitBlueprint host = MCCreatorController._instance.ActiveAsset as UnitBlueprint;
			if (host == null)
			{
				MCCreator._instance.Message_OK("Smoke test: open a unit in UC++ first (its abilities are borrowed and put back).");
				return;
			}
			smokeQueue = new List<SmokeItem>();
			if (abilities)
			{
				for (int a = 0; a < MC_AbilityCatalog.Actions.Length; a++)
				{
					smokeQueue.Add(new SmokeItem { Name = "ability " + MC_AbilityCatalog.Actions[a].Name, Action = a });
				}
			}
			if (premades)
			{
				foreach (IDatabaseEntity e in MC_DatabaseMaster._instance.db.UnitList)
				{
					UnitBlueprint u = e as UnitBlueprint;
					if (u != null && u.Entity != null && MC_Hooks.Premade(u.Entity.Name) && MC_DatabaseMaster._instance.IsOwn(u))
					{
						smokeQueue.Add(new SmokeItem { Name = "premade " + u.Entity.Name, Unit = u });
					}
				}
			}
			smokeHost = host;
			Dictionary<string, string> had = MC_UnitPowerStore.Get(host, false);
			// The snapshot has to be its own copy, because every item clears and rewrites the
			// stored dictionary in place.
			smokePowersBefore = had != null ? new Dictionary<string, string>(had) : null;
			smokeSlowMoBefore = slowMo;
			smokeIndex = 0;
			smokeProblems = 0;
			smokeReport.Length = 0;
			smokeReport.AppendLine("UC++ smoke test " + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + ", "
				+ smokeQueue.Count + " items, host unit " + host.Entity.Name);
			smokeReport.AppendLine("Columns: result | item | errors | lowest fps | frames over 100 ms | seconds");
			smokeRunning = true;
			// The first item starts on the next tick.
			smokeNextAt = Time.unscaledTime;
			MC_Debug.Crumb("smoke", "smoke test started (" + smokeQueue.Count + " items)");
		}

		internal void SmokeTick()
		{
			if (!smokeRunning) { return; }
			if (smokeItemRunning)
			{
				//the first half second (loading in) does not count toward the frame rate
				if (Time.unscaledTime - smokeItemStart > 0.5f)
				{
					// Example: a 0.05 s frame counts as 20 fps. The floor on the delta keeps a
					// zero-length frame from dividing by zero.
					float fps = 1f / Mathf.Max(0.0001f, Time.unscaledDeltaTime);
					smokeMinFps = Mathf.Min(smokeMinFps, fps);
					if (Time.unscaledDeltaTime > 0.1f) { smokeSlowFrames++; }
				}
				SmokeItem cur = smokeQueue[smokeIndex];
				float limit = cur.Unit != null ? SmokeFightTime : SmokeTryLimit;
				//past half the limit and a few seconds more counts as hung, so a hang cannot stop the run
				bool hung = Time.unscaledTime - smokeItemStart > limit / 2f + 5f;
				//a fight is over once it has a result or has run its full time
				bool fightOver = cur.Unit != null && (testResult != null || Time.time - testStartTime > SmokeFightTime);
				if (testRunning && !hung && !fightOver) { return; }
				if (testRunning) { StopTest(false); }
				RecordSmoke(cur, hung && cur.Unit == null);
				smokeItemRunning = false;
				smokeIndex++;
				// There is a 0.4 s gap before the next item starts.
				smokeNextAt = Time.unscaledTime + 0.4f;
				return;
			}
			if (Time.unscaledTime < smokeNextAt) { return; }
			if (smokeIndex >= smokeQueue.Count) { FinishSmoke("done"); return; }
			//the unit being worn must still be the open one - every ability is put on it
			if (MCCreatorController._instance.ActiveAsset as UnitBlueprint != smokeHost)
			{
				FinishSmoke("the open unit changed");
				return;
			}
			RunSmokeItem(smokeQueue[smokeIndex]);
		}

		internal void RunSmokeItem(SmokeItem item)
		{
			// These are baselines, so RecordSmoke counts only the errors raised by this item.
			smokeErrors0 = MC_Debug.ErrorCount;
			smokeErrorList0 = MC_Debug.Errors().Count;
			smokeMinFps = 999f;
			smokeSlowFrames = 0;
			smokeItemStart = Time.unscaledTime;
			slowMo = 2f;                          //half speed, so the whole effect is seen start to finish
			smokeItemRunning = true;
			try
			{
				if (item.Unit != null)
				{
					//a premade is tested as what it is (it wears its own powers)
					smokeBlueprint = item.Unit;
					StartTest();
					// smokeBlueprint is set only for the StartTest call, and it is cleared on
					// failure too.
					smokeBlueprint = null;
				}
				else
				{
					//the ability goes on the unit and is fired at power 1 - a shot or a swing, whichever it is
					SetSmokeSlot(item.Action);
					StartTry(1);
				}
			}
			catch (Exception e)
			{
				smokeBlueprint = null;
				MC_Debug.Caught("smoke " + item.Name, e);
			}
			//nothing was started (no bodies, no stadium) - count it so the run moves on
			if (!testRunning) { smokeItemStart -= 1000f; }
		}

		internal void SetSmokeSlot(int action)
		{
			SetTrySlot(smokeHost, action);
		}

		//clears the unit's ability slots and puts the one ability in slot 1: on, fired by hand, at value 6, with
		//the catalogue's default amounts
		internal void SetTrySlot(UnitBlueprint host, int action)
		{
			Dictionary<string, string> p = MC_UnitPowerStore.Get(host, true);
			List<string> had = new List<string>();
			// The keys are collected first and removed afterwards, because removing from a
			// Dictionary while enumerating it throws.
			foreach (string k in p.Keys) { if (k.StartsWith("ab")) { had.Add(k); } }
			foreach (string k in had) { p.Remove(k); }
			AbAction def = MC_AbilityCatalog.Actions[action];
			MC_UnitPowerStore.Set(host, "ab1.enabled", true);
			MC_UnitPowerStore.Set(host, "ab1.action", action);
			MC_UnitPowerStore.Set(host, "ab1.trigger", (int)AbTrig.BY_KEY);
			MC_UnitPowerStore.Set(host, "ab1.value", 6f);
			//the catalogue's defaults for whatever the ability uses
			if (def.AmountLabel != null) { MC_UnitPowerStore.Set(host, "ab1.amount", def.Amount); }
			if (def.RadiusLabel != null) { MC_UnitPowerStore.Set(host, "ab1.radius", def.Radius); }
			if (def.DurationLabel != null) { MC_UnitPowerStore.Set(host, "ab1.duration", def.Duration); }
			if (def.CountLabel != null) { MC_UnitPowerStore.Set(host, "ab1.count", def.Count); }
			if (def.Uses_(AbUse.Unit))
			{
				UnitBlueprint soldier = FindVanillaUnit("SQUIRE", "PEASANT", "FARMER", "HALFLING");
				// If no basic soldier is found, the unit setting is left unset.
				if (soldier != null) { MC_UnitPowerStore.Set(host, "ab1.unit", MC_Compat.EncodeID(soldier.Entity.GUID)); }
			}
		}

		//puts the unit back the way the editor had it (powers exactly as read, or cleared if it had none) and
		//refreshes the open editor so the fields and rig come back too (Test uses this, then reapplies what it
		//needs for the match)
		internal void RestorePowers(UnitBlueprint host, Dictionary<string, string> before)
		{
			Dictionary<string, string> p = MC_UnitPowerStore.Get(host, true);
			p.Clear();
			// A null snapshot leaves the unit with no powers.
			if (before != null) { foreach (KeyValuePair<string, string> kv in before) { p[kv.Key] = kv.Value; } }
			MC_UnitPowerStore.ApplyBlueprint(host);
			RequestPanelRedraw();
			MCModelViewer._instance.DisplayModel_SpawnedList = new List<GameObject>();
			MCModelViewer._instance.RefreshDisplay();
		}

		internal void RecordSmoke(SmokeItem item, bool hung)
		{
			int errs = MC_Debug.ErrorCount - smokeErrors0;
			List<MC_Debug.Entry> all = MC_Debug.Errors();
			List<string> newOnes = new List<string>();
			// The start index is capped at the list's size in case the error list has shrunk since
			// the item began. Only 3 new lines are kept, each up to 160 characters.
			for (int i = Mathf.Max(0, Mathf.Min(smokeErrorList0, all.Count)); i < all.Count && newOnes.Count < 3; i++)
			{
				newOnes.Add(all[i].text.Replace("\n", " ").Substring(0, Mathf.Min(160, all[i].text.Length)));
			}
			//a few stand-alone slow frames are allowed; a real hitch is a run of them, or a very low frame rate
			bool slow = smokeMinFps < 15f || smokeSlowFrames >= 5;
			// HUNG outranks ERRORS, which outranks SLOW.
			string result = hung ? "HUNG" : errs > 0 ? "ERRORS" : slow ? "SLOW" : "ok";
			if (result != "ok") { smokeProblems++; }
			smokeReport.AppendLine(result + " | " + item.Name + " | " + errs + " | "
				+ (smokeMinFps > 900f ? "-" : smokeMinFps.ToString("0"))
				+ " | " + smokeSlowFrames + " | " + (Time.unscaledTime - smokeItemStart).ToString("0.0"));
			foreach (string line in newOnes) { smokeReport.AppendLine("      " + line); }
		}
	}
}
