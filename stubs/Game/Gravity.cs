// Stand-in for the game's player gravity (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

public class Gravity : MonoBehaviour
{
    public float gravityForce = 1f;
}
