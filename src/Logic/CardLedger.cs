using System.Collections.Generic;
using System.Linq;

namespace FriendsCardBar.Logic
{
    /// <summary>
    /// One card's own stat changes.
    /// </summary>
    public sealed class CardEffect
    {
        public int Id;
        public int PlayerId;
        public string Card;
        public int Occurrence;
        public List<StatChange> Changes = new List<StatChange>();
        public List<string> Effects = new List<string>();
    }

    /// <summary>
    /// What each stat was when the game started, and what each card changed.
    /// </summary>
    public sealed class CardLedger
    {
        /// <summary>
        /// Blank and whitespace card names are stored under this, so they share records.
        /// </summary>
        public const string Hidden = "(hidden card)";

        private readonly List<CardEffect> records = new List<CardEffect>();
        private readonly Dictionary<int, Dictionary<string, double>> start = new Dictionary<int, Dictionary<string, double>>();
        private readonly Dictionary<int, int> last = new Dictionary<int, int>();
        /// <summary>
        /// Reset leaves this running, so one ledger never reuses an id.
        /// </summary>
        private int nextId = 1;

        public void Reset()
        {
            records.Clear();
            start.Clear();
            last.Clear();
        }

        /// <summary>The first reading of a game is what everyone started on.</summary>
        public void SeeStart(int playerId, StatSnapshot first)
        {
            // Later readings are ignored until Reset, so the start stays the first one seen.
            if (start.ContainsKey(playerId)) return;
            start[playerId] = new Dictionary<string, double>(first.Values);
        }

        public int Record(int playerId, string card, int occurrence, List<StatChange> changes, List<string> effects)
        {
            card = string.IsNullOrWhiteSpace(card) ? Hidden : card;
            // A record is keyed by player, card and copy; recording the same copy again replaces
            // its changes and effects but keeps its id.
            var record = records.FirstOrDefault(x => x.PlayerId == playerId && x.Card == card && x.Occurrence == occurrence);
            if (record == null)
            {
                record = new CardEffect { Id = nextId++, PlayerId = playerId, Card = card, Occurrence = occurrence };
                records.Add(record);
            }
            // Copied so later edits to the caller's lists do not reach the record.
            record.Changes = new List<StatChange>(changes);
            record.Effects = new List<string>(effects);
            last[playerId] = record.Id;
            return record.Id;
        }

        /// <summary>
        /// Merges later changes into a record: a stat it already changed takes the new end value,
        /// any other stat is added, and changes that came to nothing are dropped.
        /// </summary>
        public void AddLate(int recordId, List<StatChange> changes)
        {
            var record = records.FirstOrDefault(x => x.Id == recordId);
            if (record == null) return;
            foreach (var change in changes)
            {
                var existing = record.Changes.FirstOrDefault(x => x.Key == change.Key);
                // The stat keeps its first Before: 10 to 12, then a late 12 to 15, becomes 10 to
                // 15.
                if (existing != null) existing.After = change.After;
                else record.Changes.Add(new StatChange { Key = change.Key, Before = change.Before, After = change.After });
            }
            record.Changes.RemoveAll(x => StatDiff.Same(x.Before, x.After));
        }

        public bool HasStart(int playerId) => start.ContainsKey(playerId);

        /// <summary>Cards no longer held take their numbers with them.</summary>
        public void Prune(int playerId, IReadOnlyList<string> currentCards)
        {
            var held = new Dictionary<string, int>();
            foreach (var c in currentCards)
            {
                var name = string.IsNullOrWhiteSpace(c) ? Hidden : c;
                held[name] = held.TryGetValue(name, out var n) ? n + 1 : 1;
            }
            // Occurrence is 0-based, so holding two copies keeps occurrences 0 and 1 and drops 2
            // and up; a card not held loses every record.
            records.RemoveAll(r => r.PlayerId == playerId &&
                                   (!held.TryGetValue(r.Card, out var n) || r.Occurrence >= n));
        }

        /// <summary>
        /// -1 when nothing was recorded; ids start at 1.
        /// </summary>
        public int LastRecordFor(int playerId) => last.TryGetValue(playerId, out var id) ? id : -1;

        public IReadOnlyList<CardEffect> EffectsOf(int playerId, string card)
        {
            card = string.IsNullOrWhiteSpace(card) ? Hidden : card;
            return records.Where(x => x.PlayerId == playerId && x.Card == card)
                          .OrderBy(x => x.Occurrence).ToList();
        }

        /// <summary>Every change one card made to one stat, in the order the cards were recorded.</summary>
        public IReadOnlyList<(string Card, int Occurrence, StatChange Change)> Breakdown(int playerId, string key)
        {
            return records.Where(x => x.PlayerId == playerId)
                .SelectMany(x => x.Changes.Where(c => c.Key == key)
                                          .Select(c => (x.Card, x.Occurrence, c))).ToList();
        }

        public IEnumerable<string> ChangedKeys(int playerId)
        {
            return records.Where(x => x.PlayerId == playerId).SelectMany(x => x.Changes.Select(c => c.Key)).Distinct();
        }

        public double StartOf(int playerId, string key)
        {
            // 0 when no start was seen for the player or the key.
            return start.TryGetValue(playerId, out var s) && s.TryGetValue(key, out var v) ? v : 0;
        }

        /// <summary>
        /// What everything that is not a card added up to: the gap between the current value
        /// and what the start and the cards account for.
        /// </summary>
        public double Other(int playerId, string key, double current)
        {
            // Start 100, cards +20 and +5, current 130: other is 5.
            return current - StartOf(playerId, key) - Breakdown(playerId, key).Sum(b => b.Change.Delta);
        }
    }
}
