// Stand-in for the game's held-weapon link and weapon marker (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

public class Holding : MonoBehaviour
{
    public Holdable holdable;
}

public class Holdable : MonoBehaviour
{
}
