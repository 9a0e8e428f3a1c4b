using System.Collections;
using System.Collections.Generic;
using FriendsCardBar.Logic;
using UnboundLib.GameModes;

namespace FriendsCardBar.Game
{
    /// <summary>
    /// Measures what each pick changed: every player is read at a pick's start and end, the
    /// newly gained card gets the difference, and what still moves before the battle starts
    /// joins that card's record.
    /// </summary>
    internal static class StatTracker
    {
        internal static readonly CardLedger Ledger = new CardLedger();

        private static readonly Dictionary<int, StatSnapshot> atPickStart = new Dictionary<int, StatSnapshot>();
        private static readonly Dictionary<int, List<string>> deckAtPickStart = new Dictionary<int, List<string>>();
        /// <summary>The pick-end readings, held until the battle starts.</summary>
        private static readonly Dictionary<int, StatSnapshot> kept = new Dictionary<int, StatSnapshot>();

        public static void Install()
        {
            GameModeManager.AddHook(GameModeHooks.HookGameStart, OnGameStart);
            GameModeManager.AddHook(GameModeHooks.HookPlayerPickStart, OnPickStart);
            GameModeManager.AddHook(GameModeHooks.HookPlayerPickEnd, OnPickEnd);
            GameModeManager.AddHook(GameModeHooks.HookBattleStart, OnBattleStart);
        }

        private static StatSnapshot Read(Player p) => Snapshotter.Take(p, Snapshotter.GunOf(p));

        private static IEnumerator OnGameStart(IGameModeHandler gm)
        {
            Ledger.Reset();
            atPickStart.Clear();
            deckAtPickStart.Clear();
            kept.Clear();
            yield break;
        }

        private static IEnumerator OnPickStart(IGameModeHandler gm)
        {
            foreach (Player p in BarView.Players())
            {
                StatSnapshot now = Read(p);
                // Only the game's first reading becomes the start.
                Ledger.SeeStart(p.playerID, now);
                atPickStart[p.playerID] = now;
                deckAtPickStart[p.playerID] = BarView.Names(p);
            }
            yield break;
        }

        private static IEnumerator OnPickEnd(IGameModeHandler gm)
        {
            foreach (Player p in BarView.Players())
            {
                List<string> deck = BarView.Names(p);
                string card = atPickStart.TryGetValue(p.playerID, out StatSnapshot before)
                    ? Gained(deckAtPickStart[p.playerID], deck) : null;
                if (card != null)
                {
                    StatSnapshot now = Read(p);
                    // The new copy is the last of its name, so its 0-based copy is the count less one.
                    Ledger.Record(p.playerID, card, deck.FindAll(c => c == card).Count - 1,
                        StatDiff.Compute(before, now), StatDiff.AddedEffects(before, now));
                    kept[p.playerID] = now;
                }
                Ledger.Prune(p.playerID, deck);
            }
            yield break;
        }

        private static IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            foreach (Player p in BarView.Players())
            {
                if (!kept.TryGetValue(p.playerID, out StatSnapshot then)) continue;
                Ledger.AddLate(Ledger.LastRecordFor(p.playerID), StatDiff.Compute(then, Read(p)));
                kept.Remove(p.playerID);
            }
            yield break;
        }

        /// <summary>The last card of the deck now that the earlier deck does not account for.</summary>
        private static string Gained(List<string> earlier, List<string> now)
        {
            var left = new Dictionary<string, int>();
            foreach (string c in earlier) left[c] = left.TryGetValue(c, out int n) ? n + 1 : 1;
            string gained = null;
            foreach (string c in now)
            {
                if (left.TryGetValue(c, out int n) && n > 0) left[c] = n - 1;
                else gained = c;
            }
            return gained;
        }
    }
}
