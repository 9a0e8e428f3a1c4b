using System;
using System.Collections.Generic;
using System.Linq;

namespace FriendsCardBar.Logic
{
    /// <summary>
    /// A stat capture: every value by key, plus the set of effect components present.
    /// </summary>
    public sealed class StatSnapshot
    {
        public readonly Dictionary<string, double> Values = new Dictionary<string, double>();
        /// <summary>
        /// AddedEffects reports only additions; a removed effect does not appear.
        /// </summary>
        public readonly HashSet<string> Effects = new HashSet<string>();
    }

    public sealed class StatChange
    {
        public string Key;
        public double Before;
        public double After;
        public double Delta => After - Before;
    }

    public static class StatDiff
    {
        /// <summary>
        /// Relative tolerance of 1e-6 above magnitude 1, absolute below it: 1000 and 1000.0005
        /// count as the same.
        /// </summary>
        public static bool Same(double a, double b)
            => Math.Abs(a - b) <= 1e-6 * Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));

        /// <summary>
        /// Every key whose value changed between snapshots; a key missing on one side
        /// counts as zero. Returned in key order, which groups a component's members.
        /// </summary>
        public static List<StatChange> Compute(StatSnapshot before, StatSnapshot after)
        {
            var res = new List<StatChange>();
            // A key on one side only is compared with 0, so a new key whose value is 0 is not
            // reported.
            foreach (string key in before.Values.Keys.Union(after.Values.Keys))
            {
                before.Values.TryGetValue(key, out double b);
                after.Values.TryGetValue(key, out double a);
                if (!Same(a, b)) res.Add(new StatChange { Key = key, Before = b, After = a });
            }
            // Ordinal key order.
            res.Sort((x, y) => string.CompareOrdinal(x.Key, y.Key));
            return res;
        }

        /// <summary>Effect components present after but not before, in ordinal order.</summary>
        public static List<string> AddedEffects(StatSnapshot before, StatSnapshot after)
            => after.Effects.Where(e => !before.Effects.Contains(e)).OrderBy(e => e, StringComparer.Ordinal).ToList();
    }
}
