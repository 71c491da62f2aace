using System;
using System.Collections.Generic;
using Landfall.TABS;
using GarneNo.Database;
using UnityEngine;

namespace GarneNo
{
	/// <summary>A card browser for the picker's library lists. Each card has a picture, a name and a
	/// one-line description with the units that use the entry. There are filter pills and grouped
	/// sections. Every failure returns false, and the classic dropdown opens instead.</summary>
	public static class MC_ItemBrowser
	{
		// Index of the "None" card, which has no database entry.
		const int NoAsset = 9999;

		/// <summary>Everything the browser shows for one library list. Built once per dictionary and
		/// cached.</summary>
		sealed class Data
		{
			public Dictionary<int, string> dict;     // the list identity, for the cache
			public int dictCount;
			public string[] names;                   // prettified display names
			public string[] descs;                   // one line under the name
			public string[] series;                  // first grouping level
			public string[] groups;                  // second grouping level
			public string[] details;                 // the longer text on the detail view
			public string[] order;                   // grouped-list order
			public string[] chips;                    // filter pills, in the order they should show
			public int[] assetIndex;                 // database index per card; 9999 = none
			public GameObject[] picture;             // fallback icon: the prefab
			public Sprite[] sprite;                  // entity icon, preferred
			public object[] item;                    // the database item
		}
		/// <summary>
		/// Holds one build per mode; a different dictionary for the same mode replaces it.
		/// </summary>
		static readonly Dictionary<AssetType, Data> cache = new Dictionary<AssetType, Data>();

		// Weapon kinds, in section order.
		static readonly string[] WeaponTypes = {"Melee", "Ranged", "Magic", "Shields", "Other"};

		// Projectile kinds, in section order.
		static readonly string[] ProjectileTypes = {
			"Arrows and bolts", "Bullets", "Magic", "Explosive", "Thrown", "Other"};

		// Words in a name that mark it as magic.
		static readonly string[] MagicWords = {"staff", "wand", "spell", "magic", "tome", "book",
			"orb", "lightning", "fireball", "necro", "wizard", "mage", "sorcer", "arcane", "holy",
			"zeus", "storm", "ice", "frost"};

		/// <summary>Does this browser know this mode?</summary>
		public static bool Handles(AssetType mode)
		{
			return mode == AssetType.WEAPON || mode == AssetType.PROP || mode == AssetType.PROJECTILE
			    || mode == AssetType.UNIT || mode == AssetType.COMBATMOVE;
		}

		static string Title(AssetType mode)
		{
			switch (mode)
			{
				case AssetType.WEAPON: return "Weapon";
				case AssetType.PROP: return "Clothing";
				case AssetType.PROJECTILE: return "Projectile";
				case AssetType.UNIT: return "Unit";
				case AssetType.COMBATMOVE: return "Special item";
			}
			// Unnamed modes fall back to the enum name.
			return mode.ToString();
		}

		/// <summary>True when the browser opened; the caller must not also open the classic one. False
		/// leaves the classic dropdown untouched.</summary>
		internal static bool TryOpen(MCPicker picker)
		{
			AssetType mode = picker.CurrentMode;
			if (!Handles(mode)) return false;

			Dictionary<int, string> dict = picker.DictFor(mode);
			if (dict == null || dict.Count == 0) return false;

			Data d = Get(mode, dict);
			if (d == null) return false;

			// No current selection while adding a new entry.
			int current = Current(d, mode, picker.BrowserAdding ? null : picker.BrowserOriginal);

			// The result tells the caller whether it must not open the classic list too.
			return MC_EditorTools.OpenItemBrowser(
				Title(mode),
				d.names, d.descs, d.series, d.groups, d.details, d.order, d.chips,
				i => Icon(d, i),
				current,
				i =>
				{
					Pick(picker, d, mode, i);
				},
				picker.BrowserCancel,
				picker.ShowClassic);
		}

