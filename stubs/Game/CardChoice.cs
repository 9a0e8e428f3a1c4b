// Stand-in for the game's card pool (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

public class CardChoice : MonoBehaviour
{
    public static CardChoice instance;
    public CardInfo[] cards;

    private void Awake() => instance = this;
}
