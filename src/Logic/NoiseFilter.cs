using System.Text.RegularExpressions;

namespace FriendsCardBar.Logic
{
    /// <summary>
    /// Members to leave out of the card-diff table. Applied to a member segment: the
    /// part after the last '.', after "[i]" chain markers are stripped.
    /// </summary>
    public static class NoiseFilter
    {
        // Identity members, counters and timers, matched against the lower-cased name.
        private static readonly Regex Noise = new Regex(
            "timer|until|counter|since|^last|last_|current|index|cooldownleft|elapsed|frame|seed|random|" +
            "(^|[a-z_])(ID|Id)$|^id$|count$",
            RegexOptions.Compiled);

        public static bool IsNoise(string memberName)
        {
            // A null or empty name counts as noise, so it is left out.
            if (string.IsNullOrEmpty(memberName)) return true;
            // Identity members, boolean flags and "...Last" followed by a capitalised word.
            if (Regex.IsMatch(memberName, "(ID|Id)$|^id$|^is[A-Z]|Last[A-Z]")) return true;
            string n = memberName.ToLowerInvariant();
            // Matches anywhere in the name: "currentAmmo", "lastHit" and "ammoCount" are all
            // dropped.
            if (Noise.IsMatch(n)) return true;
            // Anything time-related, except reload and time-between values.
            if (n.Contains("time") && !n.Contains("reload") && !n.Contains("between")) return true;
            // "timeBetweenBullets" and "reloadTime" pass the time rule.
            return false;
        }
    }
}
