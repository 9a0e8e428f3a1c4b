// Stand-in for the game's block ability (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

public class Block : MonoBehaviour
{
    public float cooldown = 4f;
    public float cdAdd;
    public float cdMultiplier = 1f;
    public float healing;
    public float forceToAdd;
    public int additionalBlocks;
    private float blockedAt = float.NegativeInfinity;

    public void StartBlocking() => blockedAt = Time.time;

    public bool IsBlocking() => Time.time - blockedAt <= 0.3f;
}
