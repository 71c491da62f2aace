/*
 * Builds the table of impact behaviour definitions that MC_ProjectileBehaviours works from.
 * DefsEffects allocates a 50-slot array and fills slots 0 to 49 in order, each with a fresh
 * BehaviourDef, then returns it. Each definition pairs a string key and a display label with a
 * System.Type and a FieldDef list of editable settings. Those settings' labels carry units such as
 * (s), (m), (hp) or (%). Every entry sets Impact to true, and the last four have labels that begin
 * with "Condition:". No state is kept between calls, and each call builds all of its objects anew.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using GarneNo.Fields;

namespace GarneNo
{
	public static partial class MC_ProjectileBehaviours
    {
		/// <summary>
		/// The method is private static, so only code inside MC_ProjectileBehaviours, in any of its
		/// partial declarations, can call it. Each call returns a new array holding new
		/// BehaviourDef objects, so changes a caller makes to one result never show up in the
		/// result of a later call.
		/// </summary>
		private static MC_ProjectileBehaviours.BehaviourDef[] DefsEffects()
		{
			// This length must equal the number of definitions written below. Slots 0 to 49 are
			// each filled exactly once, so none is left at its default null. Adding a definition
			// means raising this to 51 and writing slot 50; otherwise that store throws
			// IndexOutOfRangeException. Removing one without shrinking the length leaves the last
			// slot null in the returned array.
			MC_ProjectileBehaviours.BehaviourDef[] array = new MC_ProjectileBehaviours.BehaviourDef[50];
			// array2 and every later arrayN local refer to this same array object, so each store
			// made through them lands in the array returned at the end. The paired numN locals
			// hold the slot index being written, starting here at 0.
			MC_ProjectileBehaviours.BehaviourDef[] array2 = array;
			int num = 0;
			// A new BehaviourDef is created for every slot. This matters because the behaviourDef
			// variable is reused for almost every later entry.
			MC_ProjectileBehaviours.BehaviourDef behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			// Every one of the 50 definitions in this method sets Impact to true; none leaves it
			// at its default.
			behaviourDef.Impact = true;
			// Keys in this table are all distinct, from stickybomb at slot 0 to gatechance at slot
			// 49, so each key picks out exactly one slot of the returned array.
			behaviourDef.Key = "stickybomb";
			behaviourDef.Label = "Sticky Bomb";
			// Type holds a System.Type obtained with typeof, so no MC_StickyBomb instance is
			// created while the table is built.
			behaviourDef.Type = typeof(MC_StickyBomb);
			// Fields keeps its settings in the order written. Each setting here passes a key, a
			// UI_FieldType and a display label whose unit sits in parentheses.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("fuse", UI_FieldType.FLOAT, "Fuse (s)"),
				F("damage", UI_FieldType.FLOAT, "Damage (hp)"),
				F("radius", UI_FieldType.FLOAT, "Radius (m)")
			};
			// This stores a reference to the object. When behaviourDef is pointed at a new
			// BehaviourDef for the next entry, the definition already in slot 0 is unaffected.
			// Setting properties on behaviourDef without first assigning a new object would
			// instead change slot 0, and the next slot would hold that same object.
			array2[num] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array3 = array;
			int num2 = 1;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "shieldbreak";
			behaviourDef.Label = "Shield Breaker";
			behaviourDef.Type = typeof(MC_ShieldBreaker);
			// One definition can mix setting kinds: here a FLOAT percentage sits beside a BOOL
			// toggle.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("bonus", UI_FieldType.FLOAT, "BonusVsShielded (%)"),
				F("ignoreShieldBlock", UI_FieldType.BOOL, "GoesThroughShields")
			};
			// Slot 1 is written; the next entry goes to slot 2 through array4 and num3, which
			// follow the same alias-and-index pattern.
			array3[num2] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array4 = array;
			int num3 = 2;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "distdmg";
			behaviourDef.Label = "Damage By Distance (sniper)";
			behaviourDef.Type = typeof(MC_DistanceDamage);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("bonusPerMetre", UI_FieldType.FLOAT, "Bonus (% per m)"),
				F("maxBonus", UI_FieldType.FLOAT, "MaxBonus (%)")
			};
			array4[num3] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array5 = array;
			int num4 = 3;
			// Slot 3 is built in its own local, behaviourDef2, instead of the shared behaviourDef.
			// It is still a fresh object stored by reference at index 3. The next entry goes back
			// to behaviourDef, which at that point holds the slot 2 object, so the two locals
			// never point at the same definition.
			MC_ProjectileBehaviours.BehaviourDef behaviourDef2 = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef2.Impact = true;
			behaviourDef2.Key = "pointblank";
			behaviourDef2.Label = "Point Blank (shotgun)";
			behaviourDef2.Type = typeof(MC_PointBlank);
			// FullBonusWithin and NoBonusBeyond are two separate FLOAT settings. Nothing in this
			// table enforces any ordering between the two distances.
			behaviourDef2.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("fullWithin", UI_FieldType.FLOAT, "FullBonusWithin (m)"),
				F("noneBeyond", UI_FieldType.FLOAT, "NoBonusBeyond (m)"),
				F("bonus", UI_FieldType.FLOAT, "Bonus (%)")
			};
			array5[num4] = behaviourDef2;
			MC_ProjectileBehaviours.BehaviourDef[] array6 = array;
			int num5 = 4;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "armourbreak";
			behaviourDef.Label = "Armour Breaker";
			behaviourDef.Type = typeof(MC_ArmourBreak);
			// The per-hit amount and its cap are two independent FLOAT settings. This table does
			// not check that Max is at least as large as one hit's amount.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("perHit", UI_FieldType.FLOAT, "ExtraDamageTaken (% per hit)"),
				F("max", UI_FieldType.FLOAT, "Max (%)")
			};
			array6[num5] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array7 = array;
			int num6 = 5;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "headshot";
			behaviourDef.Label = "Headshot";
			behaviourDef.Type = typeof(MC_Headshot);
			// Field keys repeat across definitions: bonus appears at slots 1, 3, 5 and 6. Each
			// definition gets its own FieldDef for it, and within each definition's list the keys
			// are distinct.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("bonus", UI_FieldType.FLOAT, "Bonus (%)")
			};
			array7[num6] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array8 = array;
			int num7 = 6;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "backstab";
			behaviourDef.Label = "Backstab";
			behaviourDef.Type = typeof(MC_Backstab);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("bonus", UI_FieldType.FLOAT, "Bonus (%)")
			};
			array8[num7] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array9 = array;
			int num8 = 7;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "overkill";
			behaviourDef.Label = "Overkill Splash";
			behaviourDef.Type = typeof(MC_OverkillSplash);
			// Slot 7 takes a single radius setting. The key radius also appears at slots 0, 11,
			// 13, 19, 24, 29, 36 and 45, each time in that definition's own list.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("radius", UI_FieldType.FLOAT, "Radius (m)")
			};
			array9[num8] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array10 = array;
			int num9 = 8;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "shrapnel";
			behaviourDef.Label = "Chain Shrapnel";
			behaviourDef.Type = typeof(MC_Shrapnel);
			// Shards is one of the few INT settings, alongside count, maxStacks and n. The other
			// settings in the table use FLOAT, BOOL, VECTOR3, SOUND or a P call.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("shards", UI_FieldType.INT, "Shards"),
				F("length", UI_FieldType.FLOAT, "Length (m)"),
				F("cone", UI_FieldType.FLOAT, "Cone (deg)"),
				F("damage", UI_FieldType.FLOAT, "Damage (hp)")
			};
			array10[num9] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array11 = array;
			int num10 = 9;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "curse";
			behaviourDef.Label = "Cursed";
			behaviourDef.Type = typeof(MC_Curse);
			// Slot 9's settings are a per-attack damage and a duration, both FLOAT, in that order.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("damagePerAttack", UI_FieldType.FLOAT, "DamagePerOwnAttack (hp)"),
				F("duration", UI_FieldType.FLOAT, "Duration (s)")
			};
			array11[num10] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array12 = array;
			int num11 = 10;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "burn";
			behaviourDef.Label = "Burn (spreads)";
			behaviourDef.Type = typeof(MC_BurnHit);
			// Slots 10, 11 and 12 all share the keys damagePerSecond and duration, but each lists
			// them at different positions. A field's index therefore differs between these
			// definitions, and only the key string is common to them.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("damagePerSecond", UI_FieldType.FLOAT, "DamagePerSecond (hp/s)"),
				F("duration", UI_FieldType.FLOAT, "Duration (s)"),
				F("spreadRadius", UI_FieldType.FLOAT, "SpreadRadius (m)")
			};
			array12[num11] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array13 = array;
			int num12 = 11;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "poisoncloud";
			behaviourDef.Label = "Poison Cloud On Hit";
			behaviourDef.Type = typeof(MC_PoisonCloud);
			// For slot 11, radius comes first, then duration and damagePerSecond. This differs
			// from slot 10's order, which puts damagePerSecond first.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("radius", UI_FieldType.FLOAT, "Radius (m)"),
				F("duration", UI_FieldType.FLOAT, "Duration (s)"),
				F("damagePerSecond", UI_FieldType.FLOAT, "DamagePerSecond (hp/s)")
			};
			array13[num12] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array14 = array;
			int num13 = 12;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "acid";
			behaviourDef.Label = "Acid";
			behaviourDef.Type = typeof(MC_Acid);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("duration", UI_FieldType.FLOAT, "Duration (s)"),
				F("attackLoss", UI_FieldType.FLOAT, "AttackSpeedLoss (%)"),
				F("damagePerSecond", UI_FieldType.FLOAT, "DamagePerSecond (hp/s)")
			};
			array14[num13] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array15 = array;
			int num14 = 13;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "implode";
			behaviourDef.Label = "Implode";
			behaviourDef.Type = typeof(MC_Implode);
			// The key delay and its label PopAfter differ, so searching for one string will not
			// find the other.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("radius", UI_FieldType.FLOAT, "Radius (m)"),
				F("pull", UI_FieldType.FLOAT, "Pull (pull force)"),
				F("delay", UI_FieldType.FLOAT, "PopAfter (s)"),
				F("damage", UI_FieldType.FLOAT, "Damage (hp)")
			};
			array15[num14] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array16 = array;
			int num15 = 14;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "pin";
			behaviourDef.Label = "Pin To The Ground";
			behaviourDef.Type = typeof(MC_PinHit);
			// Slots 14, 16, 17, 18 and 20 each take only a duration setting. Slot 15 between them
			// takes a force instead.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("duration", UI_FieldType.FLOAT, "Duration (s)")
			};
			array16[num15] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array17 = array;
			int num16 = 15;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "knockdown";
			behaviourDef.Label = "Knockdown";
			behaviourDef.Type = typeof(MC_Knockdown);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("force", UI_FieldType.FLOAT, "Force (push strength)")
			};
			array17[num16] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array18 = array;
			int num17 = 16;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "stun";
			behaviourDef.Label = "Stun";
			behaviourDef.Type = typeof(MC_StunHit);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("duration", UI_FieldType.FLOAT, "Duration (s)")
			};
			array18[num17] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array19 = array;
			int num18 = 17;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "blind";
			behaviourDef.Label = "Blind";
			behaviourDef.Type = typeof(MC_BlindHit);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("duration", UI_FieldType.FLOAT, "Duration (s)")
			};
			array19[num18] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array20 = array;
			int num19 = 18;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "confuse";
			behaviourDef.Label = "Confuse (attacks its friends)";
			behaviourDef.Type = typeof(MC_ConfuseHit);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("duration", UI_FieldType.FLOAT, "Duration (s)")
			};
			array20[num19] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array21 = array;
			int num20 = 19;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "taunt";
			behaviourDef.Label = "Taunt";
			behaviourDef.Type = typeof(MC_TauntHit);
			// Slot 19 reuses radius, duration and pull, and the pull key also appears at slot 13.
			// Each is a separate FieldDef, so the two definitions share no field objects.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("radius", UI_FieldType.FLOAT, "Radius (m)"),
				F("duration", UI_FieldType.FLOAT, "Duration (s)"),
				F("pull", UI_FieldType.FLOAT, "Pull (pull force)")
			};
			array21[num20] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array22 = array;
			int num21 = 20;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "root";
			behaviourDef.Label = "Root";
			behaviourDef.Type = typeof(MC_RootHit);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("duration", UI_FieldType.FLOAT, "Duration (s)")
			};
			array22[num21] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array23 = array;
			int num22 = 21;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "sleep";
			behaviourDef.Label = "Sleep";
			behaviourDef.Type = typeof(MC_SleepHit);
			// Unlike its single-setting neighbours, this definition uses the key maxDuration
			// rather than duration.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("maxDuration", UI_FieldType.FLOAT, "MaxDuration (s)")
			};
			array23[num22] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array24 = array;
			int num23 = 22;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "polymorph";
			behaviourDef.Label = "Polymorph";
			behaviourDef.Type = typeof(MC_Polymorph);
			// This is the first setting built with P instead of F, and the call takes a key, a
			// label and an AssetType rather than a UI_FieldType. The same P form appears at slot
			// 33 with AssetType.PROJECTILE and at slot 37 with AssetType.UNIT. Its label spells
			// out what the None choice means.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				P("unitId", "Turns into (None = shrinks)", AssetType.UNIT),
				F("duration", UI_FieldType.FLOAT, "Duration (s)")
			};
			array24[num23] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array25 = array;
			int num24 = 23;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "sizeswap";
			behaviourDef.Label = "Size Swap";
			behaviourDef.Type = typeof(MC_SizeSwap);
			// The key percent reappears at slot 49 with the label Chance (%). The same key string
			// is used with a different label in each definition.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("percent", UI_FieldType.FLOAT, "Size change (%)"),
				F("duration", UI_FieldType.FLOAT, "Duration (s)")
			};
			array25[num24] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array26 = array;
			int num25 = 24;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "pushline";
			behaviourDef.Label = "Push Into A Line";
			behaviourDef.Type = typeof(MC_PushIntoLine);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("radius", UI_FieldType.FLOAT, "Radius (m)"),
				F("force", UI_FieldType.FLOAT, "Force (push strength)")
			};
			array26[num25] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array27 = array;
			int num26 = 25;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "tether";
			behaviourDef.Label = "Tether";
			behaviourDef.Type = typeof(MC_TetherHit);
			// Slot 25's first key is maxLength, but its label says RopeLength, so the key and the
			// label read differently.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("maxLength", UI_FieldType.FLOAT, "RopeLength (m)"),
				F("duration", UI_FieldType.FLOAT, "Duration (s)")
			};
			array27[num26] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array28 = array;
			int num27 = 26;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "tpshooter";
			behaviourDef.Label = "Teleport Shooter To Impact";
			behaviourDef.Type = typeof(MC_TeleportShooter);
			// Slot 26 carries only a BOOL setting, with no numeric values at all.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("onlyOnUnits", UI_FieldType.BOOL, "OnlyWhenHittingUnits")
			};
			array28[num27] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array29 = array;
			int num28 = 27;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "recall";
			behaviourDef.Label = "Mark And Recall";
			behaviourDef.Type = typeof(MC_MarkRecall);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("recallAfter", UI_FieldType.FLOAT, "RecallAfter (s)")
			};
			array29[num28] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array30 = array;
			int num29 = 28;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "healarrow";
			behaviourDef.Label = "Healing Arrow";
			behaviourDef.Type = typeof(MC_HealingArrow);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("heal", UI_FieldType.FLOAT, "Heal (HP)")
			};
			array30[num29] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array31 = array;
			int num30 = 29;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "reviveimpact";
			behaviourDef.Label = "Revive On Impact";
			behaviourDef.Type = typeof(MC_ReviveOnImpact);
			// Slot 29 mixes two FLOAT settings with an INT count. The key count is also used at
			// slots 37 and 44.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("radius", UI_FieldType.FLOAT, "Radius (m)"),
				F("healthPercent", UI_FieldType.FLOAT, "ReviveHealth (%)"),
				F("count", UI_FieldType.INT, "Count")
			};
			array31[num30] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array32 = array;
			int num31 = 30;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "stealbuff";
			behaviourDef.Label = "Steal Buffs";
			behaviourDef.Type = typeof(MC_StealBuff);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("duration", UI_FieldType.FLOAT, "KeepFor (s)")
			};
			array32[num31] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array33 = array;
			int num32 = 31;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "cdrefund";
			behaviourDef.Label = "Ability Cooldown Refund";
			// Slot 31 takes a single FLOAT of seconds per hit.
			behaviourDef.Type = typeof(MC_CooldownRefund);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("secondsPerHit", UI_FieldType.FLOAT, "SecondsPerHit (s)")
			};
			array33[num32] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array34 = array;
			int num33 = 32;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "reload";
			behaviourDef.Label = "Quick Reload On Hit";
			behaviourDef.Type = typeof(MC_QuickReload);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("attackSpeed", UI_FieldType.FLOAT, "AttackSpeed (%)"),
				F("duration", UI_FieldType.FLOAT, "Duration (s)")
			};
			array34[num33] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array35 = array;
			int num34 = 33;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "spawnturret";
			behaviourDef.Label = "Spawn Turret";
			behaviourDef.Type = typeof(MC_SpawnTurret);
			// This is the largest field list in the table, with six settings. It mixes four FLOAT
			// values, a P call with AssetType.PROJECTILE and a BOOL. The damage label ties that
			// value to the case where no projectile is chosen.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("lasts", UI_FieldType.FLOAT, "Lasts (s)"),
				F("interval", UI_FieldType.FLOAT, "ShootEvery (s)"),
				F("range", UI_FieldType.FLOAT, "Range (m)"),
				F("damage", UI_FieldType.FLOAT, "Damage (hp, no projectile)"),
				P("projectile", "Projectile (None = bolts)", AssetType.PROJECTILE),
				F("onlyOnce", UI_FieldType.BOOL, "OnlyOnFirstHit")
			};
			array35[num34] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array36 = array;
			int num35 = 34;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "trap";
			behaviourDef.Label = "Spawn Trap";
			behaviourDef.Type = typeof(MC_SpawnTrap);
			// Slot 34 lists three FLOAT settings: how long it lasts, a trigger radius and damage.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("lasts", UI_FieldType.FLOAT, "Lasts (s)"),
				F("triggerRadius", UI_FieldType.FLOAT, "TriggerRadius (m)"),
				F("damage", UI_FieldType.FLOAT, "Damage (hp)")
			};
			array36[num35] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array37 = array;
			int num36 = 35;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "coverwall";
			behaviourDef.Label = "Spawn Cover Wall";
			behaviourDef.Type = typeof(MC_SpawnCoverWall);
			// Width and height are separate FLOAT settings in metres; this table does not tie them
			// to each other.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("width", UI_FieldType.FLOAT, "Width (m)"),
				F("height", UI_FieldType.FLOAT, "Height (m)"),
				F("lasts", UI_FieldType.FLOAT, "Lasts (s)"),
				F("onlyOnce", UI_FieldType.BOOL, "OnlyOnFirstHit")
			};
			array37[num36] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array38 = array;
			int num37 = 36;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "totem";
			behaviourDef.Label = "Spawn Healing Totem";
			behaviourDef.Type = typeof(MC_SpawnHealTotem);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("lasts", UI_FieldType.FLOAT, "Lasts (s)"),
				F("radius", UI_FieldType.FLOAT, "Radius (m)"),
				F("healPerSecond", UI_FieldType.FLOAT, "HealPerSecond (hp/s)"),
				F("onlyOnce", UI_FieldType.BOOL, "OnlyOnFirstHit")
			};
			array38[num37] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array39 = array;
			int num38 = 37;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "summonkill";
			behaviourDef.Label = "Summon On Kill";
			behaviourDef.Type = typeof(MC_SummonOnKill);
			// Slot 37 pairs a P call using AssetType.UNIT with an INT count. The P call's label
			// spells out the None choice.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				P("unitId", "Unit (None = copy of the victim)", AssetType.UNIT),
				F("count", UI_FieldType.INT, "Count")
			};
			array39[num38] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array40 = array;
			int num39 = 38;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "bounty";
			behaviourDef.Label = "Bounty";
			behaviourDef.Type = typeof(MC_Bounty);
			// Slot 38 holds two per-kill percentages, a duration and an INT cap.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("attackPerKill", UI_FieldType.FLOAT, "Attack (% per kill)"),
				F("movePerKill", UI_FieldType.FLOAT, "Move (% per kill)"),
				F("duration", UI_FieldType.FLOAT, "Duration (s)"),
				F("maxStacks", UI_FieldType.INT, "MaxStacks")
			};
			array40[num39] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array41 = array;
			int num40 = 39;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "shake";
			behaviourDef.Label = "Screen Shake";
			behaviourDef.Type = typeof(MC_ScreenShake);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("amount", UI_FieldType.FLOAT, "Amount (shake strength)"),
				F("duration", UI_FieldType.FLOAT, "Duration (s)")
			};
			array41[num40] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array42 = array;
			int num41 = 40;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "slowmo";
			behaviourDef.Label = "Slow Motion On Kill";
			behaviourDef.Type = typeof(MC_SlowMoKill);
			// The labels give a 0 to 1 range for timeScale and say the duration is in real
			// seconds. No range is enforced anywhere in this table.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("timeScale", UI_FieldType.FLOAT, "Speed (0-1)"),
				F("duration", UI_FieldType.FLOAT, "Duration (real s)")
			};
			array42[num41] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array43 = array;
			int num42 = 41;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "flash";
			behaviourDef.Label = "Hit Flash";
			behaviourDef.Type = typeof(MC_HitFlash);
			// The colour key appears at slots 41, 42 and 45, always as UI_FieldType.VECTOR3. Its
			// label asks for R, G and B components between 0 and 1.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"),
				F("duration", UI_FieldType.FLOAT, "Duration (s)")
			};
			array43[num42] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array44 = array;
			int num43 = 42;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "numbers";
			behaviourDef.Label = "Damage Numbers";
			behaviourDef.Type = typeof(MC_DamageNumbers);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)")
			};
			array44[num43] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array45 = array;
			int num44 = 43;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "hitsounds";
			behaviourDef.Label = "Hit Sounds";
			behaviourDef.Type = typeof(MC_HitSounds);
			// This is the only definition that uses UI_FieldType.SOUND, with one setting for unit
			// hits and one for ground hits.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("onUnits", UI_FieldType.SOUND, "SoundOnUnits"),
				F("onGround", UI_FieldType.SOUND, "SoundOnGround")
			};
			array45[num44] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array46 = array;
			int num45 = 44;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "confetti";
			behaviourDef.Label = "Confetti / Fireworks";
			behaviourDef.Type = typeof(MC_Confetti);
			// The key count has the label Pieces here, while slots 29 and 37 label the same key
			// Count.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("count", UI_FieldType.INT, "Pieces"),
				F("fireworks", UI_FieldType.BOOL, "Fireworks")
			};
			array46[num45] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array47 = array;
			int num46 = 45;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "scorchmark";
			behaviourDef.Label = "Scorch Mark";
			behaviourDef.Type = typeof(MC_ScorchMark);
			// Slot 45 combines two FLOAT settings with a VECTOR3 colour.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("radius", UI_FieldType.FLOAT, "Radius (m)"),
				F("lasts", UI_FieldType.FLOAT, "Lasts (s)"),
				F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)")
			};
			array47[num46] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array48 = array;
			int num47 = 46;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			// Slots 46 to 49 are the definitions whose labels start with "Condition:". They are
			// built exactly like the entries above them.
			behaviourDef.Key = "gatetype";
			behaviourDef.Label = "Condition: Only vs Ranged / Melee";
			behaviourDef.Type = typeof(MC_GateTargetType);
			// OnlyVsRanged and OnlyVsMelee are independent BOOL settings, and this table allows
			// both to be set at once.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("onlyVsRanged", UI_FieldType.BOOL, "OnlyVsRanged"),
				F("onlyVsMelee", UI_FieldType.BOOL, "OnlyVsMelee")
			};
			array48[num47] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array49 = array;
			int num48 = 47;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "gatehurt";
			behaviourDef.Label = "Condition: Shooter Hurt";
			behaviourDef.Type = typeof(MC_GateShooterHurt);
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("belowPercent", UI_FieldType.FLOAT, "ShooterHealthBelow (%)")
			};
			array49[num48] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array50 = array;
			int num49 = 48;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "gatenth";
			behaviourDef.Label = "Condition: Every Nth Shot";
			behaviourDef.Type = typeof(MC_GateEveryNth);
			// n is an INT setting; this table places no lower bound on it.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("n", UI_FieldType.INT, "EveryNthShot")
			};
			array50[num49] = behaviourDef;
			MC_ProjectileBehaviours.BehaviourDef[] array51 = array;
			int num50 = 49;
			behaviourDef = new MC_ProjectileBehaviours.BehaviourDef();
			behaviourDef.Impact = true;
			behaviourDef.Key = "gatechance";
			behaviourDef.Label = "Condition: Chance";
			behaviourDef.Type = typeof(MC_GateChance);
			// percent is a FLOAT, and its label gives it in percent.
			behaviourDef.Fields = new MC_ProjectileBehaviours.FieldDef[]
			{
				F("percent", UI_FieldType.FLOAT, "Chance (%)")
			};
			// This is the last write, to slot 49, the final index of the 50-slot array, so after
			// this store no slot is left null.
			array51[num50] = behaviourDef;
			// Returns the filled array itself. The arrayN aliases end with the method, so it keeps
			// no other reference to the array.
			return array;
		}
	}
}
