// Stand-in for the game's match state (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public bool battleOngoing;

    private void Awake() => instance = this;
}
