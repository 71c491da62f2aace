/*
 * Static delegate slots and handler lists let the mechanics code reach editor and battle features
 * without referring to them directly; a slot left null means the feature is absent. Visible,
 * Stopped and Premade fold the null check into a plain bool. Stopped and Premade are false when
 * their hook is unset, while Visible then depends on the tab alone. The three lists hold damage
 * handlers that receive damage by ref and so may change it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using Landfall.TABS;
using GarneNo.Fields;
using UnityEngine;

namespace GarneNo
{
    // Indirection between the mechanics layer and the editor layer. Mechanics
    // call through these with a null check.
    public static class MC_Hooks
    {
        /// <summary>
        /// Each field holds one delegate or a multicast chain and stays null until something
        /// assigns it, so every caller must test it before invoking.
        /// </summary>
        public static Func<DataHandler, bool> RoutineHeld;
        public static Func<UnitBlueprint, int, string> SlotName;
        public static Action<UnitBlueprint, List<string>> Summary;
        public static Func<UnitBlueprint, string, string, object> FieldDefault;
        public static Func<UnitBlueprint, string, string, object, bool> FieldWrite;
        public static Action EditorTick;
        public static Action<Landfall.TABS.Unit> UnitScanned;
        public static Func<string, bool> FieldVisible;
        public static Action<MC_UIGroup> GroupHeader;
        public static Action<MC_UIData> FieldLabel;
        public static Func<string, bool> IsPremade;
        public static Action EnsurePremades;
        public static Func<string[]> ActionNames;
        public static Func<string[]> TriggerNames;
        public static Func<string[]> ConditionNames;
        public static Func<string[]> TargetNames;
        public static Action TestCleanup;
        public static Action<DataHandler, bool> Guarded;
        public static Action<DataHandler, Landfall.TABS.Unit, bool> GuardedBy;
        public static Action<DataHandler> BlockCut;
        public static Func<DataHandler, Vector3, bool> ImpulseHeld;          // return true to take the impulse yourself
        public static Func<DataHandler, Vector3, Transform, bool> FxFrozen;
        public static Action<DataHandler, Landfall.TABS.Unit, int, float, string> HitLanding;
        public static Action<DataHandler, Landfall.TABS.Unit, int, float> HitTaken;
        public static Action<DataHandler, Landfall.TABS.Unit> Died;
        public static Action<Harmony> Patch;
        public static Action Installed;
        public static Func<bool> TimeStopped;
        public static Func<bool> Busy;
        public static Func<bool> DomainOpen;
        public static Action BattleEnded;
        public static Action<StringBuilder> DebugLines;
        public static Action<GameObject> TagFx;
        public static Action<UnitBlueprint, Action<string, Action, bool, string>> AbilityButtons;
        public static Func<UnitBlueprint, float, bool> EditorWindows;
        public static Action<GameObject> EditorHost;
        public static Func<string> TakeMessage;
        public static Action BattleHud;

        // True when the parameter shows under the current tab; FieldVisible
        // is ANDed in.
        public static bool Visible(string param)
        {
            // The tab check comes first, so a hidden tab hides the parameter whatever FieldVisible
            // returns; with FieldVisible unset, the tab alone decides.
            if (!MC_EditorTools.TabShows(param)) return false;
            return FieldVisible == null || FieldVisible(param);
        }

        public static bool Stopped => TimeStopped != null && TimeStopped();
        public static bool Premade(string name) => IsPremade != null && IsPremade(name);

        /// <summary>
        /// Damage is passed by ref, so a handler in Intercepts or Defences can change the amount
        /// the caller goes on to use.
        /// </summary>
        public delegate bool InterceptFn(DataHandler victim, ref float damage,
            Landfall.TABS.Unit damager, int kind);
        /// <summary>
        /// The lists are readonly references: handlers are added to or removed from them, but the
        /// lists themselves are never replaced.
        /// </summary>
        public static readonly List<InterceptFn> Intercepts = new List<InterceptFn>();
        public delegate void ModifyFn(DataHandler victim, Landfall.TABS.Unit damager,
            int kind, ref float damage);
        /// <summary>
        /// AttackMods take the same ref damage but return nothing.
        /// </summary>
        public static readonly List<ModifyFn> AttackMods = new List<ModifyFn>();
        public static readonly List<InterceptFn> Defences = new List<InterceptFn>();
    }
}
