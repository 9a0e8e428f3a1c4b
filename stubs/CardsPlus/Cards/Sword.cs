// Stand-in for one spawned sword of the optional card mod (CardsPlusPlugin.Cards); written from the plug-in's calls.
using UnityEngine;

namespace CardsPlusPlugin.Cards
{
    public class Sword
    {
        public GameObject sword;
    }
}
