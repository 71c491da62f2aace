/*
 * Describes a catalogue of projectile behaviour components, where each BehaviourDef pairs a key,
 * label, description and component type with the fields a user may edit, and small factory helpers
 * build those field entries. Collect walks the catalogue and turns a projectile's components into
 * tab-separated "on" and "set" lines. Apply reads such lines back, adding or removing components
 * and converting each value according to the field's type. Status effects are gathered from all
 * loaded objects into one sorted cache, which the dropdown label builder and the name lookup both
 * use; the lookup clears that cache and retries once when a name is missing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using HarmonyLib;
using GarneNo.Database;
using GarneNo.Fields;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo {
	// Per-projectile behaviours made from components, each one is a switch and a few
	// fields. They save with the projectile as lines of text.
	public static partial class MC_ProjectileBehaviours {

		const string Prefix = "MCB:";
		const string PresetParam = "MCB:_preset:pick";
		const string DescField = "_desc";

		static GameObject defaultsHolder;

		/// <summary>
		/// A new array is built on each call, so a caller gets its own copy of the explosion entry.
		/// Impact is set to true for it, as it is for the hit-driven entries in BuilderDefs.
		/// </summary>
		static BehaviourDef[] LeadDefs() => new BehaviourDef[] { new BehaviourDef {
			Impact = true, Key = "xbuild", Label = "Explosion Builder", Type = typeof(MC_ExplosionBuilder),
			Desc = "Makes the projectile explode, built the way you want: when it goes off, radius and damage, how damage drops toward the edge, knockback and lift, colour and size, extra bomblets and a lingering fire, poison or slow zone.",
			Fields = new FieldDef[] {
				O("trigger", "GoesOff", "On hit/When the shot ends/On a timer/Enemy comes close"),
				F("fuseTime", UI_FieldType.FLOAT, "TimerFuse (s)"), F("proximityRange", UI_FieldType.FLOAT, "ProximityRange (m)"),
				F("radius", UI_FieldType.FLOAT, "Radius (m)"), F("damage", UI_FieldType.FLOAT, "Damage (hp at centre)"),
				O("falloff", "DamageFalloff", "None (full everywhere)/Linear/Smooth/Steep (centre only)"),
				F("knockback", UI_FieldType.FLOAT, "Knockback (m/s outward)"), F("lift", UI_FieldType.FLOAT, "UpwardLift (m/s)"),
				F("hurtAllies", UI_FieldType.BOOL, "HurtsAlliesAndShooter"),
				F("size", UI_FieldType.FLOAT, "VisualSize (x)"), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"),
				P("fx", "Effect (None = built-in blast)", AssetType.FX), F("shake", UI_FieldType.FLOAT, "ScreenShake (0-1)"),
				F("bomblets", UI_FieldType.INT, "Bomblets (max 12)"), F("bombletDamagePercent", UI_FieldType.FLOAT, "BombletDamage (% of blast)"),
				F("bombletSpread", UI_FieldType.FLOAT, "BombletSpread (m)"),
				O("zone", "LingeringZone", "None/Fire/Poison/Slow"), F("zoneDuration", UI_FieldType.FLOAT, "ZoneDuration (s)"),
				F("zoneDamagePerSecond", UI_FieldType.FLOAT, "ZoneDamage (hp/s)"), F("zoneSlowPercent", UI_FieldType.FLOAT, "ZoneSlow (%)"),
			} } };

		/// <summary>
		/// The Key strings appear in saved lines, so changing one makes Apply skip old lines for
		/// that behaviour. The field name strings are matched through FieldOf against the component
		/// type, and Collect and Apply drop a field silently when no match is found.
		/// </summary>
		static BehaviourDef[] BuilderDefs() => new BehaviourDef[] {
			new BehaviourDef { Key = "phasewalls", Label = "Phase Through Walls", Type = typeof(MC_PhaseWalls),
				Desc = "Flies straight through walls, rocks and the ground (it still hits units). It starts phasing after the start delay (s) and stops after the duration (s, 0 = the whole flight).",
				Fields = new FieldDef[] {
					F("startDelay", UI_FieldType.FLOAT, "StartDelay (s)"), F("duration", UI_FieldType.FLOAT, "Duration (s, 0 = whole flight)") } },
			new BehaviourDef { Key = "multilock", Label = "Multi-Lock Missiles", Type = typeof(MC_MultiLock),
				Desc = "After a short delay (s) it splits into pieces that each lock on to a different enemy within range (m) and curve onto it at the turn speed (deg/s). Each piece deals the given share of damage (%).",
				Fields = new FieldDef[] {
					F("delay", UI_FieldType.FLOAT, "SplitAfter (s)"), F("pieces", UI_FieldType.INT, "Pieces (max 12)"),
					F("range", UI_FieldType.FLOAT, "LockRange (m)"), F("turnSpeed", UI_FieldType.FLOAT, "TurnSpeed (deg/s)"),
					F("pieceDamagePercent", UI_FieldType.FLOAT, "PieceDamage (%)") } },
			new BehaviourDef { Key = "frostwake", Label = "Frost Wake", Type = typeof(MC_FrostWake),
				Desc = "Chills enemies the shot flies close to: anyone within the radius (m) of its path is slowed by the percent for the duration (s), even if it misses them.",
				Fields = new FieldDef[] {
					F("radius", UI_FieldType.FLOAT, "Radius (m)"), F("slowPercent", UI_FieldType.FLOAT, "Slow (%)"),
					F("duration", UI_FieldType.FLOAT, "Duration (s)"), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)") } },
			new BehaviourDef { Key = "pulse", Label = "Pulse Emitter", Type = typeof(MC_PulseEmitter),
				Desc = "While flying it sends out a ring every interval (s) that damages (hp) and shoves (m/s) every enemy within the radius (m). Good on slow or orbiting shots.",
				Fields = new FieldDef[] {
					F("interval", UI_FieldType.FLOAT, "Interval (s)"), F("radius", UI_FieldType.FLOAT, "Radius (m)"),
					F("damage", UI_FieldType.FLOAT, "Damage (hp)"), F("push", UI_FieldType.FLOAT, "Push (m/s)"),
					F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)") } },
			new BehaviourDef { Key = "recoil", Label = "Shooter Recoil", Type = typeof(MC_ShooterRecoil),
				Desc = "Kicks the shooter backwards when the shot is fired, like a heavy gun. Force is the speed it is thrown back (m/s; negative lunges it forward); lift adds a little hop (m/s).",
				Fields = new FieldDef[] {
					F("force", UI_FieldType.FLOAT, "Force (m/s, - = forward)"), F("lift", UI_FieldType.FLOAT, "Lift (m/s)") } },
			new BehaviourDef { Impact = true, Key = "fork", Label = "Fork On Hit", Type = typeof(MC_ForkOnHit),
				Desc = "When it hits an enemy it forks into shards that fly on past that enemy, spread across the angle (deg). Each shard deals the given share of the shot's damage (%) and doesn't fork again.",
				Fields = new FieldDef[] {
					F("forks", UI_FieldType.INT, "Shards (max 8)"), F("angle", UI_FieldType.FLOAT, "SpreadAngle (deg)"),
					F("damagePercent", UI_FieldType.FLOAT, "ShardDamage (%)") } },
			new BehaviourDef { Impact = true, Key = "snowball", Label = "Snowball (grows per hit)", Type = typeof(MC_Snowball),
				Desc = "Each enemy it hits makes it bigger (% size) and stronger (% damage) for the next one, up to the max stacks. Pair it with Pierce or Bounce so it keeps going.",
				Fields = new FieldDef[] {
					F("growPercent", UI_FieldType.FLOAT, "GrowPerHit (%)"), F("damagePercent", UI_FieldType.FLOAT, "DamagePerHit (%)"),
					F("maxStacks", UI_FieldType.INT, "MaxStacks") } },
			new BehaviourDef { Impact = true, Key = "momentum", Label = "Momentum Damage", Type = typeof(MC_Momentum),
				Desc = "Damage follows speed: a shot going faster than when it was fired hits harder, a slowed one hits softer. The multiplier stays between the min and max (x). Great with Rocket Boost or Speed Up.",
				Fields = new FieldDef[] {
					F("minMultiplier", UI_FieldType.FLOAT, "MinDamage (x)"), F("maxMultiplier", UI_FieldType.FLOAT, "MaxDamage (x)") } },
			new BehaviourDef { Impact = true, Key = "bloodprice", Label = "Blood Price", Type = typeof(MC_BloodPrice),
				Desc = "Each shot costs the shooter part of its max health (%) but deals more damage (%). It never takes the shooter below 1 health.",
				Fields = new FieldDef[] {
					F("healthPercent", UI_FieldType.FLOAT, "HealthCost (% of max)"), F("bonusPercent", UI_FieldType.FLOAT, "DamageBonus (%)") } },
			new BehaviourDef { Impact = true, Key = "focusfire", Label = "Focus Fire (stacking)", Type = typeof(MC_FocusFire),
				Desc = "Hitting the same enemy again within the window (s) adds a stack; each stack after the first adds the bonus (% of the shot's damage). Stacks are per shooter.",
				Fields = new FieldDef[] {
					F("bonusPercent", UI_FieldType.FLOAT, "BonusPerStack (%)"), F("maxStacks", UI_FieldType.INT, "MaxStacks"),
					F("window", UI_FieldType.FLOAT, "Window (s)") } },
			new BehaviourDef { Impact = true, Key = "skyhunter", Label = "Sky Hunter (anti-air)", Type = typeof(MC_SkyHunter),
				Desc = "Deals bonus damage (% of the shot's damage) to enemies off the ground: flying, jumping, thrown or falling units at least the min height (m) up.",
				Fields = new FieldDef[] {
					F("bonusPercent", UI_FieldType.FLOAT, "Bonus (%)"), F("minHeight", UI_FieldType.FLOAT, "MinHeightAboveGround (m)") } },
			new BehaviourDef { Impact = true, Key = "giantslayer", Label = "Giant Slayer", Type = typeof(MC_GiantSlayer),
				Desc = "Deals bonus damage to enemies heavier than the shooter: the bonus (%) for every extra time heavier they are (a target twice as heavy gets it once), up to the max (%).",
				Fields = new FieldDef[] {
					F("bonusPercent", UI_FieldType.FLOAT, "BonusPerTimesHeavier (%)"), F("maxBonusPercent", UI_FieldType.FLOAT, "MaxBonus (%)") } },
			new BehaviourDef { Impact = true, Key = "cleave", Label = "Cleave", Type = typeof(MC_Cleave),
				Desc = "Also cuts the enemies standing behind the one it hits, inside a cone along its flight: range (m), cone width (deg) and damage as a share of the shot's (%).",
				Fields = new FieldDef[] {
					F("range", UI_FieldType.FLOAT, "Range (m)"), F("angle", UI_FieldType.FLOAT, "ConeWidth (deg)"),
					F("damagePercent", UI_FieldType.FLOAT, "Damage (% of hit)") } },
			new BehaviourDef { Impact = true, Key = "corpsebomb", Label = "Corpse Bomb", Type = typeof(MC_CorpseBomb),
				Desc = "If this hit kills the enemy, its body explodes, hurting other enemies within the radius (m) for the damage (hp) and throwing them back (m/s).",
				Fields = new FieldDef[] {
					F("damage", UI_FieldType.FLOAT, "Damage (hp)"), F("radius", UI_FieldType.FLOAT, "Radius (m)"),
					F("knockback", UI_FieldType.FLOAT, "Knockback (m/s)"), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)") } },
			new BehaviourDef { Impact = true, Key = "shockwave", Label = "Ground Shockwave", Type = typeof(MC_GroundShockwave),
				Desc = "A ring races out along the ground from the impact at the speed (m/s) until the max radius (m). Each enemy it passes takes the damage (hp) once and is tripped up (lift, m/s) and pushed away (m/s).",
				Fields = new FieldDef[] {
					F("maxRadius", UI_FieldType.FLOAT, "MaxRadius (m)"), F("speed", UI_FieldType.FLOAT, "Speed (m/s)"),
					F("damage", UI_FieldType.FLOAT, "Damage (hp)"), F("lift", UI_FieldType.FLOAT, "Lift (m/s)"),
					F("push", UI_FieldType.FLOAT, "Push (m/s)"), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)") } },
			new BehaviourDef { Impact = true, Key = "earthspikes", Label = "Earth Spikes Line", Type = typeof(MC_EarthSpikes),
				Desc = "A line of earth spikes bursts out of the ground from the impact, carrying on in the shot's direction: one spike every spacing (m) and interval (s). Each spike damages (hp) and launches (m/s) enemies within its radius (m).",
				Fields = new FieldDef[] {
					F("spikes", UI_FieldType.INT, "Spikes (max 20)"), F("spacing", UI_FieldType.FLOAT, "Spacing (m)"),
					F("interval", UI_FieldType.FLOAT, "Interval (s)"), F("spikeRadius", UI_FieldType.FLOAT, "SpikeRadius (m)"),
					F("damage", UI_FieldType.FLOAT, "Damage (hp)"), F("launch", UI_FieldType.FLOAT, "Launch (m/s)"),
					F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)") } },
			new BehaviourDef { Impact = true, Key = "timebubble", Label = "Time Bubble", Type = typeof(MC_TimeBubble),
				Desc = "Where it hits, a bubble of slow time appears for the duration (s). Enemies inside the radius (m) move slower by the percent, and enemy projectiles that fly into it lose that much speed.",
				Fields = new FieldDef[] {
					F("radius", UI_FieldType.FLOAT, "Radius (m)"), F("duration", UI_FieldType.FLOAT, "Duration (s)"),
					F("slowPercent", UI_FieldType.FLOAT, "Slow (%)"), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)") } },
		};

		/// <summary>
		/// Plain field whose editor is picked by the UI type alone.
		/// </summary>
		static FieldDef F(string field, UI_FieldType type, string label) =>
			new FieldDef { Field = field, UiType = type, Label = label };
		/// <summary>
		/// List field tied to an asset kind; Apply resolves FX and PROP kinds by item name in the
		/// database, and other GameObject fields as projectiles.
		/// </summary>
		static FieldDef P(string field, string label, AssetType asset) =>
			new FieldDef { Field = field, UiType = UI_FieldType.LISTITEM, Label = label, Asset = asset };
		/// <summary>
		/// Dropdown field; all choices sit in one string separated by '/'.
		/// </summary>
		static FieldDef O(string field, string label, string options) =>
			new FieldDef { Field = field, UiType = UI_FieldType.DROPDOWN, Label = label, Options = options };

		/// <summary>
		/// Flattens the arrays in the order given and keeps duplicates; an empty part adds nothing.
		/// </summary>
		static BehaviourDef[] Join(params BehaviourDef[][] parts) {
			var list = new List<BehaviourDef>();
			foreach (var part in parts) list.AddRange(part);
			return list.ToArray();
		}

		// Labels of the behaviours currently plugged into the projectile.
		public static List<string> EnabledLabels(GameObject projectile) {
			var list = new List<string>();
			// A null projectile gives an empty list instead of an exception.
			if (projectile == null) return list;
			// Labels come out in catalogue order, one for each behaviour whose component is
			// present.
			foreach (var def in Defs)
				if (projectile.GetComponent(def.Type) != null) list.Add(def.Label);
			return list;
		}

		// The game's status effects: prefab roots among all loaded objects. Scene copies
		// and children are skipped so each effect is listed once.
		static List<UnitEffectBase> effectCache;
		public static List<UnitEffectBase> StatusEffects() {
			// Once built, the same list instance is returned to every caller until effectCache is
			// set back to null, so effects loaded later are not seen before that.
			if (effectCache != null) return effectCache;
			var byName = new Dictionary<string, UnitEffectBase>();
			foreach (var effect in Resources.FindObjectsOfTypeAll<UnitEffectBase>()) {
				if (effect == null) continue;
				if (effect.gameObject.scene.IsValid() || effect.transform.parent != null) continue;
				// The first object found for a name wins, so two prefabs that share a name
				// collapse into one entry.
				if (!byName.ContainsKey(effect.gameObject.name)) byName[effect.gameObject.name] = effect;
			}
			effectCache = new List<UnitEffectBase>(byName.Values);
			// One key per effect (the same cleaning as the labels, done once) so the sort
			// doesn't clean the same names again and again while it sorts.
			var clean = new Dictionary<UnitEffectBase, string>(effectCache.Count);
			foreach (var effect in effectCache) clean[effect] = CleanEffectName(effect.gameObject.name);
			// The sort uses cleaned names and ignores case, so the order matches the readable
			// labels rather than the raw object names.
			effectCache.Sort((a, b) => string.Compare(clean[a], clean[b], StringComparison.OrdinalIgnoreCase));
			return effectCache;
		}

		static List<string> StatusEffectNames() {
			var names = new List<string>();
			// Raw object names, in the cached sorted order, which are the names Collect saves and
			// FindStatusEffect matches.
			foreach (var effect in StatusEffects()) names.Add(effect.gameObject.name);
			return names;
		}

		// The dropdown list for the effect fields: None plus the effects by their readable
		// names. The joined list is kept per label until the effect list changes.
		static List<UnitEffectBase> effectLabelsFor;
		public static string EffectDropdownLabel(string label) {
			var effects = StatusEffects();
			// The reference comparison notices a rebuilt list, such as after FindStatusEffect
			// clears the cache, and then drops every cached string.
			if (!ReferenceEquals(effectLabelsFor, effects)) {
				effectLabels.Clear();
				effectLabelsFor = effects;
			}
			// A null label shares the "" key, and it also yields ":None" as the start of the
			// string, so both give the same text. Example: label "Effect" with effects "E_Burning"
			// and "01_PoisonCloud" gives "Effect:None/Burning/Poison Cloud".
			var key = label ?? "";
			string joined;
			if (effectLabels.TryGetValue(key, out joined)) return joined;
			var sb = new StringBuilder(label + ":None");
			foreach (var name in StatusEffectNames())
				sb.Append('/').Append(CleanEffectName(name).Replace("/", "-").Replace(":", "-"));
			joined = sb.ToString();
			effectLabels[key] = joined;
			return joined;
		}

		/// <summary>
		/// Example: "12 - FrostSlow(Clone)" loses "(Clone)" and then "12 - " to become "FrostSlow",
		/// and the case split turns it into "Frost Slow". The raw name must not be null, because
		/// Replace is called on it.
		/// </summary>
		public static string CleanEffectName(string raw) {
			var name = raw.Replace("(Clone)", "").Trim();
			name = Regex.Replace(name, "^[0-9]+[ _-]*", "");
			// Only a prefix followed by a space, underscore or dash is removed, so "Effectiveness"
			// stays whole and "E_Burning" becomes "Burning".
			name = Regex.Replace(name, "^(E|Effect|UnitEffect)[ _-]+", "");
			name = name.Replace('_', ' ');
			// A space is added only between a lowercase and an uppercase letter, so runs of
			// capitals such as "HPDrain" are not split.
			name = Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
			name = Regex.Replace(name, " +", " ").Trim();
			// When stripping leaves nothing, as with "E_", the raw name is returned.
			return name.Length > 0 ? name : raw;
		}

		/// <summary>
		/// Matches the exact raw object name, not the cleaned label.
		/// </summary>
		public static UnitEffectBase FindStatusEffect(string name) {
			foreach (var effect in StatusEffects())
				if (effect.gameObject.name == name) return effect;
			effectCache = null; // the effect may have just been loaded
			// This pass rescans all loaded objects, so every miss costs a full scan and also
			// clears the cached dropdown strings. A name still missing after the rescan gives
			// null.
			foreach (var effect in StatusEffects())
				if (effect.gameObject.name == name) return effect;
			return null;
		}

		#region Save and apply as lines of text

		// Find a projectile by name. Your own or a shipped one is preferred over any
		// other copy of the same name.
		public static GameObject FindProjectileByName(string name) {
			// "(Clone)" is stripped from both the query and each candidate, so an instance name
			// matches its prefab.
			if (string.IsNullOrEmpty(name)) return null;
			var lookup = name.Replace("(Clone)", "").Trim();
			var db = MC_DatabaseMaster._instance;
			GameObject fallback = null;
			foreach (var candidate in db.GetGameObjList("Projectiles")) {
				if (candidate == null || candidate.name.Replace("(Clone)", "").Trim() != lookup) continue;
				// The first own or shipped match returns at once; otherwise the first other match
				// found is kept and returned at the end.
				if (db.IsOwn(candidate) || db.IsGameItem(candidate, AssetType.PROJECTILE)) return candidate;
				if (fallback == null) fallback = candidate;
			}
			return fallback;
		}

		// Every behaviour field into "lines": on/off lines then set lines holding the value,
		// so loading puts it back exactly as it was.
		public static string[] Collect(GameObject projectile) {
			// Example output: "on\txbuild\t1" followed by "set\txbuild\tradius\t4", and
			// "on\tfork\t0" for a behaviour that is absent. The projectile must not be null.
			var lines = new List<string>();
			foreach (var def in Defs) {
				var comp = projectile.GetComponent(def.Type);
				// An off line is written for every behaviour that is absent, so Apply removes it
				// from a projectile that has it.
				lines.Add("on\t" + def.Key + "\t" + (comp != null ? "1" : "0"));
				if (comp == null) continue;
				foreach (var fd in def.Fields) {
					var field = FieldOf(def.Type, fd.Field);
					if (field == null) continue;
					var val = field.GetValue(comp);
					string text;
					// The != null check uses Unity's equality, so a destroyed effect is saved as
					// an empty name.
					if (val is UnitEffectBase effect) text = effect != null ? effect.gameObject.name : "";
					else if (field.FieldType == typeof(GameObject)) {
						var go = val as GameObject;
						// An object is held by name, falling back to the saved name when
						// it isn't set.
						text = go != null ? go.name : (SavedName(comp) ?? "");
					} else text = MC_Abilities.Format(val);
					lines.Add("set\t" + def.Key + "\t" + fd.Field + "\t" + text);
				}
			}
			return lines.ToArray();
		}

		// Replace whatever behaviours the projectile has with the saved ones.
		public static void Apply(GameObject projectile, string[] lines) {
			if (projectile == null || lines == null) return;
			// Lines run in order, and a set line is skipped when its component is missing, so an
			// "on ... 1" line must come before its set lines, as Collect writes them.
			foreach (var line in lines) {
				// Each line has its own try block, so a bad line only logs a warning and the
				// remaining lines still apply; a line with too few tab-separated parts throws here
				// and is caught.
				try {
					var p = line.Split('\t');
					BehaviourDef def = null;
					foreach (var d in Defs) if (d.Key == p[1]) { def = d; break; }
					// Lines whose key matches no behaviour are skipped without a warning.
					if (def == null) continue;
					// Any first word other than "on" is handled as a set line.
					if (p[0] == "on") {
						var existing = projectile.GetComponent(def.Type);
						// Only "1" enables; any other value removes the component if present.
						if (p[2] == "1") Enable(projectile, def);
						else if (existing != null) UnityEngine.Object.DestroyImmediate(existing);
					} else {
						var comp = projectile.GetComponent(def.Type);
						var field = comp != null ? FieldOf(def.Type, p[2]) : null;
						if (field == null) continue;
						// A line with no value part sets an empty value.
						var value = p.Length > 3 ? p[3] : "";
						if (typeof(UnitEffectBase).IsAssignableFrom(field.FieldType)) {
							var effect = FindStatusEffect(value);
							// A name that isn't found still sets the field, to null, so the saved
							// value replaces whatever effect was there.
							if (effect == null && value != "") Debug.LogWarning("UC++ : status effect '" + value + "' not found");
							field.SetValue(comp, effect);
						} else if (field.FieldType == typeof(GameObject)) {
							var fd = FieldDefOf(def, p[2]);
							// Only FX and PROP fields are looked up among database items; every
							// other GameObject field is resolved as a projectile.
							if (fd != null && (fd.Asset == AssetType.FX || fd.Asset == AssetType.PROP)) {
								// An effect or a prop is looked up by name among the
								// items of that kind.
								var picked = string.IsNullOrEmpty(value) ? null :
									MC_UnitOps.AsGameObject(MC_DatabaseMaster._instance.GetItemByName(value, fd.Asset, true));
								if (picked == null && value != "") Debug.LogWarning("UC++ : effect '" + value + "' not found");
								field.SetValue(comp, picked);
							} else {
								field.SetValue(comp, FindProjectileByName(value));
								// The text also goes to SetSavedName even when no projectile
								// matched, and Collect falls back to SavedName when the field is
								// empty, so the name is kept across a save and load.
								SetSavedName(comp, value);
							}
						} else if (MC_Abilities.TryParse(field.FieldType, value, out var obj))
							field.SetValue(comp, obj);
					}
				} catch (Exception e) {
					Debug.LogWarning("UC++ : bad projectile behaviour '" + line + "': " + e.Message);
				}
			}
		}

		/// <summary>
		/// Searches the object and its children, including inactive ones; a null object gives null.
		/// </summary>
		public static Explosion ExplosionOf(GameObject fx) {
			return fx != null ? fx.GetComponentInChildren<Explosion>(true) : null;
		}

		#endregion
	}
}
