// Stand-in for the game's player component (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID;
    public CharacterData data;
}
