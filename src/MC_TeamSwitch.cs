using System;
using System.Reflection;
using Landfall.TABS;
using Landfall.TABS.AI;
using Landfall.TABS.AI.Systems;
using Unity.Entities;
using UnityEngine;

namespace GarneNo
{
    // ====== runtime team switching ==================================================
    //
    // A unit's team is kept in several places: unit.Team, unit.data.team, the AI
    // TeamSystem's own team lists (reached by reflection), the AI's ECS Team component
    // and the TeamHolders under the unit.  Switch moves all of them to the new team.
    public static class MC_TeamSwitch
    {
        internal static MethodInfo addToTeam, removeFromTeam;

        /// <summary>
        /// A unit already on the target team is left untouched. Otherwise every step below runs,
        /// and a failed step only logs a warning.
        /// </summary>
        public static void Switch(Unit u, Team to)
        {
            DataHandler data = u.data;
            Team from = data.team;
            if (from == to) return;
            try
            {
                var sys = World.Active.GetOrCreateManager<TeamSystem>();
                // The reflected methods are looked up once and cached. If a name is not found, the
                // null-conditional Invoke skips that call, and the unit stays in TeamSystem's old
                // list.
                if (addToTeam == null)
                {
                    addToTeam = typeof(TeamSystem).GetMethod("AddUnitToTeam", BindingFlags.Instance | BindingFlags.NonPublic);
                    removeFromTeam = typeof(TeamSystem).GetMethod("RemoveUnitFromTeam", BindingFlags.Instance | BindingFlags.NonPublic);
                }
                // Removing from the old team happens before adding to the new one, so no step adds
                // the unit while it is still in the old list.
                removeFromTeam?.Invoke(sys, new object[] { u, from });
                addToTeam?.Invoke(sys, new object[] { u, to, false });
            }
            catch (Exception e) { Debug.LogWarning("UC++ : team list switch failed: " + e.Message); }
            // These run even when the TeamSystem step threw.
            u.Team = to;
            data.team = to;
            // the AI's own Team component (the ECS one, not Unit.Team) has to move too,
            // or the AI keeps fighting for the old team.
            try
            {
                GameObjectEntity ge = u.GetComponent<GameObjectEntity>();
                if (ge != null && ge.EntityManager != null && ge.EntityManager.HasComponent<Landfall.TABS.AI.Components.Team>(ge.Entity))
                    ge.EntityManager.SetSharedComponentData(ge.Entity, new Landfall.TABS.AI.Components.Team { Value = (int)to });
            }
            catch (Exception e) { Debug.LogWarning("UC++ : AI team switch failed: " + e.Message); }
            // Without includeInactive, GetComponentsInChildren returns only active holders, so
            // inactive children keep the old team.
            TeamHolder[] holders = u.GetComponentsInChildren<TeamHolder>();
            for (int i = 0; i < holders.Length; i++) holders[i].team = to;
        }
    }
}
