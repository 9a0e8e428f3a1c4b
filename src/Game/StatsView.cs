using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using FriendsCardBar.Logic;

namespace FriendsCardBar.Game
{
    /// <summary>The texts of the stats side: the rows of a stats deck, a card's share of them and one stat's story.</summary>
    internal static class StatsView
    {
        private static readonly string[] Groups = { "Gun", "Body", "Block", "Mod" };
        private const string Good = "#6FDC8C", Bad = "#FF7B7B", Quiet = "#B8C7CF";

        /// <summary>
        /// A header per group, then its stats in catalog order: every catalogued stat the reading
        /// holds, and any other that moved from the start or that a card changed.
        /// </summary>
        public static List<StatRow> Rows(Player p, StatSnapshot snap)
        {
            CardLedger ledger = StatTracker.Ledger;
            var byCard = new HashSet<string>(ledger.ChangedKeys(p.playerID));
            var shown = snap.Values
                .Select(kv => new StatRow
                {
                    Info = StatCatalog.For(kv.Key),
                    Value = kv.Value,
                    Changed = !StatDiff.Same(kv.Value, ledger.StartOf(p.playerID, kv.Key)),
                })
                .Where(r => StatCatalog.Known.Contains(r.Info) || r.Changed || byCard.Contains(r.Info.Key))
                .ToList();
            var rows = new List<StatRow>();
            foreach (string group in Groups)
            {
                var inGroup = shown.Where(r => r.Info.Group == group)
                    .OrderBy(r => r.Info.Order).ThenBy(r => r.Info.Key, StringComparer.Ordinal).ToList();
                if (inGroup.Count == 0) continue;
                rows.Add(new StatRow { Header = group });
                rows.AddRange(inGroup);
            }
            return rows;
        }

        /// <summary>Changes whenever a shown row, its value or its mark changes.</summary>
        public static string Signature(List<StatRow> rows) => string.Join(";", rows.Select(r => r.Header
            ?? r.Info.Key + "=" + r.Value.ToString("R", CultureInfo.InvariantCulture) + (r.Changed ? "*" : "")));

        /// <summary>
        /// What a card's copy did (copy 1-based; 0 takes every copy): each change, green when it
        /// helped, and the effects it added. Empty without a record.
        /// </summary>
        public static string WhatItDid(int playerId, string cardName, int copy)
        {
            var sb = new StringBuilder();
            foreach (CardEffect record in StatTracker.Ledger.EffectsOf(playerId, cardName))
            {
                if (copy > 0 && record.Occurrence != copy - 1) continue;
                foreach (StatChange change in record.Changes)
                {
                    StatInfo info = StatCatalog.For(change.Key);
                    var (text, improved) = StatCatalog.Change(info, change.Before, change.After);
                    sb.Append($"<color={(improved ? Good : Bad)}>{BarView.Esc(info.Name)}: {text}</color>\n");
                }
                foreach (string effect in record.Effects)
                    sb.Append($"<color={Quiet}>+ {BarView.Esc(effect.Substring(effect.LastIndexOf('.') + 1))}</color>\n");
            }
            return sb.Length == 0 ? "" : "\n<b>What it did</b>\n" + sb;
        }

        /// <summary>One stat: its value, its start, each card's change and what else moved it.</summary>
        public static string Breakdown(int playerId, StatInfo info, double value)
        {
            CardLedger ledger = StatTracker.Ledger;
            var sb = new StringBuilder();
            sb.Append($"<b>{BarView.Esc(info.Name)}</b>  {StatCatalog.Format(info, value)}\n");
            sb.Append($"<color={Quiet}>start {StatCatalog.Format(info, ledger.StartOf(playerId, info.Key))}</color>\n");
            foreach (var (card, occurrence, change) in ledger.Breakdown(playerId, info.Key))
            {
                var (text, improved) = StatCatalog.Change(info, change.Before, change.After);
                string copy = occurrence > 0 ? " #" + (occurrence + 1) : "";
                sb.Append($"<color={(improved ? Good : Bad)}>{BarView.Esc(card)}{copy}: {text}</color>\n");
            }
            double other = ledger.Other(playerId, info.Key, value);
            if (!StatDiff.Same(other, 0.0))
                sb.Append($"<color={Quiet}>other {(other > 0 ? "+" : "")}{StatCatalog.Format(info, other)}</color>\n");
            return sb.ToString();
        }
    }
}
