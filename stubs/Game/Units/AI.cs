// Stand-in for the game's code: the AI's ECS components, targeting/movement modifiers and the team lists.
using System.Collections.Generic;
using UnityEngine;
using Unity.Entities;
using Landfall.TABS;

namespace Landfall.TABS.AI
{
    /// <summary>Present so that the namespace exists for src's using directive.</summary>
    public static class Anchor { }
}

namespace Landfall.TABS.AI.Components
{
    /// <summary>The unit's team as the AI sees it.</summary>
    public struct Team : ISharedComponentData { public int Value; }

    public struct IsDead : IComponentData { }
}

namespace Landfall.TABS.AI.Components.Tags
{
    /// <summary>A targeting rule the blueprint picks for its AI.</summary>
    public interface ITargetingComponent : IComponentData { }

    public struct UnitTag : IComponentData { }
    public struct HasTargetTag : IComponentData { public Entity Target; }
    public struct EnemyLeastWeightTargeting : ITargetingComponent { }
    public struct FindNearestFriendTargeting : ITargetingComponent { }
    public struct FriendlyHighestPriceTargeting : ITargetingComponent { }
    public struct FriendlyLeastHealthTargeting : ITargetingComponent { }
}

namespace Landfall.TABS.AI.Components.Modifiers
{
    /// <summary>A movement rule the blueprint gives its AI.</summary>
    public interface IMovementComponent : IComponentData { }

    public struct KeepPreferredDistance : IMovementComponent { }
    public struct KeepRangedDistance : IMovementComponent { }
    public struct NeverStopRunning : IMovementComponent { }
    public struct FleeDistance : IMovementComponent { public float Value; }
}

namespace Landfall.TABS.AI.Systems
{
    /// <summary>The battle's team lists: which units fight for which team, and which still live.</summary>
    public class TeamSystem : ComponentSystem
    {
        private readonly Dictionary<Landfall.TABS.Team, List<Unit>> teams = new Dictionary<Landfall.TABS.Team, List<Unit>>
        {
            { Landfall.TABS.Team.Red, new List<Unit>() }, { Landfall.TABS.Team.Blue, new List<Unit>() }
        };
        private readonly HashSet<Unit> excluded = new HashSet<Unit>();

        /// <summary>The active world's team system.</summary>
        public static TeamSystem Current => World.Active.GetOrCreateManager<TeamSystem>();

        protected override void OnUpdate() { }

        public void AddUnit(Entity entity, GameObject go, Transform transform, Rigidbody mainRig, DataHandler data, Landfall.TABS.Team team, Unit unit, bool excludeFromWinCondition)
        {
            AddUnitToTeam(unit, team, excludeFromWinCondition);
        }

        public void AddUnit(Unit unit, Landfall.TABS.Team team, bool excludeFromWinCondition) { AddUnitToTeam(unit, team, excludeFromWinCondition); }

        public void RemoveEntity(Entity entity, Landfall.TABS.Team team, Unit unit) { RemoveUnitFromTeam(unit, team); }

        private void AddUnitToTeam(Unit unit, Landfall.TABS.Team team, bool excludeFromWinCondition)
        {
            if (unit == null) return;
            if (!teams[team].Contains(unit)) teams[team].Add(unit);
            if (excludeFromWinCondition) excluded.Add(unit); else excluded.Remove(unit);
        }

        private void RemoveUnitFromTeam(Unit unit, Landfall.TABS.Team team) { teams[team].Remove(unit); excluded.Remove(unit); }

        /// <summary>The team's units still in the scene.</summary>
        public List<Unit> GetTeamUnits(Landfall.TABS.Team team)
        {
            teams[team].RemoveAll(u => u == null);
            return new List<Unit>(teams[team]);
        }

        /// <summary>Units of the team that are alive and count for the win.</summary>
        public int AliveCount(Landfall.TABS.Team team)
        {
            int n = 0;
            foreach (Unit u in GetTeamUnits(team))
                if (!excluded.Contains(u) && u.data != null && !u.data.Dead) n++;
            return n;
        }

        public void Clear() { teams[Landfall.TABS.Team.Red].Clear(); teams[Landfall.TABS.Team.Blue].Clear(); excluded.Clear(); }
    }
}
