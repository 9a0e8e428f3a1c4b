/*
 * Turns raw timing stats into derived values: reload and block cooldown add a flat amount and then
 * scale it, and shots per second divides a multiplier by the active cooldown.
 */
using System;

namespace FriendsCardBar.Logic
{
    /// <summary>Values worked out from the raw stats.</summary>
    public static class Derived
    {
        public static double Reload(double reloadTime, double add, double multiplier)
        {
            return (reloadTime + add) * multiplier;
        }

        public static double BlockCooldown(double cooldown, double add, double multiplier)
        {
            return (cooldown + add) * multiplier;
        }

        public static double ShotsPerSecond(double attackSpeed, double defaultCooldown, bool locked, double multiplier)
        {
            // The 0.01 floor keeps a zero or negative cooldown from dividing by zero.
            return multiplier / Math.Max(0.01, locked ? defaultCooldown : attackSpeed);
        }
    }
}
