/*
 * Checks the kill feed and the killer markers in the running game. Deaths come from slay commands,
 * direct CallTakeDamage calls and hand-made bullets or swords. The tests then read the feed rows
 * line0 to line4 and the "[fcb] kill" log lines. Those lines give the victim and killer by player
 * id, a count of that victim's deaths, and a phrase id whose thousands tell which pool it came
 * from.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CardsPlusPlugin.Cards;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;
using static FriendsCardBar.Tests.Game;

namespace FriendsCardBar.Tests
{
    [Collection("host")]
    public sealed class FeedTests
    {
        public FeedTests() => Reset();

        /// <summary>
        /// Collects only the rows that exist, reading each one's text child.
        /// </summary>
        private static string[] FeedLines() => Enumerable.Range(0, 5).Select(i => Find("line" + i))
            .Where(t => t != null).Select(t => Text("text", t)).ToArray();

        /// <summary>The phrase id of the newest kill line in the log.</summary>
        private static int LastPhrase(string log) =>
            int.Parse(Regex.Matches(log, @"\[fcb\] kill: .* line=(\d+):").Cast<Match>().Last().Groups[1].Value);

        private static ProjectileHit Bullet(Player owner, float damage)
        {
            var hit = new GameObject("bullet").AddComponent<ProjectileHit>();
            hit.ownPlayer = owner;
            hit.damage = damage;
            return hit;
        }

        [Fact]
        public void AKillByAnotherPlayerAddsAFeedLineAndMarksMyKillerUntilTheNextPoint()
        {
            // slay takes the victim's strip number and then the killer's, counted from 1 (slay 3 2
            // logs victim=2 killer=0). Here Bram kills Ada, so the marker sits on Bram's strip,
            // killer1.
            Command("slay 1 2");
            string line = FeedLines().Single();
            Assert.Contains("Ada", line);
            Assert.Contains("Bram", line);
            Assert.Equal("† killed you", Text("killer1"));
            Hook(GameModeHooks.HookPointStart);
            Assert.Null(Find("killer1"));
        }

        [Fact]
        public void SelfKillsAndDeathsWithoutAKillerTakeTheirOwnPools()
        {
            Player bram = P(0);
            bram.data.healthHandler.CallTakeDamage(Vector2.up * 1000f, bram.transform.position, null, bram, true);
            // Bram hurting himself draws from the 2000 range, and Cyd dying with no damaging
            // player from the 3000 range; bounce and sword kills below use 4000 and 5000.
            Assert.InRange(LastPhrase(Log), 2000, 2999);
            Player cyd = P(2);
            cyd.data.healthHandler.CallTakeDamage(Vector2.up * 1000f, cyd.transform.position, null, null, true);
            Assert.InRange(LastPhrase(Log), 3000, 3999);
        }

        [Fact]
        public void APhoenixDeathCountsAndADeadPlayerDoesNotDieTwice()
        {
            Player cyd = P(2);
            // One respawn lets Cyd die twice as deaths 1 and 2, with 1.5 seconds between them.
            // RPCA_Die on a player already dead must not log a third death.
            cyd.GetComponent<CharacterStatModifiers>().respawns = 1;
            Command("slay 3 2");
            Assert.Contains("[fcb] kill: victim=2 death=1 killer=0", Log);
            Run(1.5f);
            Command("slay 3 2");
            Assert.Contains("[fcb] kill: victim=2 death=2 killer=0", Log);
            cyd.data.healthHandler.RPCA_Die(Vector2.up);
            Run(0.1f);
            Assert.DoesNotContain("victim=2 death=3", Log);
            cyd.GetComponent<CharacterStatModifiers>().respawns = 0;
        }

        [Fact]
        public void ABulletBouncedOffABlockCreditsTheBlocker()
        {
            Player ada = P(1), bram = P(0);
            // Bram's zero-damage bullet hitting Ada with the last flag set is what the test name
            // calls a bounce off her block. A second later his lethal bullet hits Bram himself,
            // and Ada gets the kill (killer=1).
            Bullet(bram, 0f).RPCA_DoHit(Vector2.zero, Vector2.zero, Vector2.up, ada.data.view.ViewID, -1, true);
            Run(1f);
            Bullet(bram, 1000f).RPCA_DoHit(Vector2.zero, Vector2.zero, Vector2.up, bram.data.view.ViewID, -1, false);
            Assert.Contains("[fcb] kill: victim=0 death=1 killer=1", Log);
            Assert.InRange(LastPhrase(Log), 4000, 4999);
        }

        [Fact]
        public void OwnerlessDamageNextToAnotherPlayersSwordCreditsThatPlayer()
        {
            Player bram = P(0), cyd = P(2);
            // The spawner sits under Cyd and holds one sword a unit away from Bram, so the
            // ownerless damage is credited to Cyd (killer=2).
            var spawner = new GameObject("swords");
            spawner.transform.SetParent(cyd.transform, false);
            var sword = new GameObject("sword");
            sword.transform.position = bram.transform.position + new Vector3(1f, 0f, 0f);
            spawner.AddComponent<SwordSpawner>().swords = new List<Sword> { new Sword { sword = sword } };
            bram.data.healthHandler.CallTakeDamage(Vector2.up * 1000f, bram.transform.position, null, null, false);
            Object.Destroy(spawner);
            Assert.Contains("[fcb] kill: victim=0 death=1 killer=2", Log);
            Assert.InRange(LastPhrase(Log), 5000, 5999);
        }

        [Fact]
        public void TheFeedKeepsThreeRowsForThreePlayersAndDropsLinesAfterFiveSeconds()
        {
            // Each round Cyd kills Bram and Revive brings him back, making four kills; with three
            // players only three rows are expected, and after 5.1 seconds none remain.
            for (int i = 0; i < 4; i++)
            {
                Command("slay 2 3");
                P(0).data.healthHandler.Revive();
            }
            Assert.Equal(3, FeedLines().Length);
            Command("feed off");
            Assert.Null(Find("feed"));
            Command("feed on");
            Run(5.1f);
            Assert.Empty(FeedLines());
        }
    }
}
