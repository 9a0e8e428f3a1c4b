// Stand-in for the modding utilities' card giving (ModdingUtils.Utils); written from the plug-in's calls.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace ModdingUtils.Utils
{
    public class Cards
    {
        public static Cards instance = new Cards();

        public void AddCardToPlayer(Player player, CardInfo card, bool reassign = false, string twoLetterCode = "", float forceDisplay = 0f, float forceDisplayDelay = 0f, bool addToCardBar = true)
        {
            // The reassign, twoLetterCode, forceDisplay and forceDisplayDelay arguments are
            // ignored here, while ModdingUtils uses them in how the card is applied and shown.
            player.data.currentCards.Add(card);
            if (addToCardBar && CardBarHandler.instance != null)
            {
                CardBarHandler.instance.AddCard(player.playerID, card);
            }
            foreach (CardStatChange change in card.statChanges)
            {
                MonoBehaviour target = player.GetComponentsInChildren<MonoBehaviour>(true)
                    .First(m => m.GetType().Name == change.component);
                FieldInfo field = target.GetType().GetField(change.field);
                if (field.FieldType == typeof(int))
                {
                    field.SetValue(target, (int)Math.Round((int)field.GetValue(target) * change.multiply + change.add));
                }
                else
                {
                    field.SetValue(target, (float)field.GetValue(target) * change.multiply + change.add);
                }
            }
        }
    }
}
