using System;
using System.Collections.Generic;

namespace FriendsCardBar.Logic
{
    public sealed class DeckEntry
    {
        public string Name;
        public int Count;
        /// <summary>Position in pick order of the first copy.</summary>
        public int FirstIndex;
        public bool IsNew;
    }

    public sealed class DeckCopy
    {
        public string Name;
        /// <summary>1-based, n of this card in pick order.</summary>
        public int Copy;
        /// <summary>Position in pick order.</summary>
        public int Index;
        public bool IsNew;
    }

    public static class DeckModel
    {
        /// <summary>
        /// One entry per copied card: a card picked three times is three entries,
        /// told apart by Copy. Copy indices passed to picked run 0, 1, 2 per card
        /// in pick order. Only the newest picks can be new; picked decides which
        /// of them are, and without it all of them count as new.
        /// </summary>
        public static List<DeckCopy> EachCopy(IReadOnlyList<string> pickOrder, int newest = 2,
                                              Func<string, int, bool> picked = null)
        {
            var result = new List<DeckCopy>();
            var counts = new Dictionary<string, int>();
            foreach (var name in pickOrder)
            {
                // Blank names are skipped and take no Index, so Index counts named cards only.
                if (string.IsNullOrWhiteSpace(name)) continue;
                counts.TryGetValue(name, out var n);
                counts[name] = n + 1;
                result.Add(new DeckCopy { Name = name, Copy = n + 1, Index = result.Count });
            }

            // Starts below 0 when newest exceeds the count; those indices are skipped. A newest of
            // 0 marks nothing.
            for (var i = result.Count - newest; i < result.Count; i++)
            {
                if (i < 0) continue;
                // Copy is 1-based but picked takes the 0-based copy, hence Copy - 1.
                if (picked == null || picked(result[i].Name, result[i].Copy - 1)) result[i].IsNew = true;
            }

            return result;
        }
        /// <summary>
        /// Cards grouped and counted, one entry per name, in order of first pick.
        /// </summary>
        public static List<DeckEntry> Group(IReadOnlyList<string> pickOrder, int newest = 2)
        {
            return Group(pickOrder, newest, null);
        }

        public static List<DeckEntry> Group(IReadOnlyList<string> pickOrder, int newest,
                                            Func<string, int, bool> picked)
        {
            // Blanks go first, so FirstIndex and the newest window count named cards only.
            var order = new List<string>();
            foreach (var name in pickOrder)
            {
                if (!string.IsNullOrWhiteSpace(name)) order.Add(name);
            }

            var entries = new List<DeckEntry>();
            var map = new Dictionary<string, DeckEntry>();
            var seen = new Dictionary<string, int>();
            for (var i = 0; i < order.Count; i++)
            {
                if (!map.TryGetValue(order[i], out var e))
                {
                    e = new DeckEntry { Name = order[i], FirstIndex = i };
                    map[order[i]] = e;
                    entries.Add(e);
                }
                e.Count++;
                // before is this copy's 0-based index, the same one EachCopy passes to picked.
                seen.TryGetValue(order[i], out var before);
                seen[order[i]] = before + 1;
                // An entry is new when any of its copies in the last newest picks passes; a card
                // picked first and again last is new.
                if (i >= order.Count - newest &&
                    (picked == null || picked(order[i], before))) e.IsNew = true;
            }

            return entries;
        }
    }
}
