/*
 * Builds and caches the facts a card tooltip needs: name, rarity, source mod, description and stat
 * lines. For builds a fact once per CardInfo and keeps it in a dictionary keyed by that object, so
 * later calls reuse it. Rarity prefers the external rarity library and falls back to built-in
 * names and colors. ModOf takes the mod from the card manager's category, or else from a __Name__
 * prefix on the object name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace FriendsCardBar.Game {
    // Cached snapshot of the facts the tooltip shows for a card.
    internal sealed class CardFact {
        public string Name;
        public string RarityName;
        public Color RarityColor;
        public string Mod;
        public string Description;
        /// <summary>
        /// Each entry pairs a display string with whether the stat counts as positive.
        /// </summary>
        public List<(string text, bool positive)> Stats = new List<(string text, bool positive)>();
    }

    internal static class CardFacts {
        private static readonly Dictionary<CardInfo, CardFact> cache = new Dictionary<CardInfo, CardFact>();
        private static readonly Regex Prefix = new Regex("^__(.+?)__");
        private static bool rarityLibMissing;

        public static CardFact For(CardInfo card) {
            if (card == null) return null;
            CardFact cached;
            if (cache.TryGetValue(card, out cached)) return cached;

            CardFact fact = new CardFact {
                Name = card.cardName,
                Description = card.cardDestription ?? ""
            };
            (fact.RarityName, fact.RarityColor) = Rarity(card.rarity);
            // Lighten dark rarity colors so they stay readable on the dark tooltip.
            if (0.2126f * fact.RarityColor.r + 0.7152f * fact.RarityColor.g + 0.0722f * fact.RarityColor.b < 0.35f) {
                fact.RarityColor = Color.Lerp(fact.RarityColor, Color.white, 0.45f);
            }
            fact.Mod = ModOf(card);
            if (card.cardStats != null) {
                foreach (CardInfoStat stat in card.cardStats) {
                    if (stat != null && !string.IsNullOrWhiteSpace(stat.stat)) {
                        // Amount and stat name are joined with a space and trimmed, so an empty
                        // amount leaves just the name.
                        fact.Stats.Add(((stat.amount + " " + stat.stat).Trim(), stat.positive));
                    }
                }
            }
            // Later callers get this same object, so a change made by one caller shows up for all
            // of them.
            cache[card] = fact;
            return fact;
        }

        // Ask RarityLib first; if that fails once, use the vanilla rarities
        // from then on.
        private static (string, Color) Rarity(CardInfo.Rarity r) {
            if (!rarityLibMissing) {
                // The library calls sit in FromRarityLib, so a load failure surfaces as an
                // exception at this call; after the first failure the library is not tried again.
                try { return FromRarityLib(r); } catch (Exception) { rarityLibMissing = true; }
            }
            switch (r) {
                case CardInfo.Rarity.Uncommon: return ("Uncommon", new Color(0.17f, 0.68f, 1f));
                case CardInfo.Rarity.Rare: return ("Rare", new Color(1f, 0.18f, 0.76f));
                default: return ("Common", new Color(0.6f, 0.64f, 0.68f));
            }
        }
        private static (string, Color) FromRarityLib(CardInfo.Rarity r) {
            RarityLib.Utils.Rarity data = RarityLib.Utils.RarityUtils.GetRarityData(r);
            Color c = data.color;
            // Common is drawn in a neutral gray instead of RarityLib's color.
            if (r == CardInfo.Rarity.Common) c = new Color(0.6f, 0.64f, 0.68f);
            return (data.name, c);
        }

        private static string ModOf(CardInfo card) {
            if (UnboundLib.Utils.CardManager.cards != null
                && UnboundLib.Utils.CardManager.cards.TryGetValue(card.name, out UnboundLib.Utils.Card meta)
                && !string.IsNullOrEmpty(meta.category)) return meta.category;
            // Used when the manager does not list the card or gives no category: a name such as
            // "__Foo__Bar" yields "Foo", and a name without the prefix yields "Vanilla".
            Match match = Prefix.Match(card.name ?? "");
            return match.Success ? match.Groups[1].Value : "Vanilla";
        }
    }
}