		/// <summary>One card picked: checks that the database still has the same item at that index;
		/// if not, the cache is dropped and the classic list opens instead.</summary>
		static void Pick(MCPicker picker, Data d, AssetType mode, int i)
		{
			// An index outside the cards cancels instead of picking.
			if (i < 0 || i >= d.assetIndex.Length) { picker.BrowserCancel(); return; }

			int ai = d.assetIndex[i];
			if (ai != NoAsset)
			{
				object now = null;
				try { now = MC_DatabaseMaster._instance.GetItemByIndex(ai, mode); } catch (Exception) { }
				string nowName = now != null
					? MC_Names.Pretty(MC_DatabaseMaster._instance.GetDisplayNameFromItem(now, mode)) : null;

				// A failed lookup leaves nowName null, which never equals a card name, so it also
				// opens the classic list.
				if (nowName != d.names[i])
				{
					Debug.LogWarning("UC++ : item browser: '" + d.names[i] + "' is now '" + nowName
						+ "' in the list; opening the list instead");
					// Dropping the entry makes the next open rebuild from the current database.
					cache.Remove(mode);
					picker.ShowClassic();
					return;
				}
			}

			picker.BrowserPick(ai);
		}

		/// <summary>The card's picture: the entity icon when it has one, else the prefab's preview
		/// render, else no picture at all.</summary>
		static Sprite Icon(Data d, int i)
		{
			// A sprite whose texture is gone counts as no icon.
			if (d.sprite[i] != null && d.sprite[i].texture != null) return d.sprite[i];
			if (d.picture[i] != null) return MC_PropPreview.Peek(d.picture[i]);
			return null;
		}

		/// <summary>The index this instance is set to, for the "currently picked" border; -1 if the
		/// value is not one of the list's own.</summary>
		static int Current(Data d, AssetType mode, object original)
		{
			if (original == null) return -1;
			try
			{
				// The database's own ID, measured against every card's.
				if (original is DatabaseID)
				{
					DatabaseID id = (DatabaseID)original;
					for (int i = 0; i < d.item.Length; i++)
					{
						if (d.item[i] != null && MC_DatabaseMaster._instance.GetItemGUID(d.item[i], mode).Equals(id))
							return i;
					}
					return -1;
				}

				// Text: a name, or "None" / empty for the card with no index.
				string text = original as string;
				if (text != null)
				{
					// Returns -1 for clothing, which has no "None" card.
					if (text.Length == 0 || text == "None") return Array.IndexOf(d.assetIndex, NoAsset);

					string pretty = MC_Names.Pretty(text);
					for (int i = 0; i < d.names.Length; i++)
						if (d.assetIndex[i] != NoAsset
						    && (string.Equals(d.names[i], pretty, StringComparison.OrdinalIgnoreCase)
						        || string.Equals(d.names[i], text, StringComparison.OrdinalIgnoreCase)))
							return i;
					return -1;
				}

				// An asset: match the object itself, or its GameObject, among the database's items.
				UnityEngine.Object obj = original as UnityEngine.Object;
				if (obj != null)
				{
					Component comp = obj as Component;
					GameObject go = comp != null ? comp.gameObject : obj as GameObject;
					for (int i = 0; i < d.item.Length; i++)
					{
						object it = d.item[i];
						if (it == null) continue;
						// Matches the asset itself, a component on the same GameObject, or the
						// GameObject itself.
						if (it == (object)obj || (go != null && it is Component && ((Component)it).gameObject == go)
						    || (go != null && it == (object)go)) return i;
					}
				}
			}
			catch (Exception) { }
			return -1;
		}

		static Data Get(AssetType mode, Dictionary<int, string> dict)
		{
			Data d;
			// Only the dictionary's reference and count are compared, so the same dictionary with
			// the same count reuses old cards. Pick re-checks the name before using one.
			if (cache.TryGetValue(mode, out d) && d.dict == dict && d.dictCount == dict.Count)
				return d;

			float t0 = Time.realtimeSinceStartup;
			d = Build(mode, dict);
			if (d != null)
			{
				cache[mode] = d;
				MC_LoadTiming.Log("item browser " + Title(mode) + " built: " + d.names.Length
					+ " cards in " + ((Time.realtimeSinceStartup - t0) * 1000f).ToString("0") + " ms");
			}
			return d;
		}

		// ---------------------------------------------------------------------
		// Clothing: the gear categories, in the order of the gear type enum
		// ---------------------------------------------------------------------

		static string[] gearNames;
		static string[] GearOrder
		{
			get
			{
				if (gearNames == null)
				{
					var names = new List<string>();
					foreach (UnitRig.GearType gt in (UnitRig.GearType[])Enum.GetValues(typeof(UnitRig.GearType)))
					{
						string n = MC_PickerCategories.GearName(gt);
						// Several gear types can share a name; each name is kept once, at its
						// first position.
						if (!string.IsNullOrEmpty(n) && !names.Contains(n)) names.Add(n);
					}
					gearNames = names.ToArray();
				}
				return gearNames;
			}
		}

