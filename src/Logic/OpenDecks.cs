/*
 * Tracks which player decks are open, in the order they were opened, and whether each one shows
 * the card grid or the stats. A per-player key steps through open, stats and close. An all-key
 * clears everything when any deck is open, and otherwise opens every given player. A player with
 * no mode entry reads as Cards.
 */
using System.Collections.Generic;
using System.Linq;

namespace FriendsCardBar.Logic
{
    public enum DeckMode { Cards, Stats }

    /// <summary>
    /// Which decks are showing, in which order, and whether each is the grid or the stats.
    /// </summary>
    public sealed class OpenDecks
    {
        private readonly List<int> order = new List<int>();
        private readonly Dictionary<int, DeckMode> modes = new Dictionary<int, DeckMode>();

        public DeckMode ModeOf(int playerId) =>
            modes.TryGetValue(playerId, out var m) ? m : DeckMode.Cards;

        public void SetMode(int playerId, DeckMode mode) => modes[playerId] = mode;

        /// <summary>What a key does next: open, then stats, then close.</summary>
        public static string NextAction(bool open, DeckMode mode)
        {
            // This matches Cycle: a closed deck opens, Cards moves to stats, and Stats closes.
            return open ? (mode == DeckMode.Cards ? "stats" : "close") : "open";
        }

        public void Cycle(int playerId)
        {
            if (!IsOpen(playerId))
            {
                order.Add(playerId);
                modes[playerId] = DeckMode.Cards;
            }
            else if (ModeOf(playerId) == DeckMode.Cards)
            {
                modes[playerId] = DeckMode.Stats;
            }
            else
            {
                // Closing also drops the mode, so a reopened deck starts on the grid.
                order.Remove(playerId);
                modes.Remove(playerId);
            }
        }

        public void CycleAll(IReadOnlyList<int> playerIds)
        {
            // Any open deck makes this close all. For example, order [2] with players [0,1,2]
            // clears to empty rather than opening 0 and 1.
            if (order.Count > 0)
            {
                order.Clear();
                modes.Clear();
                return;
            }
            order.AddRange(playerIds);
            foreach (var id in playerIds) modes[id] = DeckMode.Cards;
        }

        public IReadOnlyList<int> Order => order;

        public bool IsOpen(int playerId) => order.Contains(playerId);

        public void Toggle(int playerId)
        {
            // Remove returns false when the player was not open, and that result decides between
            // opening and closing.
            if (!order.Remove(playerId))
            {
                order.Add(playerId);
                modes[playerId] = DeckMode.Cards;
            }
            else modes.Remove(playerId);
        }

        public void ToggleAll(IReadOnlyList<int> playerIds)
        {
            if (order.Count > 0)
            {
                order.Clear();
                modes.Clear();
                return;
            }
            // Unlike CycleAll, this sets no modes, so ModeOf falls back to Cards for these
            // players.
            order.AddRange(playerIds);
        }

        /// <summary>Drops anything no longer in the game.</summary>
        public void Retain(IReadOnlyList<int> playerIds)
        {
            var keep = new HashSet<int>(playerIds);
            order.RemoveAll(id => !keep.Contains(id));
            // ToList copies the keys first, because removing from a dictionary while enumerating
            // it throws.
            foreach (var id in modes.Keys.Where(id => !keep.Contains(id)).ToList()) modes.Remove(id);
        }
    }
}
