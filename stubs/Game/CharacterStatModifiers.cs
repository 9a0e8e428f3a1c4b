// Stand-in for the game's player stat modifiers (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

public class CharacterStatModifiers : MonoBehaviour
{
    public float lifeSteal;
    public float movementSpeed = 1f;
    public float jump = 1f;
    public float sizeMultiplier = 1f;
    public float secondsToTakeDamageOver;
    public float slow;
    public float attackSpeedMultiplier = 1f;
    public int respawns;
}
