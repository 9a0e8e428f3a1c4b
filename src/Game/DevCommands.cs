/*
 * Lets a developer drive the plugin by writing commands into a text file in the BepInEx config
 * folder. The file is polled twice a second while the FCB_DEV variable is "1". Poll reads every
 * line, empties the file, then runs each line through the Handlers table, which other classes
 * extend with their own entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace FriendsCardBar.Game {
    // Dev-only command file, read only while FCB_DEV=1. Each line is one
    // command ("slay 0 1", "feed on"); the file is emptied after reading.
    // When FFT_ID is set, each instance gets its own file.
    internal static class DevCommands {
        /// <summary>
        /// Read once when the class initializes; changing the variable afterwards has no effect on
        /// it.
        /// </summary>
        private static readonly bool active =
            Environment.GetEnvironmentVariable("FCB_DEV") == "1";
        /// <summary>
        /// With FFT_ID set to "2" the file is friendscardbar-dev-commands-2.txt; without it there
        /// is no suffix.
        /// </summary>
        private static readonly string file = Path.Combine(
            BepInEx.Paths.ConfigPath,
            "friendscardbar-dev-commands" +
                (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FFT_ID")) ? "" : "-" + Environment.GetEnvironmentVariable("FFT_ID")) +
                ".txt");
        private static float nextPoll;

        internal static readonly Dictionary<string, Action<string[]>> Handlers = new Dictionary<string, Action<string[]>> {
            ["bar"] = args => Plugin.SetBar(args.Length > 0 && args[0] == "on"),
            ["feed"] = args => Plugin.SetFeed(args.Length > 0 && args[0] == "on"),
            ["oldbar"] = _ => DumpOldBar(),
        };

        public static void Poll() {
            // Unscaled time keeps polling going even when the game's time scale is zero.
            if (!active || Time.unscaledTime < nextPoll) return;
            nextPoll = Time.unscaledTime + 0.5f;
            try {
                if (!File.Exists(file)) {
                    // A missing file is created empty so there is one to write commands into;
                    // nothing runs on that poll.
                    File.WriteAllText(file, "");
                    return;
                }
                string[] lines = File.ReadAllLines(file);
                if (lines.Length == 0) return;
                // The file is emptied before any command runs, so each line runs once even if its
                // handler fails.
                File.WriteAllText(file, "");
                foreach (string raw in lines) {
                    string[] words = raw.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0) continue;
                    Plugin.Log.LogInfo("[fcb] command: " + raw.Trim());
                    if (Handlers.TryGetValue(words[0], out Action<string[]> handler)) {
                        // Example: "slay 0 1" gives the key "slay" and the arguments ["0", "1"].
                        string[] rest = new string[words.Length - 1];
                        Array.Copy(words, 1, rest, 0, rest.Length);
                        // Each handler has its own catch, so one failing command does not stop the
                        // lines after it.
                        try { handler(rest); } catch (Exception e) { Plugin.Log.LogWarning("[fcb] command failed: " + e); }
                    } else {
                        Plugin.Log.LogInfo("[fcb] unknown command");
                    }
                }
            } catch (Exception e) {
                Plugin.Log.LogWarning("[fcb] command file: " + e.Message);
            }
        }

        // Logs the state of the game's own card bar rows.
        private static void DumpOldBar() {
            CardBarHandler handler = CardBarHandler.instance;
            if (handler == null) {
                Plugin.Log.LogInfo("[fcb] old bar: no handler");
                return;
            }
            foreach (CardBar bar in handler.GetComponentsInChildren<CardBar>(true)) {
                CanvasGroup group = bar.GetComponent<CanvasGroup>();
                Plugin.Log.LogInfo("[fcb] old bar row " + bar.name + ": active=" + bar.gameObject.activeInHierarchy
                    + " alpha=" + (group ? group.alpha : 1f));
            }
        }
    }
}
