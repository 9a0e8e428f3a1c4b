namespace FriendsCardBar.Logic
{
    /// <summary>Who a death is credited to: another player, the victim themselves, or nobody.</summary>
    public enum DeathKind { Murder, Self, NoKiller }
}
