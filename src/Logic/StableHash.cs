namespace FriendsCardBar.Logic
{
    /// <summary>
    /// A hash that means the same thing on every client and every run, unlike
    /// String.GetHashCode, which is salted per process.
    /// </summary>
    public static class StableHash
    {
        private const uint Offset = 2166136261u;
        private const uint Prime = 16777619u;

        public static uint Of(params int[] values)
        {
            // Each int goes in as four bytes, lowest first, so the result does not depend on the
            // platform's byte order.
            var h = Offset;
            foreach (var v in values)
            {
                for (var i = 0; i < 4; i++)
                {
                    h ^= (byte)(v >> (8 * i));
                    h *= Prime;
                }
            }
            return h;
        }

        /// <summary>For names: two bytes per char.</summary>
        public static uint Of(uint seed, string s)
        {
            // A result of Of(ints) can be passed as seed to chain numbers and a name.
            var h = seed;
            foreach (var c in s ?? "")
            {
                // Low byte, then high byte, of each char.
                h ^= (byte)c;
                h *= Prime;
                h ^= (byte)(c >> 8);
                h *= Prime;
            }
            return h;
        }
    }
}
