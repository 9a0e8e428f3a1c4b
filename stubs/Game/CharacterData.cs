// Stand-in for the game's per-player state and input flags (Assembly-CSharp); written from the plug-in's calls.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class CharacterData : MonoBehaviour
{
    public List<CardInfo> currentCards = new List<CardInfo>();
    public PhotonView view;
    public GeneralInput input = new GeneralInput();
    public Player player;
    public bool isPlaying;
    public bool dead;
    public Block block;
    public HealthHandler healthHandler;
    public float maxHealth = 100f;
    public float health = 100f;
    public int jumps = 1;
}

public class GeneralInput
{
    public bool controlledElseWhere;
}
