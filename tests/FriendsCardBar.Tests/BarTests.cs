/*
 * Drives the bar in the running game through the shared Game helpers. Tests give cards, press
 * keys, fire game-mode hooks or write commands. They then find UI objects by name and check their
 * text, the tooltip text and the log. The three players are Ada (id 1), Bram (id 0) and Cyd (id
 * 2), and the strips list them in that order.
 */
using System.IO;
using System.Linq;
using FriendsCardBar.Game;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static FriendsCardBar.Tests.Game;

namespace FriendsCardBar.Tests
{
    /// <summary>
    /// xunit runs the tests of one collection one after another, so the game test classes sharing
    /// "host" never drive the game at the same time.
    /// </summary>
    [Collection("host")]
    public sealed class BarTests
    {
        public BarTests() => Reset();

        [Fact]
        public void LoadsAndHoldsAHandEditedSizeToTheSlidersRange()
        {
            Assert.Contains("Friends Card Bar 1.1.8 loaded", Log);
            // The third argument is a precision in decimal places, so the scale must round to
            // 1.500.
            Assert.Equal(1.5f, Find("content").localScale.x, 3);
        }

        [Fact]
        public void StripsListEveryPlayerLocalHumanFirstWithCardCounts()
        {
            // Player 1 gets two cards and player 0 one, so the expected counts 2, 1, 0 put Ada (id
            // 1) on strip 0 ahead of Bram (id 0): strips are not in id order.
            Give(1, "Deep Pockets");
            Give(1, "Hardened");
            Give(0, "Light Step");
            Assert.Equal(new[] { "Ada", "Bram", "Cyd" }, new[] { Text("name0"), Text("name1"), Text("name2") });
            Assert.Equal(new[] { "2", "1", "0" }, new[] { Text("count0"), Text("count1"), Text("count2") });
        }

        [Fact]
        public void NumberKeysOpenThenShowStatsThenCloseAndZeroTogglesAll()
        {
            // Digit keys count strips from 1, while decks are named by player id. Key 2 is the
            // second strip, Bram, whose id is 0, hence deck0; the first press opens only the cards
            // tab.
            Key(KeyCode.Alpha2);
            Assert.NotNull(Find("tabCards", Find("deck0")));
            Assert.Null(Find("stat0", Find("deck0")));
            // The keypad digit acts like the row digit: another press on an open deck shows its
            // stats, and the next one closes it.
            Key(KeyCode.Keypad2);
            Assert.NotNull(Find("stat0", Find("deck0")));
            Key(KeyCode.Alpha2);
            Assert.Null(Find("deck0"));

            // Zero opens a deck for each of the three players, and a second zero closes them all.
            Key(KeyCode.Alpha0);
            Assert.Equal(3, Find("decks").childCount);
            Key(KeyCode.Alpha0);
            Assert.Equal(0, Find("decks").childCount);

            Command("fakechat on");
            Key(KeyCode.Alpha1);
            Assert.Null(Find("deck1"));
        }

        [Fact]
        public void DeckListsEachCopyAndTellsPicksFromSavedCards()
        {
            Give(1, "Quick Hands");
            Give(1, "Quick Hands");
            // The two copies given before the pick-start hook count as saved, and the copy given
            // after it as picked in round 1. The second copy of a name gets a #2 suffix, and only
            // the picked one is bold.
            Hook(GameModeHooks.HookPickStart);
            Give(1, "Light Step");
            Key(KeyCode.Alpha1);

            Assert.Equal(new[] { "Quick Hands", "Quick Hands #2", "Light Step" },
                new[] { Text("name", Find("row0")), Text("name", Find("row1")), Text("name", Find("row2")) });
            Assert.Contains("<b>", Find("name", Find("row2")).GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.DoesNotContain("<b>", Find("name", Find("row1")).GetComponent<TMPro.TextMeshProUGUI>().text);
            Enter(Find("row2"));
            Assert.Contains("picked round 1", Info);
            Enter(Find("row0"));
            Assert.Contains("from save", Info);
        }

        [Fact]
        public void HoveringACardRowShowsItsTooltip()
        {
            Give(1, "Static Shot");
            Key(KeyCode.Alpha1);
            Enter(Row(1, "Static Shot"));
            string info = Info.Replace("\n", " ");
            Assert.Contains("Static Shot", info);
            Assert.Contains("Uncommon · Sparks", info);
            Assert.Contains("+2 Bounces", info);
            Assert.Contains("Bullets bounce off walls.", info);
            // The exit handler is called directly with null event data, and the info object must
            // then be gone, not just hidden.
            Handler<UnityEngine.EventSystems.IPointerExitHandler>(Row(1, "Static Shot")).OnPointerExit(null);
            Assert.Null(Find("info"));
        }

        [Fact]
        public void TheGamesOwnBarIsHiddenWhileTheBarIsOn()
        {
            // The local function queries again on each call, so the second check sees the alphas
            // after the bar is switched off. The true argument includes inactive bars.
            CanvasGroup[] groups() => CardBarHandler.instance.GetComponentsInChildren<CardBar>(true)
                .Select(b => b.GetComponent<CanvasGroup>()).ToArray();
            Assert.All(groups(), g => Assert.Equal(0f, g.alpha));
            Command("bar off");
            Assert.All(groups(), g => Assert.Equal(1f, g.alpha));
            Assert.Null(Find("content"));
        }

        [Fact]
        public void MenuToggleTurnsTheBarOffAndSavesIt()
        {
            Toggle toggle = Object.FindObjectsOfType<Toggle>().First(t => t.name == "Card bar");
            toggle.isOn = false;
            Run(0.3f);
            Assert.Null(Find("content"));
            Assert.Contains("Card bar = false", File.ReadAllText(ConfigFile));
            toggle.isOn = true;
        }

        [Fact]
        public void ADevCommandInTheFileRunsAndTheFileIsEmptied()
        {
            Give(1, "Hardened");
            // The dump line numbers strips from 1, so Ada, on strip 0, appears as strip 1 with her
            // one card.
            Command("dump");
            Assert.Contains("[fcb] strip 1: Ada cards=1", Log);
            Assert.Equal("", File.ReadAllText(CommandFile));
        }
    }
}
