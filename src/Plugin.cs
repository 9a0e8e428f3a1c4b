/*
 * Entry point of a BepInEx plugin. Awake binds three settings and registers an Unbound menu, and
 * Start creates the bar and feed views and installs the death and stat hooks. Update polls dev
 * commands and reapplies the old-bar hiding once a second. Every settings change, whether from the
 * menu or from SetBar and SetFeed, goes through Set, which stores the value, reapplies the old-bar
 * state and raises SettingsChanged.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FriendsCardBar.Game;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Utils.UI;
using UnityEngine;

namespace FriendsCardBar
{
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("root.rarity.lib", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.bosssloth.rounds.BetterChat", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.BossSloth.CardBarPatch", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(Guid, "Friends Card Bar", Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "zalletor.rounds.friendscardbar";
        public const string Version = "1.1.8";
        
        internal static Plugin Instance;
        internal static ManualLogSource Log;
        internal static Harmony Harmony;

        private static ConfigEntry<bool> barEnabled;
        private static ConfigEntry<bool> feedEnabled;
        private static ConfigEntry<float> size;

        internal static bool BarEnabled => barEnabled.Value;
        internal static bool FeedEnabled => feedEnabled.Value;
        /// <summary>
        /// The value is clamped on read, so a config file edited outside 0.75 to 1.5 still gives a
        /// usable size.
        /// </summary>
        internal static float Size => Mathf.Clamp(size.Value, 0.75f, 1.5f);

        /// <summary>Fires when any setting changes.</summary>
        internal static event Action SettingsChanged;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            Harmony = new Harmony(Guid);

            barEnabled = Config.Bind("Friends Card Bar", "Card bar", true,
                "Show the new card bar (off brings back the old one).");
            feedEnabled = Config.Bind("Friends Card Bar", "Kill feed", true,
                "Show the kill feed.");
            size = Config.Bind("Friends Card Bar", "Size", 1f, "Overall size, 0.75 to 1.5.");

            // BuildMenu supplies the menu's contents.
            Unbound.RegisterMenu("Friends Card Bar", () => { }, BuildMenu, null, false);
            Log.LogInfo($"Friends Card Bar {Version} loaded");
        }

        private void Start()
        {
            BarView.Create();
            // FeedView is handed BarView.Instance, so the bar must be created first.
            FeedView.Create(BarView.Instance);

            // Each hook install is wrapped separately, so one failing leaves the other hook and
            // both views running.
            try
            {
                DeathWatcher.Install();
            }
            catch (Exception e)
            {
                Log.LogWarning("kill feed hooks failed, feed off: " + e);
            }

            try
            {
                StatTracker.Install();
            }
            catch (Exception e)
            {
                Log.LogWarning("stat measuring hooks failed, stats off: " + e);
            }
        }

        private float nextSecond;

        private void Update()
        {
            DevCommands.Poll();
            // Unscaled time keeps the once-a-second check running while the game's time scale is
            // slowed or paused.
            if (Time.unscaledTime < nextSecond) return;
            nextSecond = Time.unscaledTime + 1f;
            // This runs every second as well as from Set, so the old bar keeps following
            // BarEnabled between setting changes.
            OldBarHider.Apply(BarEnabled);
        }

        private static void BuildMenu(GameObject menu)
        {
            MenuHandler.CreateToggle(barEnabled.Value, "Card bar", menu, v => Set(barEnabled, v));
            MenuHandler.CreateToggle(feedEnabled.Value, "Kill feed", menu, v => Set(feedEnabled, v));
            // The slider bounds match the clamp applied in Size.
            MenuHandler.CreateSlider("Size", menu, 40, 0.75f, 1.5f, size.Value, v => Set(size, v),
                out var _);
            MenuHandler.CreateText(
                "Keys: 1 = your deck, 2-9 = others (again: stats, again: close). 0 = open all / close all (controller Y). Hold ` = your stats (controller: right stick click).",
                menu, out TMPro.TextMeshProUGUI _, 24);
        }

        internal static void Set<T>(ConfigEntry<T> entry, T value)
        {
            entry.Value = value;
            // The old-bar state is reapplied at once, before listeners run, rather than waiting
            // for the next Update tick.
            OldBarHider.Apply(BarEnabled);
            SettingsChanged?.Invoke();
        }

        internal static void SetBar(bool on) => Set(barEnabled, on);
        internal static void SetFeed(bool on) => Set(feedEnabled, on);
    }
}
