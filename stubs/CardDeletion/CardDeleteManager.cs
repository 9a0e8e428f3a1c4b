// Stand-in for the optional card deletion mod (Rounds2Mod); written from the plug-in's calls.
using System.Collections.Generic;
using System.Linq;
using BepInEx;

namespace Rounds2Mod
{
    [BepInPlugin("standin.carddeletion", "Card Deletion", "1.0.0")]
    public class CardDeleteManager : BaseUnityPlugin
    {
        public static bool isPickPhase;
        public static CardDeleteManager instance;
        public static int currentPickerID = -1;

        private void Awake() => instance = this;

        public static bool IsLocalPlayerTurn()
        {
            Player picker = Picker();
            return picker != null && picker.data.view.IsMine && !picker.data.input.controlledElseWhere;
        }

        public void RequestDelete(CardInfo card)
        {
            if (!isPickPhase)
            {
                return;
            }
            List<CardInfo> cards = Picker().data.currentCards;
            int index = cards.IndexOf(card);
            if (index < 0)
            {
                index = cards.FindIndex(c => c.cardName == card.cardName);
            }
            if (index >= 0)
            {
                cards.RemoveAt(index);
            }
        }

        private static Player Picker() => PlayerManager.instance.players.FirstOrDefault(p => p.playerID == currentPickerID);
    }
}
