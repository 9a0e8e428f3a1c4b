// Stand-in for the rarity library's rarity entry (RarityLib.Utils); written from the plug-in's calls.
using UnityEngine;

namespace RarityLib.Utils
{
    public class Rarity
    {
        public string name;
        public Color color;
    }
}
