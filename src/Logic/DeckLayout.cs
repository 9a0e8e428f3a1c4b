namespace FriendsCardBar.Logic
{
    /// <summary>
    /// The shape of a deck panel.
    /// </summary>
    public static class DeckLayout
    {
        /// <summary>
        /// Rows a column holds; past this the column is full and the next begins.
        /// </summary>
        public const int RowsPerColumn = 22;

        /// <summary>
        /// Rounds up: 0 entries need 0 columns, 22 need 1, 23 need 2.
        /// </summary>
        public static int Columns(int entries) => (entries + RowsPerColumn - 1) / RowsPerColumn;

        /// <summary>
        /// How much to shrink to fit what is available; anything that fits keeps scale 1.
        /// </summary>
        public static float ScaleToFit(float needed, float available)
        {
            // Needing 200 with 150 available gives 0.75; a need of 0 keeps 1.
            return needed > available && needed > 0 ? available / needed : 1f;
        }

        /// <summary>
        /// Where the info panel goes: past the deck panels when that fits, and at the
        /// available edge otherwise.
        /// </summary>
        public static float InfoLeft(float decksRight, float infoW, float available)
        {
            return decksRight + infoW <= available ? decksRight + infoW : available;
        }
    }
}
