namespace FriendsCardBar.Logic
{
    /// <summary>Which deck a number key shows. 0 is every deck at once.</summary>
    public static class Keys
    {
        public const int AllDigit = 0;

        /// <summary>The PlayerIDs are 0-based, the keys read 1-9.</summary>
        public static int? StripForDigit(int digit)
        {
            // 0 and anything past 9 map to no player; 1 maps to 0.
            return digit < 1 || digit > 9 ? (int?)null : digit - 1;
        }
    }
}
