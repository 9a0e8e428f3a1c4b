using FriendsCardBar.Logic;
using UnityEngine;

namespace FriendsCardBar.Game
{
    /// One line of a stats deck: a group header or a stat.
    internal sealed class StatRow
    {
        /// <summary>
        /// A header row uses Header; a stat row uses Info and Value.
        /// </summary>
        public string Header;
        public StatInfo Info;
        public double Value;
        public bool Changed;
    }
}
