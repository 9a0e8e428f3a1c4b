// Stand-in for one row of the game's card bar (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

public class CardBar : MonoBehaviour
{
    public void AddCard(CardInfo card) => new GameObject(card.cardName).transform.SetParent(transform, false);
}
