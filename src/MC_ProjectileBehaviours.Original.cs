/*
 * Builds the catalogue of projectile behaviours a user can stack onto one attack. Each entry pairs
 * a short key and display label with the component type that carries the behaviour, an optional
 * description, and the list of editable fields for it. The field labels hold the units, ranges and
 * special values shown next to each input, such as "0 = off", "- = push" or "180 = any". The
 * Impact flag separates on-hit behaviours from in-flight ones. Requires names a component the
 * entry needs alongside it.
 */
using System;
using GarneNo.Fields;
using UnityEngine;

namespace GarneNo
{
	// Reusable ingredients you can stack onto one attack/hit/projectile, in any mix, with the
	// numbers of each one typed in: homing, split (>=2 projectiles), pierce (goes through several
	// units, weaker each hit), bounce, stick (nails into a unit and stays attached), trail, chain
	// lightning, gravity well, hazard zone, lifesteal / heal allies, suck-in, spawn a unit on hit,
	// wave flight, spin, detonate after a delay, boomerang, rocket boost, orbit, blink, warp.
	public static partial class MC_ProjectileBehaviours
	{
		/// <summary>
		/// A new array and new field lists are built on every call, with nothing cached, so callers
		/// get their own copy each time. Entries come back in the order written here. Only homing,
		/// split, cluster and pierce set Desc; every other entry leaves it at its default. Limits
		/// written into labels, such as "max 30", "1-4" or the 300-per-shot cap, are only text
		/// here; this method checks none of them.
		/// </summary>
		private static BehaviourDef[] DefsOriginal()
		{
			// There are forty entries, and every key in the array is distinct. The twelve Impact
			// entries sit together, from "bounce" to "summon". Only "stickdmg" sets Requires,
			// naming ProjectileStick, the same type the "stick" entry uses. Field identifiers may
			// repeat across entries, like "range", "radius" or "colour", since each list belongs
			// to its own entry. Within one entry, no identifier appears twice.
			return new[]
			{
				new BehaviourDef { Key = "homing", Label = "Homing", Type = typeof(MC_Homing), Desc = "Steers toward an enemy while flying. Turn speed is how sharply it can curve (deg/s); it only looks for targets within range (m) and inside the view angle (deg, 180 = all around).", Fields = new[]
					{ F("turnSpeed", UI_FieldType.FLOAT, "TurnSpeed (deg/s)"), F("range", UI_FieldType.FLOAT, "Range (m)"), F("startDelay", UI_FieldType.FLOAT, "StartDelay (s)"), F("maxAngle", UI_FieldType.FLOAT, "ViewAngle (deg, 180 = any)"), O("targetMode", "Target", "Nearest/Locked (first target)/Weakest/Strongest"), F("loseLockRange", UI_FieldType.FLOAT, "LoseLockRange (m, 0 = never)") } },
				new BehaviourDef { Key = "wave", Label = "Wave Flight", Type = typeof(MC_WaveFlight), Fields = new[]
					{ F("amplitude", UI_FieldType.FLOAT, "Amplitude (m)"), F("frequency", UI_FieldType.FLOAT, "Frequency (swings/s)"), F("vertical", UI_FieldType.BOOL, "UpAndDown") } },
				new BehaviourDef { Key = "spin", Label = "Spin", Type = typeof(ProjectileRotate), Fields = new[]
					{ F("rotation", UI_FieldType.VECTOR3, "Spin X,Y,Z (deg/s)"), F("self", UI_FieldType.BOOL, "LocalAxes") } },
				new BehaviourDef { Key = "trail", Label = "Trail", Type = typeof(MC_ProjectileTrail), Fields = new[]
					{ F("width", UI_FieldType.FLOAT, "Width (m)"), F("length", UI_FieldType.FLOAT, "Length (seconds)"), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"), F("opacity", UI_FieldType.FLOAT, "Opacity (0-1)") } },
				new BehaviourDef { Key = "boomerang", Label = "Boomerang", Type = typeof(MC_Boomerang), Fields = new[]
					{ F("outDistance", UI_FieldType.FLOAT, "OutDistance (m)"), F("curve", UI_FieldType.FLOAT, "Curve (deg/s)"), F("turnSpeed", UI_FieldType.FLOAT, "ReturnTurnSpeed (deg/s)"), F("flyLevel", UI_FieldType.BOOL, "IgnoreGravity"), F("maxTime", UI_FieldType.FLOAT, "MaxFlightTime (s)") } },
				new BehaviourDef { Key = "rocket", Label = "Rocket Boost", Type = typeof(MC_RocketBoost), Fields = new[]
					{ F("delay", UI_FieldType.FLOAT, "BoostDelay (s)"), F("acceleration", UI_FieldType.FLOAT, "Acceleration (m/s per s)"), F("maxSpeed", UI_FieldType.FLOAT, "TopSpeed (m/s)"), F("ignoreGravity", UI_FieldType.BOOL, "IgnoreGravity"), P("fx", "BoostEffect (None = flame)", AssetType.FX), F("fxScale", UI_FieldType.FLOAT, "EffectScale (x)") } },
				new BehaviourDef { Key = "orbit", Label = "Orbit The Shooter", Type = typeof(MC_Orbit), Fields = new[]
					{ F("radius", UI_FieldType.FLOAT, "Radius (m)"), F("speed", UI_FieldType.FLOAT, "Speed (deg/s)"), F("height", UI_FieldType.FLOAT, "Height (m)"), F("duration", UI_FieldType.FLOAT, "Duration (s)"), F("rehitInterval", UI_FieldType.FLOAT, "RehitEvery (s)") } },
				new BehaviourDef { Key = "blink", Label = "Teleport Blink", Type = typeof(MC_Blink), Fields = new[]
					{ F("interval", UI_FieldType.FLOAT, "BlinkEvery (s)"), F("distance", UI_FieldType.FLOAT, "BlinkDistance (m)"), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"), P("fx", "BlinkEffect", AssetType.FX) } },
				new BehaviourDef { Key = "split", Label = "Split Mid-Air", Type = typeof(MC_SplitMidAir), Desc = "Breaks into several pieces a moment after firing, fanned out around its flight direction. Spread is how wide the fan opens (deg); pieces are copies unless you pick a projectile.", Fields = new[]
					{ F("delay", UI_FieldType.FLOAT, "SplitAfter (s)"), F("count", UI_FieldType.INT, "Pieces (max 30)"), F("spread", UI_FieldType.FLOAT, "Spread (deg)"), P("projectile", "PieceProjectile (None = copies)", AssetType.PROJECTILE), F("removeOriginal", UI_FieldType.BOOL, "RemoveOriginal"), F("childDamagePercent", UI_FieldType.FLOAT, "PieceDamage (%)") } },
				new BehaviourDef { Impact = true, Key = "bounce", Label = "Bounce", Type = typeof(ProjectileBounce), Fields = new[]
					{ F("minBounce", UI_FieldType.FLOAT, "MinBounce (0-1)"), F("maxBounce", UI_FieldType.FLOAT, "MaxBounce (0-1)"), F("minVel", UI_FieldType.FLOAT, "MinSpeed (m/s)") } },
				new BehaviourDef { Impact = true, Key = "stick", Label = "Stick Into Target", Type = typeof(ProjectileStick), Fields = new[]
					{ F("minWeight", UI_FieldType.FLOAT, "MinTargetWeight (mass)"), F("hardStick", UI_FieldType.BOOL, "HardStick"), F("drag", UI_FieldType.FLOAT, "Drag (follow damping)"), F("spring", UI_FieldType.FLOAT, "Spring (follow strength)") } },
				new BehaviourDef { Impact = true, Key = "stickdmg", Label = "Damage While Stuck", Type = typeof(MC_StickDamage), Requires = typeof(ProjectileStick), Fields = new[]
					{ F("damagePerSecond", UI_FieldType.FLOAT, "DamagePerSecond (hp/s)"), F("duration", UI_FieldType.FLOAT, "Duration (s)") } },
				new BehaviourDef { Impact = true, Key = "effect", Label = "Status Effect", Type = typeof(ProjectileHitAddEffect), Fields = new[]
					{ F("EffectPrefab", UI_FieldType.DROPDOWN, "Effect"), F("addToDead", UI_FieldType.BOOL, "AffectDeadUnits") } },
				new BehaviourDef { Impact = true, Key = "cluster", Label = "Split On Hit (spawn projectiles)", Type = typeof(MC_HitSpawnProjectile), Desc = "Bursts into more projectiles where it hits, bouncing off the surface. Pick the piece projectile or tick Copy Of This; Depth 2+ lets pieces split again (capped at 300 per shot).", Fields = new[]
					{ F("projectile", UI_FieldType.LISTITEM, "Projectile (None + CopyOfThis = copies)"), F("count", UI_FieldType.INT, "Count (max 30)"), F("spread", UI_FieldType.FLOAT, "Spread (deg)"), F("onlyOnce", UI_FieldType.BOOL, "OnlyOnFirstHit"), F("copySelf", UI_FieldType.BOOL, "CopyOfThisProjectile"), F("childDamagePercent", UI_FieldType.FLOAT, "PieceDamage (%)"), F("maxDepth", UI_FieldType.INT, "SplitDepth (1-4, 1 = pieces don't split)") } },
				new BehaviourDef { Impact = true, Key = "pierce", Label = "Pierce", Type = typeof(MC_Pierce), Desc = "Goes through several units instead of stopping at the first. Each unit pierced takes away a share of its damage and speed (0.25 = 25% less each time).", Fields = new[]
					{ F("pierceCount", UI_FieldType.INT, "UnitsToPierce"), F("damageFalloff", UI_FieldType.FLOAT, "DamageLossPerHit (0-1)"), F("speedFalloff", UI_FieldType.FLOAT, "SpeedLossPerHit (0-1)"), F("throughShields", UI_FieldType.BOOL, "PierceShieldsAndBlocks") } },
				new BehaviourDef { Impact = true, Key = "chain", Label = "Chain Lightning", Type = typeof(MC_ChainLightning), Fields = new[]
					{ F("jumps", UI_FieldType.INT, "Jumps"), F("range", UI_FieldType.FLOAT, "JumpRange (m)"), F("damage", UI_FieldType.FLOAT, "Damage (hp)"), F("falloff", UI_FieldType.FLOAT, "DamageKeptPerJump (0-1)"), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"), F("width", UI_FieldType.FLOAT, "BoltWidth (m)"), P("fx", "EffectOnEachTarget", AssetType.FX) } },
				new BehaviourDef { Impact = true, Key = "well", Label = "Gravity Well", Type = typeof(MC_GravityWell), Fields = new[]
					{ F("radius", UI_FieldType.FLOAT, "Radius (m)"), F("strength", UI_FieldType.FLOAT, "Strength (pull force, - = push)"), F("duration", UI_FieldType.FLOAT, "Duration (s)"), F("affectAllies", UI_FieldType.BOOL, "AffectAllies"), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"), P("fx", "Effect", AssetType.FX) } },
				new BehaviourDef { Impact = true, Key = "fuse", Label = "Delayed Detonation", Type = typeof(MC_DelayedDetonation), Fields = new[]
					{ F("fuse", UI_FieldType.FLOAT, "Fuse (s)"), F("damage", UI_FieldType.FLOAT, "ExplosionDamage (hp)"), F("radius", UI_FieldType.FLOAT, "ExplosionRadius (m)"), F("force", UI_FieldType.FLOAT, "ExplosionForce (push strength)"), P("explosionFx", "ExplosionEffect (None = default)", AssetType.FX), F("fxScale", UI_FieldType.FLOAT, "EffectScale (x)"), F("stickToTarget", UI_FieldType.BOOL, "StickToTarget") } },
				new BehaviourDef { Impact = true, Key = "zone", Label = "Hazard Zone", Type = typeof(MC_HazardZone), Fields = new[]
					{ F("radius", UI_FieldType.FLOAT, "Radius (m)"), F("duration", UI_FieldType.FLOAT, "Duration (s)"), F("damagePerSecond", UI_FieldType.FLOAT, "DamagePerSecond (hp/s)"), F("healAlliesPerSecond", UI_FieldType.FLOAT, "HealAlliesPerSecond (hp/s)"), F("effect", UI_FieldType.DROPDOWN, "StatusEffect"), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"), P("fx", "ZoneEffect", AssetType.FX) } },
				new BehaviourDef { Impact = true, Key = "lifesteal", Label = "Lifesteal / Heal Allies", Type = typeof(MC_Lifesteal), Fields = new[]
					{ F("lifestealPercent", UI_FieldType.FLOAT, "LifestealPercent (%)"), F("healAllies", UI_FieldType.BOOL, "HealAlliesItHits"), F("allyHeal", UI_FieldType.FLOAT, "AllyHealAmount (hp)") } },
				new BehaviourDef { Impact = true, Key = "summon", Label = "Spawn Unit On Hit", Type = typeof(MC_SpawnUnitOnHit), Fields = new[]
					{ P("unitId", "Unit", AssetType.UNIT), F("count", UI_FieldType.INT, "Count"), F("onlyOnce", UI_FieldType.BOOL, "OnlyOnFirstHit") } },
				new BehaviourDef { Key = "speedchange", Label = "Speed Up / Slow Down", Type = typeof(MC_SpeedChange), Fields = new[]
					{ F("perSecond", UI_FieldType.FLOAT, "SpeedMultiplierPerSecond (x/s)"), F("minSpeed", UI_FieldType.FLOAT, "MinSpeed (m/s)"), F("maxSpeed", UI_FieldType.FLOAT, "MaxSpeed (m/s)") } },
				new BehaviourDef { Key = "zigzag", Label = "Zigzag", Type = typeof(MC_Zigzag), Fields = new[]
					{ F("interval", UI_FieldType.FLOAT, "TurnEvery (s)"), F("angle", UI_FieldType.FLOAT, "TurnAngle (deg)") } },
				new BehaviourDef { Key = "corkscrew", Label = "Corkscrew", Type = typeof(MC_Corkscrew), Fields = new[]
					{ F("radius", UI_FieldType.FLOAT, "Radius (m)"), F("turnsPerSecond", UI_FieldType.FLOAT, "TurnsPerSecond (turns/s)") } },
				new BehaviourDef { Key = "hover", Label = "Hover Then Strike", Type = typeof(MC_HoverStrike), Fields = new[]
					{ F("hoverAfter", UI_FieldType.FLOAT, "HoverAfter (s)"), F("hoverTime", UI_FieldType.FLOAT, "HoverTime (s)"), F("strikeSpeed", UI_FieldType.FLOAT, "StrikeSpeed (m/s)"), F("range", UI_FieldType.FLOAT, "TargetRange (m)") } },
				new BehaviourDef { Key = "skydrop", Label = "Sky Drop", Type = typeof(MC_SkyDrop), Fields = new[]
					{ F("climbTime", UI_FieldType.FLOAT, "ClimbTime (s)"), F("climbSpeed", UI_FieldType.FLOAT, "ClimbSpeed (m/s)"), F("dropSpeed", UI_FieldType.FLOAT, "DropSpeed (m/s)"), F("range", UI_FieldType.FLOAT, "TargetRange (m)") } },
				new BehaviourDef { Key = "gravscale", Label = "Gravity Scale", Type = typeof(MC_GravityScale), Fields = new[]
					{ F("scale", UI_FieldType.FLOAT, "Gravity (1 = normal, 0 = none)") } },
				new BehaviourDef { Key = "grow", Label = "Grow / Shrink In Flight", Type = typeof(MC_GrowInFlight), Fields = new[]
					{ F("endScale", UI_FieldType.FLOAT, "EndSize (x)"), F("growTime", UI_FieldType.FLOAT, "Over (s)") } },
				new BehaviourDef { Key = "seekallies", Label = "Seek Wounded Allies (heals)", Type = typeof(MC_SeekAllies), Fields = new[]
					{ F("turnSpeed", UI_FieldType.FLOAT, "TurnSpeed (deg/s)"), F("range", UI_FieldType.FLOAT, "Range (m)"), F("heal", UI_FieldType.FLOAT, "Heal (HP)"), F("healBelow", UI_FieldType.FLOAT, "OnlyAlliesBelow (% HP)") } },
				new BehaviourDef { Key = "aim", Label = "Perfect Aim", Type = typeof(MC_PerfectAim), Fields = new[]
					{ F("delay", UI_FieldType.FLOAT, "AimAfter (s)"), F("leadTarget", UI_FieldType.BOOL, "LeadMovingTargets"), F("range", UI_FieldType.FLOAT, "Range (m)") } },
				new BehaviourDef { Key = "ring", Label = "Burst Into Ring", Type = typeof(MC_RingBurst), Fields = new[]
					{ F("after", UI_FieldType.FLOAT, "BurstAfter (s)"), F("count", UI_FieldType.INT, "Pieces"), P("projectile", "PieceProjectile (None = copies)", AssetType.PROJECTILE), F("tilt", UI_FieldType.FLOAT, "TiltUp (deg)"), F("removeOriginal", UI_FieldType.BOOL, "RemoveOriginal") } },
				new BehaviourDef { Key = "bomber", Label = "Drop Bombs", Type = typeof(MC_DropBombs), Fields = new[]
					{ F("interval", UI_FieldType.FLOAT, "DropEvery (s)"), F("damage", UI_FieldType.FLOAT, "BombDamage (hp)"), F("radius", UI_FieldType.FLOAT, "BombRadius (m)"), P("projectile", "BombProjectile (None = bombs)", AssetType.PROJECTILE), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)") } },
				new BehaviourDef { Key = "turret", Label = "Shoot While Flying", Type = typeof(MC_ShootWhileFlying), Fields = new[]
					{ F("interval", UI_FieldType.FLOAT, "ShootEvery (s)"), F("range", UI_FieldType.FLOAT, "Range (m)"), F("speed", UI_FieldType.FLOAT, "ShotSpeed (m/s)"), P("projectile", "ShotProjectile (None = copies)", AssetType.PROJECTILE) } },
				new BehaviourDef { Key = "scorch", Label = "Scorch Nearby", Type = typeof(MC_ScorchNearby), Fields = new[]
					{ F("radius", UI_FieldType.FLOAT, "Radius (m)"), F("damagePerSecond", UI_FieldType.FLOAT, "DamagePerSecond (hp/s)"), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)") } },
				new BehaviourDef { Key = "suck", Label = "Suck In Enemies", Type = typeof(MC_SuckIn), Fields = new[]
					{ F("radius", UI_FieldType.FLOAT, "Radius (m)"), F("strength", UI_FieldType.FLOAT, "Strength (pull force, - = push)"), F("affectAllies", UI_FieldType.BOOL, "AffectAllies") } },
				new BehaviourDef { Key = "plow", Label = "Plow Through", Type = typeof(MC_Plow), Fields = new[]
					{ F("radius", UI_FieldType.FLOAT, "Radius (m)"), F("force", UI_FieldType.FLOAT, "Force (push strength)"), F("damage", UI_FieldType.FLOAT, "Damage (hp)") } },
				new BehaviourDef { Key = "trailzone", Label = "Leave Hazard Trail", Type = typeof(MC_HazardTrail), Fields = new[]
					{ F("interval", UI_FieldType.FLOAT, "PatchEvery (s)"), F("radius", UI_FieldType.FLOAT, "PatchRadius (m)"), F("duration", UI_FieldType.FLOAT, "PatchLasts (s)"), F("damagePerSecond", UI_FieldType.FLOAT, "DamagePerSecond (hp/s)"), F("effect", UI_FieldType.DROPDOWN, "StatusEffect"), F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"), P("fx", "PatchEffect", AssetType.FX) } },
				new BehaviourDef { Key = "glow", Label = "Glow", Type = typeof(MC_Glow), Fields = new[]
					{ F("colour", UI_FieldType.VECTOR3, "Colour R,G,B (0-1)"), F("intensity", UI_FieldType.FLOAT, "Brightness (light strength)"), F("range", UI_FieldType.FLOAT, "LightRange (m)") } },
				new BehaviourDef { Key = "fizzle", Label = "Fizzle Out", Type = typeof(MC_Fizzle), Fields = new[]
					{ F("maxTime", UI_FieldType.FLOAT, "MaxTime (s, 0 = off)"), F("maxDistance", UI_FieldType.FLOAT, "MaxDistance (m, 0 = off)"), F("explode", UI_FieldType.BOOL, "ExplodeWhenItEnds"), F("damage", UI_FieldType.FLOAT, "ExplosionDamage (hp)"), F("radius", UI_FieldType.FLOAT, "ExplosionRadius (m)") } },
				new BehaviourDef { Key = "warp", Label = "Warp To Target", Type = typeof(MC_WarpToTarget), Fields = new[]
					{ F("after", UI_FieldType.FLOAT, "WarpAfter (s)"), F("range", UI_FieldType.FLOAT, "Range (m)"), F("appearDistance", UI_FieldType.FLOAT, "AppearsThisFarAway (m)") } }
			};
		}
	}
}
