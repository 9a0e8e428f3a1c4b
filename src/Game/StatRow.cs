using FriendsCardBar.Logic;
using UnityEngine;

namespace FriendsCardBar.Game
{
    /// One line of the detail panel: a header card or a number card.
    internal sealed class StatRow
    {
        /// <summary>
        /// A header card uses Header; a number card uses Info and Value.
        /// </summary>
        public string Header;
        public StatInfo Info;
        public double Value;
        public bool Changed;
    }
}
