/*
 * Holds an ordered catalog of known stats, keyed "Group|Component|member", each with a display
 * name, unit and improvement direction, and formats values and changes for display. For returns
 * the catalog entry for a key, or for an unknown key builds a "Mod" entry named by ReadableName,
 * which turns the component and member into spaced words. Format adds a unit suffix to a compact
 * invariant-culture number. Change combines two Format calls with a relative or absolute delta and
 * an improvement flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace FriendsCardBar.Logic
{
    /// <summary>
    /// Decides the suffix in Format; Percent values are stored as fractions and shown multiplied by
    /// 100.
    /// </summary>
    public enum StatUnit { Flat, Seconds, Multiplier, Percent, PerSecond }

    /// <summary>
    /// Order is the catalog position for known stats and 1000 for generated ones, so sorting by
    /// Order puts unknown stats after every catalog entry.
    /// </summary>
    public sealed class StatInfo
    {
        public string Key;
        public string Name;
        public string Group;
        public StatUnit Unit;
        /// <summary>
        /// Sets which direction of change Change reports as improved.
        /// </summary>
        public bool HigherIsBetter = true;
        public int Order;
    }

    /// <summary>
    /// Name and format for every stat we know, plus a generic readable rule for the long
    /// tail, so a stat from another mod shows up with a sane name without registering
    /// anything. Keys have the form "Group|Component|member".
    /// </summary>
    public static class StatCatalog
    {
        // Derived stat keys.
        public const string DamageKey = "Gun|Derived|damage";
        public const string ShotsKey = "Gun|Derived|shotsPerSecond";
        public const string ReloadKey = "Gun|Derived|reload";
        public const string BlockCooldownKey = "Block|Derived|cooldown";

        /// <summary>
        /// Catalog order follows the Add calls, and each entry's Order is the list count before it
        /// is added, so the first entry gets 0.
        /// </summary>
        private static List<StatInfo> Build()
        {
            var l = new List<StatInfo>();
            void Add(string key, string name, StatUnit unit = StatUnit.Flat, bool higherBetter = true)
            {
                // Group is the key text before the first '|', e.g. "Gun" for "Gun|Gun|spread".
                string group = key.Substring(0, key.IndexOf('|'));
                l.Add(new StatInfo { Key = key, Name = name, Group = group, Unit = unit, HigherIsBetter = higherBetter, Order = l.Count });
            }

            Add(DamageKey, "Damage");
            Add(ShotsKey, "Shots / sec");
            Add("Gun|GunAmmo|maxAmmo", "Ammo");
            Add(ReloadKey, "Reload", StatUnit.Seconds, higherBetter: false);
            Add("Gun|Gun|numberOfProjectiles", "Bullets / shot");
            Add("Gun|Gun|bursts", "Bursts");
            Add("Gun|Gun|timeBetweenBullets", "Time between bursts", StatUnit.Seconds, higherBetter: false);
            Add("Gun|Gun|projectileSpeed", "Bullet speed", StatUnit.Multiplier);
            Add("Gun|Gun|projectileSize", "Bullet size");
            Add("Gun|Gun|reflects", "Bounces");
            Add("Gun|Gun|spread", "Spread", higherBetter: false);
            Add("Gun|Gun|knockback", "Knockback", StatUnit.Multiplier);
            Add("Gun|Gun|gravity", "Bullet gravity", StatUnit.Multiplier, higherBetter: false);
            Add("Gun|Gun|damageAfterDistanceMultiplier", "Damage over distance", StatUnit.Multiplier);
            Add("Gun|Gun|slow", "Slow on hit");
            Add("Gun|Gun|percentageDamage", "Damage of max HP", StatUnit.Percent);
            Add("Gun|Gun|destroyBulletAfter", "Bullet lifetime", StatUnit.Seconds);
            Add("Gun|Gun|unblockable", "Unblockable");
            Add("Gun|Gun|ignoreWalls", "Through walls");
            Add("Gun|GunAmmo|ammoReg", "Ammo regen");

            Add("Body|CharacterData|maxHealth", "Health");
            Add("Body|HealthHandler|regeneration", "Regen", StatUnit.PerSecond);
            Add("Body|CharacterStatModifiers|lifeSteal", "Lifesteal", StatUnit.Percent);
            Add("Body|CharacterStatModifiers|movementSpeed", "Move speed", StatUnit.Multiplier);
            Add("Body|CharacterStatModifiers|jump", "Jump", StatUnit.Multiplier);
            Add("Body|CharacterData|jumps", "Jumps");
            Add("Body|Gravity|gravityForce", "Gravity", higherBetter: false);
            Add("Body|CharacterStatModifiers|sizeMultiplier", "Size", StatUnit.Multiplier, higherBetter: false);
            Add("Body|CharacterStatModifiers|respawns", "Extra lives");
            Add("Body|CharacterStatModifiers|secondsToTakeDamageOver", "Damage taken over", StatUnit.Seconds);
            Add("Body|CharacterStatModifiers|slow", "Slowed", higherBetter: false);
            Add("Body|CharacterStatModifiers|attackSpeedMultiplier", "Body attack speed", StatUnit.Multiplier);

            Add(BlockCooldownKey, "Block cooldown", StatUnit.Seconds, higherBetter: false);
            Add("Block|Block|additionalBlocks", "Extra blocks");
            Add("Block|Block|healing", "Heal on block");
            Add("Block|Block|forceToAdd", "Block push");
            return l;
        }

        /// <summary>
        /// Static initialisers run in text order, so Known must stay above byKey, which reads it.
        /// ToDictionary throws on duplicate keys, so every Add in Build needs a distinct key.
        /// </summary>
        public static readonly IReadOnlyList<StatInfo> Known = Build();
        private static readonly Dictionary<string, StatInfo> byKey = Known.ToDictionary(s => s.Key);

        /// <summary>
        /// Catalog lookup with generic display defaults. A mod's key "Block|Block|range" is
        /// already fully named by its component + member; no registry to update for it.
        /// </summary>
        public static StatInfo For(string key)
            => key != null && byKey.TryGetValue(key, out var s)
                ? s
                : new StatInfo { Key = key, Name = ReadableName(key), Group = "Mod", Unit = StatUnit.Flat, HigherIsBetter = true, Order = 1000 };

        /// <summary>
        /// Examples: Seconds 0.5 gives "0.5s", Percent 0.25 gives "25%", and Flat 150.4 gives
        /// "150".
        /// </summary>
        public static string Format(StatInfo s, double v)
        {
            switch (s.Unit)
            {
                case StatUnit.Seconds: return Num(v) + "s";
                case StatUnit.Multiplier: return Num(v) + "x";
                case StatUnit.Percent: return Num(v * 100.0) + "%";
                case StatUnit.PerSecond: return Num(v) + "/s";
            }
            return Num(v);
        }

        /// <summary>"1.2x → 1.8x (+50%)", and whether the change is an improvement.</summary>
        public static (string text, bool improved) Change(StatInfo s, double before, double after)
        {
            double d = after - before;
            // Relative to the size of before: 1.2 to 1.8 gives +50%. When before is about zero,
            // the raw delta is shown instead, scaled to percent for Percent stats, so 0 to 0.1
            // shows "+10%".
            string pct = Math.Abs(before) > 1e-9
                ? Signed(d / Math.Abs(before) * 100.0) + "%"
                : Signed(s.Unit == StatUnit.Percent ? d * 100.0 : d) + (s.Unit == StatUnit.Percent ? "%" : "");
            // A zero delta is never reported as an improvement, whichever direction is better.
            bool improved = s.HigherIsBetter ? d > 0.0 : d < 0.0;
            return (Format(s, before) + " → " + Format(s, after) + " (" + pct + ")", improved);
        }

        /// <summary>
        /// "Block|Block|range" gives "Block: Range". For a component like
        /// "ModName.GunAdditionalData" the name is prefixed with the text before the first dot
        /// instead, giving "ModName: Bonus" for member "bonus". A key with no '|' gives ": " plus
        /// the worded key.
        /// </summary>
        public static string ReadableName(string key)
        {
            if (string.IsNullOrEmpty(key)) return "?";
            var parts = key.Split('|');
            string component = parts.Length > 1 ? parts[1] : "";
            string member = parts.Length > 2 ? parts[2] : parts[parts.Length - 1];
            string comp = component.Substring(component.LastIndexOf('.') + 1);
            if (comp.EndsWith("AdditionalData") && component.Contains("."))
                return component.Substring(0, component.IndexOf('.')) + ": " + Words(LastMember(member));
            return Words(comp) + ": " + Words(LastMember(member));
        }

        private static string LastMember(string member)
        {
            // Indexers are removed before taking the last segment, so "effects[2].damage" becomes
            // "damage".
            member = Regex.Replace(member, @"\[\d+\]", "");
            return member.Substring(member.LastIndexOf('.') + 1);
        }

        private static string Words(string s)
        {
            s = s.Trim('_').Replace('_', ' ');
            // Splits lower-to-upper transitions and acronyms that precede a capitalised word, so
            // "maxHP" becomes "max HP" and "HPRegen" becomes "HP Regen".
            s = Regex.Replace(s, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
            return s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// Magnitudes of 100 or more are rounded to whole numbers; smaller ones keep up to two
        /// decimals. The invariant culture always uses '.' as the decimal point.
        /// </summary>
        private static string Num(double v)
            => v.ToString(Math.Abs(v) >= 100 ? "0" : "0.##", CultureInfo.InvariantCulture);

        /// <summary>
        /// Zero gets "+"; negatives use the Unicode minus sign, not a hyphen.
        /// </summary>
        private static string Signed(double v) => (v >= 0 ? "+" : "−") + Num(Math.Abs(v));
    }
}
