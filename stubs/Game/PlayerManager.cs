// Stand-in for the game's player list (Assembly-CSharp); written from the plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();

    private void Awake() => instance = this;
}
