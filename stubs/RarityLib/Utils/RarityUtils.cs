// Stand-in for the rarity library's lookup (RarityLib.Utils); written from the plug-in's calls.
using UnityEngine;

namespace RarityLib.Utils
{
    public static class RarityUtils
    {
        private static readonly Rarity[] table =
        {
            new Rarity { name = "Common", color = new Color(0.1f, 0.1f, 0.1f) },
            new Rarity { name = "Uncommon", color = new Color(0.2f, 0.6f, 0.9f) },
            new Rarity { name = "Rare", color = new Color(0.9f, 0.3f, 0.8f) },
        };

        public static Rarity GetRarityData(CardInfo.Rarity rarity) => table[(int)rarity];
    }
}
