namespace FriendsCardBar.Logic
{
    /// <summary>
    /// Tells a new death from one already seen: the dead flag turning on, or respawning
    /// starting while the player was neither dead nor respawning before.
    /// </summary>
    public static class DeathEdge
    {
        public static bool IsNewDeath(bool wasDead, bool wasRespawning, bool isDead, bool isRespawning)
        {
            if (!wasDead && isDead) return true;
            // A dead player starting to respawn is the same death, not a new one.
            return !wasDead && !wasRespawning && isRespawning;
        }
    }
}
