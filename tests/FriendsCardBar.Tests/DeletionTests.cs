/*
 * Checks how the bar works with Card Deletion. Tests set CardDeleteManager's picker and pick-phase
 * fields directly, then look at the key hint, the tooltip, the card counts and the log. They also
 * call CardDeletionBridge.Delete to see when it refuses.
 */
using FriendsCardBar.Game;
using Rounds2Mod;
using UnityEngine;
using Xunit;
using static FriendsCardBar.Tests.Game;

namespace FriendsCardBar.Tests
{
    [Collection("host")]
    public sealed class DeletionTests
    {
        public DeletionTests()
        {
            // Ada (player 1, strip 0) starts every test with two cards, so count0 reads 2 until a
            // delete goes through.
            Reset();
            Give(1, "Hardened");
            Give(1, "Light Step");
        }

        /// <summary>Opens Card Deletion's pick phase for a player, as the mod does during a pick.</summary>
        private static void PickPhase(int picker)
        {
            // Run lets 0.3 seconds of frames pass so the bar notices the phase that was just set.
            CardDeleteManager.currentPickerID = picker;
            CardDeleteManager.isPickPhase = true;
            Run(0.3f);
        }

        [Fact]
        public void MyPickShowsTheHintAndAClickDeletesTheCard()
        {
            PickPhase(1);
            Assert.Equal("your pick: [1] then click a card to delete it", Text("keys"));
            Key(KeyCode.Alpha1);
            // Once deck 1 is open, the hint drops its [1] step.
            Assert.Equal("your pick: click a card to delete it", Text("keys"));
            Enter(Row(1, "Hardened"));
            Assert.Contains("Click to delete this card", Info);
            Click(Row(1, "Hardened"));
            Assert.Equal("1", Text("count0"));
            Assert.Contains("[fcb] asked Card Deletion to delete Hardened", Log);
        }

        [Fact]
        public void AnotherPlayersPickLeavesMyRowsUndeletable()
        {
            // Picker 0 is Bram, so Ada's rows give no delete hint and a click leaves her count at
            // 2.
            PickPhase(0);
            Assert.DoesNotContain("your pick", Text("keys"));
            Key(KeyCode.Alpha1);
            Enter(Row(1, "Hardened"));
            Assert.DoesNotContain("Click to delete", Info);
            Click(Row(1, "Hardened"));
            Assert.Equal("2", Text("count0"));
        }

        [Fact]
        public void AutodeleteWaitsForMyPickAndDeletesTheFirstCard()
        {
            Command("autodelete");
            PickPhase(1);
            // Nothing is deleted until the local player's pick begins; within 2.5 seconds the
            // first card, Hardened, is gone.
            Run(2.5f);
            Assert.Contains("[fcb] autodelete: sent=True for Hardened; cards after: 1", Log);
            Assert.Equal("1", Text("count0"));
        }

        [Fact]
        public void WhileChatLocksInputNumberKeysAreIgnored()
        {
            global::BetterChat.BetterChat.isLockingInput = true;
            Key(KeyCode.Alpha1);
            Assert.Null(Find("deck1"));
        }

        [Fact]
        public void OutsideAPickOrWithoutACardDeleteSendsNothing()
        {
            // Outside a pick Delete refuses a real card, and inside one it refuses null; both
            // cards stay either way.
            Assert.False(CardDeletionBridge.Delete(P(1).data.currentCards[0]));
            PickPhase(1);
            Assert.False(CardDeletionBridge.Delete(null));
            Assert.Equal(2, P(1).data.currentCards.Count);
        }
    }
}
