// Stand-in for the game's card and its stat lines (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

public class CardInfo : MonoBehaviour
{
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare
    }

    public string cardName;
    public string cardDestription;
    public Rarity rarity;
    public CardInfoStat[] cardStats;
    public CardStatChange[] statChanges = new CardStatChange[0];
}

public class CardInfoStat
{
    public string stat;
    public string amount;
    public bool positive;
}
