using System.Collections.Generic;

namespace FriendsCardBar.Logic
{
    /// <summary>
    /// Which round each card was picked in.
    ///
    /// A card that leaves the deck is set aside, and the next one of the same name
    /// added inherits its round.
    /// </summary>
    public sealed class PickRounds
    {
        private readonly Dictionary<int, List<(string Name, int Round)>> decks =
            new Dictionary<int, List<(string, int)>>();

        /// <summary>
        /// Rounds of cards that left a deck, per player and name, oldest first; kept until
        /// StartGame.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, Queue<int>>> removed =
            new Dictionary<int, Dictionary<string, Queue<int>>>();

        /// <summary>The decks at the start of a game count as round 0.</summary>
        public void StartGame(IReadOnlyDictionary<int, IReadOnlyList<string>> decksAtStart)
        {
            decks.Clear();
            removed.Clear();
            foreach (var kv in decksAtStart) Update(kv.Key, kv.Value, 0);
        }

        public void Update(int playerId, IReadOnlyList<string> deck, int round)
        {
            // The previous deck's rounds per name, in deck order.
            var leftOut = new Dictionary<string, Queue<int>>();
            if (decks.TryGetValue(playerId, out var previous))
            {
                foreach (var (name, r) in previous)
                {
                    if (!leftOut.TryGetValue(name, out var q)) leftOut[name] = q = new Queue<int>();
                    q.Enqueue(r);
                }
            }
            if (!removed.TryGetValue(playerId, out var laid)) removed[playerId] = laid = new Dictionary<string, Queue<int>>();

            var ours = new List<(string Name, int Round)>();
            foreach (var raw in deck)
            {
                // Null names are skipped and get no round.
                if (raw == null) continue;
                var card = raw;

                var r = round;
                // A card takes a round from the previous deck first, then from a laid-aside copy,
                // and only otherwise the current round.
                if (leftOut.TryGetValue(card, out var left) && left.Count > 0) r = left.Dequeue();
                else if (laid.TryGetValue(card, out var lay) && lay.Count > 0) r = lay.Dequeue();
                ours.Add((card, r));
            }

            // Whatever was not taken back left the deck. Previous A(1), B(2), now A, C at round 3:
            // A keeps 1, C gets 3, B's 2 waits for a later B.
            foreach (var kv in leftOut)
            {
                foreach (var r in kv.Value)
                {
                    if (!laid.TryGetValue(kv.Key, out var lay)) laid[kv.Key] = lay = new Queue<int>();
                    lay.Enqueue(r);
                }
            }

            decks[playerId] = ours;
        }

        /// <summary>The round a card was picked in; occurrence is its 0-based copy among cards of that name. -1 if unknown.</summary>
        public int RoundOf(int playerId, string card, int occurrence)
        {
            if (!decks.TryGetValue(playerId, out var deck)) return -1;
            var i = 0;
            foreach (var (name, r) in deck)
            {
                if (name != card) continue;
                if (i++ == occurrence) return r;
            }
            return -1;
        }
    }
}
