/*
 * Reaches an optional card-delete manager only through reflection, so this plugin loads and runs
 * whether or not that type exists. The members are resolved once in static initializers. Installed
 * checks that they resolved, and CanDeleteNow adds the live pick-phase, local-turn and instance
 * checks. DeletablePlayer and Delete both go through CanDeleteNow before touching the manager. A
 * reflection failure becomes a false or -1 result and at most one logged warning.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnboundLib;
using UnityEngine;

namespace FriendsCardBar.Game {
    // Soft integration with the Card Deletion mod. Every reflection target is
    // required; if any is missing the strip's delete target stays disabled
    // instead of partially firing.
    internal static class CardDeletionBridge {
        private static readonly Type Manager = AccessTools.TypeByName("Rounds2Mod.CardDeleteManager");
        /// <summary>
        /// Each lookup is guarded on Manager, so a missing type leaves every member null instead of
        /// throwing during static initialization.
        /// </summary>
        private static readonly FieldInfo IsPickPhase = Manager == null ? null : AccessTools.Field(Manager, "isPickPhase");
        private static readonly FieldInfo Instance = Manager == null ? null : AccessTools.Field(Manager, "instance");
        private static readonly FieldInfo PickerField = Manager == null ? null : AccessTools.Field(Manager, "currentPickerID");
        private static readonly MethodInfo LocalTurn = Manager == null ? null : AccessTools.Method(Manager, "IsLocalPlayerTurn");
        private static readonly MethodInfo RequestDelete = Manager == null ? null : AccessTools.Method(Manager, "RequestDelete", new[] { typeof(CardInfo) });
        private static bool warned;

        public static bool Installed {
            get { return IsPickPhase != null && Instance != null && LocalTurn != null && RequestDelete != null; }
        }
        // Local click-time preflight.
        public static bool CanDeleteNow {
            get {
                if (!Installed) return false;
                try {
                    // The fields and method are used with a null target, so they are treated as
                    // static members; a bad cast or an exception from the invoked method ends in
                    // the catch.
                    return (bool)IsPickPhase.GetValue(null)
                        && (bool)LocalTurn.Invoke(null, null)
                        && Instance.GetValue(null) != null;
                } catch (Exception ex) {
                    Warn(ex);
                    return false;
                }
            }
        }
        // The picking player as Card Deletion reports it, or -1 when no
        // deletion is possible right now.
        public static int DeletablePlayer {
            get {
                // PickerField is not part of Installed, so it is checked here separately.
                if (!CanDeleteNow || PickerField == null) return -1;
                try { return (int)PickerField.GetValue(null); } catch { return -1; }
            }
        }
        public static bool Delete(CardInfo card) {
            if (card == null || !CanDeleteNow) return false;
            try {
                RequestDelete.Invoke(Instance.GetValue(null), new object[] { card });
                Plugin.Log.LogInfo("[fcb] asked Card Deletion to delete " + card.cardName);
                return true;
            } catch (Exception ex) {
                Warn(ex);
                return false;
            }
        }
        /// <summary>
        /// Only the first failure is logged; warned is set nowhere else and never cleared, so later
        /// failures stay silent.
        /// </summary>
        private static void Warn(Exception e) {
            if (warned) return;
            warned = true;
            Plugin.Log.LogWarning("[fcb] Card Deletion bridge failed: " + e);
        }
    }
}
