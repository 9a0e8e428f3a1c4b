/*
 * Runs picks through the game-mode hooks and checks what the stats views report. They show the
 * card tooltip's stat changes, each stat's breakdown from its start value through the cards, and
 * the raw values in the stats deck. Cards given between the player pick start and end hooks are
 * the ones recorded. Changes arriving later join their card at battle start, and the Spikes
 * component gives the scan a mod field to find.
 */
using System.Linq;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;
using static FriendsCardBar.Tests.Game;

namespace FriendsCardBar.Tests
{
    /// <summary>A mod's effect component, found on the player by the stats scan.</summary>
    public sealed class Spikes : MonoBehaviour
    {
        /// <summary>
        /// Shown by the scan as the stat row "Spikes: Thorn Damage".
        /// </summary>
        public float thornDamage;
    }

    [Collection("host")]
    public sealed class StatsTests
    {
        public StatsTests() => Reset();

        private static void Pick(int id, string card)
        {
            // Wraps the gift in the pick hooks so the card's stat changes are recorded against it.
            Hook(GameModeHooks.HookPlayerPickStart);
            Give(id, card);
            Hook(GameModeHooks.HookPlayerPickEnd);
        }

        private static void OpenStats(int digit)
        {
            // The first press opens that strip's deck on its cards tab and the second switches it
            // to stats. The digit KeyCodes are consecutive, so Alpha0 plus 1 is Alpha1.
            Key(KeyCode.Alpha0 + digit);
            Key(KeyCode.Alpha0 + digit);
        }

        private static string StatInfo(int id, string stat)
        {
            Enter(Row(id, stat));
            return Info.Replace("\n", " / ");
        }

        [Fact]
        public void APickThatRaisesAStatShowsInTheTooltipAndTheBreakdown()
        {
            Hook(GameModeHooks.HookPlayerPickStart);
            Give(1, "Deep Pockets");
            var spikes = P(1).gameObject.AddComponent<Spikes>();
            Key(KeyCode.Alpha1);
            Enter(Row(1, "Deep Pockets"));
            Assert.DoesNotContain("What it did", Info);
            // The open tooltip is made again once the pick end records the card.
            Hook(GameModeHooks.HookPlayerPickEnd);
            // Deep Pockets doubles the ammo from 3 to 6, shown as +100%, and the component added
            // during the pick is listed as an added effect.
            Assert.Contains("Ammo: 3 -> 6 (+100%)", Info);
            Assert.Contains("+ Spikes", Info);
            Object.Destroy(spikes);
            Key(KeyCode.Alpha1);
            string ammo = StatInfo(1, "Ammo");
            Assert.Contains("start 3", ammo);
            Assert.Contains("Deep Pockets: 3 -> 6 (+100%)", ammo);
        }

        [Fact]
        public void AChangeAfterThePickEndJoinsTheCardAtBattleStart()
        {
            Pick(1, "Deep Pockets");
            // Changed after the pick end, this extra block should be listed under Deep Pockets at
            // battle start as 0 -> 2.
            P(1).GetComponent<Block>().additionalBlocks = 2;
            Hook(GameModeHooks.HookBattleStart);
            Key(KeyCode.Alpha1);
            Enter(Row(1, "Deep Pockets"));
            Assert.Contains("Ammo: 3 -> 6", Info);
            Assert.Contains("Extra blocks: 0 -> 2", Info);
        }

        [Fact]
        public void ACardThatLeavesTheDeckTakesItsRecordWithIt()
        {
            Pick(1, "Deep Pockets");
            // With the card gone, the next pick end prunes its record, so the 3 -> 6 ammo rise is
            // left unexplained and shows as other +3.
            P(1).data.currentCards.Clear();
            Hook(GameModeHooks.HookPlayerPickEnd);
            OpenStats(1);
            string ammo = StatInfo(1, "Ammo");
            Assert.DoesNotContain("Deep Pockets", ammo);
            Assert.Contains("other +3", ammo);
        }

        [Fact]
        public void StatsDeckMarksChangedRowsAndNamesAModsField()
        {
            var spikes = P(1).gameObject.AddComponent<Spikes>();
            Pick(1, "Deep Pockets");
            // Set after the pick so the field's value, 5, appears as a mod stat; Run gives the
            // open stats deck a second to show it.
            spikes.thornDamage = 5f;
            OpenStats(1);
            Run(1f);
            // Takes the last text in the row, the value, where changed values are wrapped in bold.
            string Raw(string label) => Row(1, label).Cast<Transform>().Select(t => t.GetComponent<TMPro.TextMeshProUGUI>().text).Last();
            Assert.Contains("<b>6</b>", Raw("Ammo"));
            Assert.DoesNotContain("<b>", Raw("Bounces"));
            Assert.Equal("5", Plain(Raw("Spikes: Thorn Damage")));
            Object.Destroy(spikes);
        }

        [Fact]
        public void HoldingBackQuoteShowsMyStatsAndLettingGoRestoresTheDeck()
        {
            Key(KeyCode.Alpha1);
            // Holding back quote swaps the open deck1, the local player's, to stats, and releasing
            // it returns to the cards tab.
            Input.Press(KeyCode.BackQuote);
            Run(0.3f);
            Assert.NotNull(Find("stat0", Find("deck1")));
            Input.Release(KeyCode.BackQuote);
            Run(0.3f);
            Assert.Null(Find("stat0", Find("deck1")));
            Assert.NotNull(Find("tabCards", Find("deck1")));
        }

        [Fact]
        public void ClickingATabSwitchesThatDecksMode()
        {
            Key(KeyCode.Alpha3);
            Click(Find("tabStats", Find("deck2")));
            Assert.NotNull(Find("stat0", Find("deck2")));
            Click(Find("tabCards", Find("deck2")));
            Assert.Null(Find("stat0", Find("deck2")));
        }
    }
}
