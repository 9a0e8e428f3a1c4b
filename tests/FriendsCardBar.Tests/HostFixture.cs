// One stand-in host for every test: the stage and the plug-in are loaded once, as the start
// program does, since the plug-in keeps static state. Tests run one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FriendsCardBar.Game;
using Host;
using TMPro;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FriendsCardBar.Tests
{
    [CollectionDefinition("host")]
    public sealed class HostCollection : ICollectionFixture<HostFixture> { }

    public sealed class HostFixture
    {
        public HostFixture() => Game.Load();
    }

    /// <summary>Drives the shared host: frames, keys, commands, hooks, and what the bar shows.</summary>
    public static class Game
    {
        public static readonly string Config = Path.Combine(Path.GetTempPath(), "fcb-tests-" + Guid.NewGuid().ToString("N"));
        public static string ConfigFile => Path.Combine(Config, "zalletor.rounds.friendscardbar.cfg");
        public static string CommandFile => Path.Combine(Config, "friendscardbar-dev-commands.txt");
        private static readonly StringWriter log = new StringWriter();
        /// <summary>Every number on the players' game parts as loaded, so each test starts on the same stats.</summary>
        private static readonly List<(object part, System.Reflection.FieldInfo field, object value)> stats =
            new List<(object, System.Reflection.FieldInfo, object)>();

        internal static void Load()
        {
            Environment.SetEnvironmentVariable("FCB_DEV", "1");
            Directory.CreateDirectory(Config);
            // Hand-edited past the slider's range.
            File.WriteAllText(ConfigFile, "[Friends Card Bar]\nSize = 2\n");
            Console.SetOut(TextWriter.Synchronized(log));
            Stage.Start(Config);
            foreach (Player p in PlayerManager.instance.players)
                foreach (MonoBehaviour part in p.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.GetType().Assembly == typeof(Player).Assembly))
                    foreach (var f in part.GetType().GetFields().Where(f => f.FieldType.IsPrimitive))
                        stats.Add((part, f, f.GetValue(part)));
            Run(1f);
        }

        public static string Log => log.ToString();

        public static void Run(float seconds)
        {
            for (float t = 0f; t < seconds; t += 1f / 60f) Frames.Step();
        }

        /// <summary>Writes a line to the dev command file and waits for the next poll.</summary>
        public static void Command(string line)
        {
            File.WriteAllText(CommandFile, line + "\n");
            Run(0.6f);
        }

        public static void Hook(string name)
        {
            BarView.Instance.StartCoroutine(GameModeManager.TriggerHook(name));
            Run(0.3f);
        }

        public static void Key(KeyCode key)
        {
            Input.Press(key);
            Run(0.1f);
            Input.Release(key);
            Run(0.3f);
        }

        public static Player P(int id) => PlayerManager.instance.players.First(p => p.playerID == id);

        public static void Give(int id, string card)
        {
            ModdingUtils.Utils.Cards.instance.AddCardToPlayer(P(id),
                CardChoice.instance.cards.First(c => c.cardName == card), false, "", 0f, 0f, true);
            Run(0.3f);
        }

        /// <summary>A new game: empty decks, everyone alive, decks closed, no pick, chat or setting left over.</summary>
        public static void Reset()
        {
            foreach (var (part, field, value) in stats) field.SetValue(part, value);
            foreach (Player p in PlayerManager.instance.players)
            {
                p.data.currentCards.Clear();
                p.data.healthHandler.Revive();
            }
            InputReader.FakeChat = InputReader.FakeQuick = false;
            global::BetterChat.BetterChat.isLockingInput = false;
            Rounds2Mod.CardDeleteManager.isPickPhase = false;
            Plugin.SetBar(true);
            Plugin.SetFeed(true);
            BarView.Instance.Open.Retain(new int[0]);
            Hook(GameModeHooks.HookGameStart);
            Run(5.5f);
        }

        public static Transform Find(string name, Transform under = null)
        {
            under = under ?? BarView.Instance.transform;
            if (under.name == name && under.gameObject.activeInHierarchy) return under;
            foreach (Transform child in under)
            {
                Transform found = Find(name, child);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>The visible text of a label, rich-text tags left out.</summary>
        public static string Text(string name, Transform under = null)
        {
            Transform t = Find(name, under);
            return t == null ? null : Plain(t.GetComponent<TextMeshProUGUI>().text);
        }

        public static string Plain(string s) => Regex.Replace(s ?? "", "<[^>]*>", "");

        public static string Info => Find("info") == null ? null : Text("text", Find("info"));

        public static T Handler<T>(Transform t) where T : class => t.GetComponents<MonoBehaviour>().OfType<T>().First();

        public static void Enter(Transform row)
        {
            Handler<IPointerEnterHandler>(row).OnPointerEnter(new PointerEventData());
            Run(0.1f);
        }

        public static void Click(Transform t)
        {
            Handler<IPointerClickHandler>(t).OnPointerClick(new PointerEventData());
            Run(0.3f);
        }

        /// <summary>The row of a deck panel whose label reads the text.</summary>
        public static Transform Row(int id, string label) => Find("deck" + id).Cast<Transform>()
            .First(r => r.gameObject.activeInHierarchy && Text("name", r) == label);
    }
}
