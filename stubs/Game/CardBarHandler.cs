// Stand-in for the game's card bar holder (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

public class CardBarHandler : MonoBehaviour
{
    public static CardBarHandler instance;

    private void Awake() => instance = this;

    public void AddCard(int playerID, CardInfo card) => GetComponentsInChildren<CardBar>(true)[playerID].AddCard(card);
}
