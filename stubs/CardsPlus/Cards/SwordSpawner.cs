// Stand-in for the optional card mod's sword spawner (CardsPlusPlugin.Cards); written from the plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

namespace CardsPlusPlugin.Cards
{
    public class SwordSpawner : MonoBehaviour
    {
        public List<Sword> swords = new List<Sword>();
    }
}