		/// <summary>Word match against the name's separate words; words of five letters or more also
		/// match as a prefix.</summary>
		static bool HasWord(string lower, string[] words)
		{
			foreach (string w in lower.Split(new char[] {' ', '-', '_', '(', ')', '.', ',', ':', '\'', '/'},
			    StringSplitOptions.RemoveEmptyEntries))
			{
				foreach (string m in words)
					if (w == m || (m.Length >= 5 && w.StartsWith(m, StringComparison.Ordinal))) return true;
			}
			return false;
		}

		// ---------------------------------------------------------------------
		// Everything behind a library list
		// ---------------------------------------------------------------------

		/// <summary>The item behind each library-list index, in that order, read in one pass over
		/// the database's sub-library for the mode; null when the mode has none or reading fails.</summary>
		static List<object> AllItems(AssetType mode)
		{
			try
			{
				LandfallUnitDatabase db = MC_DatabaseMaster._instance.db;
				var list = new List<object>();
				switch (mode)
				{
					case AssetType.UNIT:
						// The list holds entities; the blueprint is fetched by GUID so later steps
						// can read the unit's weapons and icon.
						foreach (IDatabaseEntity e in db.UnitList) list.Add(db.GetUnitByGUID(e.Entity.GUID));
						return list;
					case AssetType.COMBATMOVE:
						foreach (GameObject g in db.CombatMoveList) list.Add(g);
						return list;
					case AssetType.WEAPON:
						foreach (GameObject g in db.WeaponList) list.Add(g);
						return list;
					case AssetType.PROP:
						foreach (GameObject g in db.CharacterPropList) list.Add(g);
						return list;
					case AssetType.PROJECTILE:
						// A null projectile stays as a null entry, so later positions still match
						// their index.
						foreach (ProjectileEntity p in db.GetProjectiles()) list.Add(p != null ? p.gameObject : null);
						return list;
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("UC++ : item browser list: " + e.Message);
			}
			return null;
		}

		static Data Build(AssetType mode, Dictionary<int, string> dict)
		{
			MC_DatabaseMaster dbm = MC_DatabaseMaster._instance;

			// Sorted keys put the cards in library index order.
			var keys = new List<int>(dict.Keys);
			keys.Sort();
			int maxIndex = 0;
			// The category tree is asked for one slot past the highest key. TryOpen has already
			// turned away an empty dictionary.
			foreach (int k in keys) maxIndex = Mathf.Max(maxIndex, k);

			// Factions come from the picker's category tree.
			Dictionary<int, HashSet<string>> factions = null;
			List<KeyValuePair<string, int>> pickerCats = null;
			try { pickerCats = MC_PickerCategories.For(mode, maxIndex + 1, out factions); }
			catch (Exception e) { Debug.LogWarning("UC++ : item browser factions: " + e.Message); }

			// The categories, in the picker's own tree order.
			var cats = new List<string>();
			if (pickerCats != null)
				foreach (KeyValuePair<string, int> c in pickerCats)
					if (c.Key != "All" && (mode != AssetType.PROP || Array.IndexOf(GearOrder, c.Key) < 0)) cats.Add(c.Key);

			Dictionary<UnityEngine.Object, HashSet<string>> users = Users(mode);

			// Clothing has no "None" card, so its cards line up with the sorted keys. The other
			// modes put "None" at card 0, ahead of every key.
			bool hasNone = mode != AssetType.PROP;
			int total = keys.Count + (hasNone ? 1 : 0);

			var d = new Data();
			d.dict = dict;
			d.dictCount = dict.Count;
			d.names = new string[total];
			d.descs = new string[total];
			d.series = new string[total];
			d.groups = new string[total];
			d.details = new string[total];
			d.assetIndex = new int[total];
			d.picture = new GameObject[total];
			d.sprite = new Sprite[total];
			d.item = new object[total];

			var chipSet = new HashSet<string>();

			int n = 0;
			if (hasNone)
			{
				d.names[0] = "None";
				d.series[0] = d.groups[0] = d.descs[0] = "";
				d.assetIndex[0] = NoAsset;
				n = 1;
			}

			// Every item behind the list in one pass; without it, each entry is looked up by index.
			List<object> all = AllItems(mode);

			foreach (int k in keys)
			{
				object item = null;
				// With the one-pass list, key k reads position k, so the list order must match the
				// library index. A key past its end gets no item, shows as "?", and then fails the
				// name check below.
				try { item = all != null ? (k >= 0 && k < all.Count ? all[k] : null)
				    : dbm.GetItemByIndex(k, mode); } catch (Exception) { }

				string display = null;
				// An int is not an item, so no name is asked for it.
				try { display = item != null && !(item is int)
				    ? dbm.GetDisplayNameFromItem(item, mode) : null; }
				catch (Exception) { }

				string name = MC_Names.Pretty(display ?? "?");
				// The database name, lower-cased, must be a prefix of the list text for every key.
				// A single mismatch drops the whole build, and since Get caches only non-null
				// results, the next open tries again.
				if (!dict[k].StartsWith(name.ToLowerInvariant(), StringComparison.Ordinal))
				{
					// The list and the database disagree; trusting the names would mislabel the
					// cards, so the classic list is used instead.
					Debug.LogWarning("UC++ : item browser: list entry " + k + " is '" + dict[k]
						+ "' but the database has '" + name + "'; using the list");
					return null;
				}

				GameObject go = item as Component != null ? ((Component)item).gameObject : item as GameObject;

				HashSet<string> which;
				// With no faction data, an entry gets no category, no tags and no "Also in" line.
				if (!(factions != null && factions.TryGetValue(k, out which))) which = null;

				string type = "Other";
				string series;
				foreach (string c in cats)
				{
					// The kind is the first category in tree order that holds the entry; if none
					// does, it stays "Other".
					if (which != null && which.Contains(c)) { type = c; break; }
				}
				var tags = new List<string>();
				if (which != null)
				{
					// Custom wins over Modded; an entry never gets both tags.
					if (which.Contains("Custom")) tags.Add("custom");
					else if (which.Contains("Modded")) tags.Add("modded");
				}

				string detail;
				Describe(mode, item, go, name, tags, out series, out detail);
				// Units and special items group first by picker category; units then group by
				// Describe's kind. The other modes group first by Describe's kind, then by picker
				// category.
				if (mode == AssetType.UNIT || mode == AssetType.COMBATMOVE)
				{
					d.series[n] = type;
					d.groups[n] = mode == AssetType.UNIT ? series : "";
				}
				else { d.series[n] = series; d.groups[n] = type; }

				string desc = "";
				HashSet<string> who;
				if (users != null && go != null && users.TryGetValue(go, out who) && who.Count > 0)
				{
					var names2 = new List<string>(who);
					names2.Sort(StringComparer.OrdinalIgnoreCase);
					// Names are sorted without regard to case, and at most six are shown. Nine
					// users give six names, then " and 3 more."
					desc = "Used by " + string.Join(", ", names2.GetRange(0,
						Mathf.Min(6, names2.Count)).ToArray())
						+ (names2.Count > 6 ? " and " + (names2.Count - 6) + " more" : "") + ".";
				}
				else if (mode != AssetType.UNIT) desc = "No unit uses it yet.";

				// The texts swap roles here. A unit card shows its stats on the card and its other
				// categories in the detail view. Any other card with stats shows them on the card
				// and moves the "Used by" line to the detail view.
				if (mode == AssetType.UNIT)
					{ desc = detail; detail = which != null && which.Count > 1
						? "Also in: " + string.Join(", ", Others(which, type)) : ""; }
				else if (!string.IsNullOrEmpty(detail)) { var o = desc; desc = detail + "."; detail = o; }
				foreach (string chip in tags)
				{
					chipSet.Add(chip);
					desc += " #" + chip;
				}

				d.names[n] = name;
				d.descs[n] = desc;
				d.details[n] = detail;
				d.assetIndex[n] = k;
				d.item[n] = item;
				d.sprite[n] = EntitySprite(mode, item, go);
				// Only weapons, clothing and projectiles fall back to a preview render.
				d.picture[n] = mode == AssetType.WEAPON || mode == AssetType.PROP || mode == AssetType.PROJECTILE
					? go : null;
				n++;
			}

			// The grouped list's section order.
			var order = new List<string>();
			// The order lists each kind, then kind/category pairs. With kinds {Melee, Ranged} and
			// categories {A}, that gives Melee, Melee/A, Melee/Other, Ranged, Ranged/A,
			// Ranged/Other.
			string[] types = mode == AssetType.WEAPON ? WeaponTypes
				: mode == AssetType.PROJECTILE ? ProjectileTypes : mode == AssetType.PROP ? GearOrder : null;
			if (types != null)
			{
				foreach (string t in types)
				{
					order.Add(t);
					foreach (string c in cats) order.Add(t + "/" + c);
					order.Add(t + "/Other");
				}
			}
			else { order.AddRange(cats); order.Add("Other"); }
			d.order = order.ToArray();

			var chips2 = new List<string>();
			foreach (string c in new string[] {"melee", "ranged", "magic", "shield", "explosive", "custom", "modded"})
				if (chipSet.Contains(c)) chips2.Add("#" + c);
			// Pills appear only when at least two are present. They always come in this fixed
			// order, whatever order the tags were found in.
			d.chips = chips2.Count > 1 ? chips2.ToArray() : null;

			return d;
		}

		static IEnumerable<string> Others(HashSet<string> set, string home)
		{
			foreach (string c in set) if (c != home && c != "Other") yield return c;
		}

		/// <summary>One card's kind and detail text: what the item is and, for weapons, projectiles
		/// and units, its numbers.</summary>
		static void Describe(AssetType mode, object item, GameObject go, string name,
			List<string> tags, out string type, out string detail)
		{
			type = "Other";
			detail = "";
			string lower = name.ToLowerInvariant();
			// On any failure, whatever kind and tags were already set are kept.
			try
			{
				switch (mode)
				{
					case AssetType.WEAPON:
					{
						if (go == null) break;
						Weapon w = go.GetComponentInChildren<Weapon>(true);
						RangeWeapon rw = go.GetComponentInChildren<RangeWeapon>(true);
						CollisionWeapon cw = go.GetComponentInChildren<CollisionWeapon>(true);
						float interval = w != null ? w.internalCooldown : 0f;
						float range = w != null ? w.maxRange : 0f;

						var parts = new List<string>();
						if (rw != null)
						{
							GameObject shot = rw.ObjectToSpawn;
							ProjectileHit hit = shot != null ? shot.GetComponentInChildren<ProjectileHit>(true) : null;
							string dmg = (hit != null ? hit.damage : 0f).ToString("0.#");
							// Multi-shot weapons show the count, e.g. "Damage 12.5 x3".
							if (rw.numberOfObjects > 1) dmg += " x" + rw.numberOfObjects;
							parts.Add("Damage " + dmg);
							type = HasWord(lower, MagicWords) ? "Magic" : "Ranged";
							tags.Add(type == "Magic" ? "magic" : "ranged");
							if (rw.magSize > 1) parts.Add("Magazine " + rw.magSize + ", reload " + rw.reloadTime.ToString("0.#") + " s");
							// Put first so the projectile name leads the joined line, e.g. "Shoots
							// X  -  Damage 12 x3  -  Range 40 m".
							if (shot != null) parts.Insert(0, "Shoots " + MC_Names.Pretty(shot.name.Replace("(Clone)", "").Trim()));
						}
						else if (lower.Contains("shield"))
						{
							type = "Shields";
							tags.Add("shield");
							if (cw != null && cw.damage > 0f) parts.Add("Damage " + cw.damage.ToString("0.#"));
						}
						else if (cw != null)
						{
							type = HasWord(lower, MagicWords) ? "Magic" : "Melee";
							tags.Add(type == "Magic" ? "magic" : "melee");
							parts.Add("Damage " + cw.damage.ToString("0.#"));
						}

						if (range > 0f) parts.Add("Range " + range.ToString("0.#") + " m");
						if (interval > 0f) parts.Add("Attacks every " + interval.ToString("0.##") + " s");
						detail = string.Join("  -  ", parts.ToArray());
						break;
					}
					case AssetType.PROP:
					{
						CharacterItem ci = go != null ? go.GetComponent<CharacterItem>() : null;
						if (ci != null) { type = MC_PickerCategories.GearName(ci.GearT); detail = "Goes on: " + type; }
						break;
					}
					case AssetType.PROJECTILE:
					{
						if (go == null) break;
						bool explosive = false;
						foreach (Component c in go.GetComponentsInChildren<Component>(true))
						{
							// This matches any component whose type name contains "Explosion",
							// case-sensitively, anywhere in the hierarchy, including inactive
							// children.
							if (c == null || c.GetType().Name.IndexOf("Explosion", StringComparison.Ordinal) < 0) continue;
							explosive = true;
							break;
						}
						// Arrow and bolt names are checked before explosives. An exploding arrow
						// still files under "Arrows and bolts", but it gets the explosive tag.
						if (lower.Contains("arrow") || lower.Contains("bolt")) type = "Arrows and bolts";
						else if (explosive || lower.Contains("bomb") || lower.Contains("grenade")
						    || lower.Contains("rocket") || lower.Contains("missile") || lower.Contains("cannon")) type = "Explosive";
						else if (lower.Contains("bullet") || lower.Contains("pellet") || lower.Contains("shot")
						    || lower.Contains("round") || lower.Contains("laser")) type = "Bullets";
						else if (HasWord(lower, MagicWords) || lower.Contains("fire") || lower.Contains("beam")) type = "Magic";
						else if (lower.Contains("spear") || lower.Contains("rock") || lower.Contains("boulder")
						    || lower.Contains("axe") || lower.Contains("knife") || lower.Contains("javelin")
						    || lower.Contains("stone") || lower.Contains("throw")) type = "Thrown";
						if (explosive) tags.Add("explosive");

						ProjectileHit h = go.GetComponentInChildren<ProjectileHit>(true);
						var parts = new List<string>();
						if (h != null) parts.Add("Damage " + h.damage.ToString("0.#"));
						if (explosive) parts.Add("Explodes");
						detail = string.Join("  -  ", parts.ToArray());
						break;
					}
					case AssetType.UNIT:
					{
						UnitBlueprint u = item as UnitBlueprint;
						if (u == null) break;
						GameObject a = u.RightWeapon, b = u.LeftWeapon;
						bool ranged = (a != null && a.GetComponentInChildren<RangeWeapon>(true) != null)
						           || (b != null && b.GetComponentInChildren<RangeWeapon>(true) != null);
						// Unarmed units still get the "melee" tag.
						type = ranged ? "Ranged" : a != null || b != null ? "Melee" : "Unarmed";
						tags.Add(ranged ? "ranged" : "melee");

						var parts = new List<string>();
						// Cost has its own try, so a failure there still leaves health and weapons
						// in the line.
						try { parts.Add("Cost " + u.GetUnitCost(true)); } catch (Exception) { }
						parts.Add("Health " + u.health.ToString("0"));
						var gear = new List<string>();
						foreach (GameObject g in new GameObject[] {a, b})
							if (g != null) gear.Add(MC_Names.Pretty(MC_DatabaseMaster._instance.GetDisplayNameFromItem(g, AssetType.WEAPON)));
						if (gear.Count > 0) parts.Add("Weapons: " + string.Join(" / ", gear.ToArray()));
						detail = string.Join(".  ", parts.ToArray()) + ".";
						break;
					}
				}
			}
			catch (Exception) { }
		}

		/// <summary>The game's own icon for the item: units carry it on the blueprint; special items
		/// on their SpecialAbility, other items on their CharacterItem.</summary>
		static Sprite EntitySprite(AssetType mode, object item, GameObject go)
		{
			try
			{
				UnitBlueprint u = item as UnitBlueprint;
				if ((object)u != null) return u.Entity != null ? u.Entity.SpriteIcon : null;

				if (go == null) return null;
				if (mode == AssetType.COMBATMOVE)
				{
					Landfall.TABS.UnitEditor.SpecialAbility sa = go.GetComponentInChildren<Landfall.TABS.UnitEditor.SpecialAbility>(true);
					if (sa != null && sa.Entity != null && sa.Entity.SpriteIcon != null) return sa.Entity.SpriteIcon;
				}
				CharacterItem ci = go.GetComponent<CharacterItem>();
				if (ci != null && ci.Entity != null) return ci.Entity.SpriteIcon;
			}
			catch (Exception) { }
			return null;
		}

		/// <summary>Every distinct unit using each asset, for the cards' "Used by" lines, taken from
		/// the units of every faction; each blueprint is counted once. None for units.</summary>
		static Dictionary<UnityEngine.Object, HashSet<string>> Users(AssetType mode)
		{
			if (mode == AssetType.UNIT) return null;
			var users = new Dictionary<UnityEngine.Object, HashSet<string>>();
			try
			{
				var seen = new HashSet<UnitBlueprint>();
				foreach (IDatabaseEntity fe in MCCreator._instance.db.FactionList)
				{
					Faction f = fe as Faction;
					if (f == null || f.Units == null) continue;
					foreach (UnitBlueprint u in f.Units)
					{
						// A blueprint listed by several factions is counted once.
						if (u == null || !seen.Add(u)) continue;
						string uName = MC_Names.Pretty(MC_DatabaseMaster._instance.GetDisplayNameFromItem(u, AssetType.UNIT));
						MC_PickerCategories.Collect(mode, u, uName, users);
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("UC++ : item browser users: " + e.Message);
			}
			return users;
		}
	}
}
