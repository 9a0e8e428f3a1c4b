using System.Collections.Generic;

namespace FriendsCardBar.Logic
{
    /// <summary>
    /// Kill feed lines: new ones at the top, the oldest knocked off past five, each
    /// one hidden after Lifetime seconds. Four players or fewer show 3 rows, more show 5.
    /// </summary>
    public sealed class FeedQueue
    {
        public const float Lifetime = 5f;
        private const int MaxKept = 5;
        private readonly List<(string Text, float Time)> lines = new List<(string Text, float Time)>();

        public void Add(string text, float now)
        {
            lines.Insert(0, (text, now));
            // At most five lines are kept, even when only three can show.
            if (lines.Count > MaxKept) lines.RemoveRange(MaxKept, lines.Count - MaxKept);
        }

        /// <summary>What to show right now, newest first, with each line's age in seconds.</summary>
        public IReadOnlyList<(string Text, float Age)> Visible(float now, int playerCount)
        {
            var cap = playerCount <= 4 ? 3 : MaxKept;
            var vis = new List<(string Text, float Age)>();
            foreach (var line in lines)
            {
                // The cap counts shown lines only; expired ones are skipped, not removed, and a
                // line exactly Lifetime old still shows.
                if (vis.Count >= cap) break;
                var age = now - line.Time;
                if (age > Lifetime) continue;
                vis.Add((line.Text, age));
            }
            return vis;
        }
    }
}
