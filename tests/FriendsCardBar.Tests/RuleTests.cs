/*
 * Unit tests of the logic layer with no game running. They cover CardLedger's records of what each
 * card changed, StatDiff's snapshot comparison and StatCatalog's names and formatting. They also
 * test NoiseFilter, Derived and DeckLayout, plus KillLines, DeathEdge and FeedQueue behind the
 * kill feed. These classes carry no Collection attribute, so xunit may run them in parallel with
 * the game tests.
 */
using System.Collections.Generic;
using System.Linq;
using FriendsCardBar.Logic;
using Xunit;

namespace FriendsCardBar.Tests
{
    public sealed class LedgerRules
    {
        private static StatSnapshot Snap(params (string key, double value)[] values)
        {
            var s = new StatSnapshot();
            foreach (var (key, value) in values) s.Values[key] = value;
            return s;
        }

        private static List<StatChange> Change(string key, double before, double after) =>
            new List<StatChange> { new StatChange { Key = key, Before = before, After = after } };

        [Fact]
        public void RecordingTheSameCopyAgainReplacesItAndOnlyTheFirstStartCounts()
        {
            var l = new CardLedger();
            // The second start snapshot is ignored, so StartOf stays 10. Recording the same
            // player, card and copy number again returns the same id and replaces its changes with
            // 10 -> 14. A player with no records gives -1.
            l.SeeStart(0, Snap(("a", 10)));
            l.SeeStart(0, Snap(("a", 99)));
            int id = l.Record(0, "X", 0, Change("a", 10, 12), new List<string>());
            Assert.Equal(id, l.Record(0, "X", 0, Change("a", 10, 14), new List<string> { "E" }));
            Assert.Equal(10, l.StartOf(0, "a"));
            Assert.Equal(14, l.EffectsOf(0, "X").Single().Changes.Single().After);
            Assert.Equal(id, l.LastRecordFor(0));
            Assert.Equal(-1, l.LastRecordFor(1));
        }

        [Fact]
        public void LateChangesKeepTheFirstBeforeAddNewStatsAndDropWhatCameToNothing()
        {
            var l = new CardLedger();
            int id = l.Record(0, "X", 0, Change("a", 10, 12).Concat(Change("b", 1, 2)).ToList(), new List<string>());
            // Late changes merge by key. a keeps its first before, 10, and takes the new after,
            // 15; c is added as 0 -> 3; b went 1 -> 2 and back to 1, so it is dropped.
            l.AddLate(id, Change("a", 12, 15).Concat(Change("c", 0, 3)).Concat(Change("b", 2, 1)).ToList());
            var changes = l.EffectsOf(0, "X").Single().Changes;
            Assert.Equal(new[] { "a:10>15", "c:0>3" }, changes.Select(c => c.Key + ":" + c.Before + ">" + c.After));
        }

        [Fact]
        public void PruneDropsCopiesNoLongerHeldAndBlankNamesShareTheHiddenRecord()
        {
            var l = new CardLedger();
            l.Record(0, "X", 0, Change("a", 0, 1), new List<string>());
            l.Record(0, "X", 1, Change("a", 1, 2), new List<string>());
            l.Record(0, " ", 0, Change("a", 2, 3), new List<string>());
            l.Record(1, "X", 0, Change("a", 0, 1), new List<string>());
            // Player 0 now holds one X and one blank-named card, so copy 1 of X goes. The " "
            // record survives under the empty name and is found with null, and player 1's records
            // are untouched.
            l.Prune(0, new[] { "X", "" });
            Assert.Equal(new[] { 0 }, l.EffectsOf(0, "X").Select(r => r.Occurrence));
            Assert.Single(l.EffectsOf(0, null));
            Assert.Single(l.EffectsOf(1, "X"));
        }

        [Fact]
        public void BreakdownListsEachCardsChangeAndOtherIsWhatTheyDoNotExplain()
        {
            var l = new CardLedger();
            l.SeeStart(0, Snap(("hp", 100)));
            l.Record(0, "A", 0, Change("hp", 100, 120), new List<string>());
            l.Record(0, "B", 0, Change("hp", 120, 125), new List<string>());
            Assert.Equal(new[] { "A", "B" }, l.Breakdown(0, "hp").Select(b => b.Card));
            // Other is the part no card explains: 130 minus the start 100, minus A's 20, minus B's
            // 5, leaves 5.
            Assert.Equal(5, l.Other(0, "hp", 130), 6);
            Assert.Equal(new[] { "hp" }, l.ChangedKeys(0));
            l.Reset();
            Assert.False(l.HasStart(0));
            Assert.Empty(l.Breakdown(0, "hp"));
        }
    }

    public sealed class StatRules
    {
        [Fact]
        public void DiffComparesMissingKeysWithZeroWithinATolerance()
        {
            var a = new StatSnapshot();
            var b = new StatSnapshot();
            a.Values["z"] = 1000;
            // 1000 and 1000.0005 count as equal, yet 0 and 0.00001 do not, so the tolerance grows
            // with the value. zero, present only in b as 0, matches a missing key and gives no
            // change.
            b.Values["z"] = 1000.0005;
            a.Values["gone"] = 2;
            b.Values["zero"] = 0;
            b.Values["new"] = 3;
            b.Effects.Add("Fx");
            a.Effects.Add("Old");
            Assert.Equal(new[] { "gone:2>0", "new:0>3" },
                StatDiff.Compute(a, b).Select(c => c.Key + ":" + c.Before + ">" + c.After));
            Assert.Equal(new[] { "Fx" }, StatDiff.AddedEffects(a, b));
            Assert.False(StatDiff.Same(0, 1e-5));
        }

        [Fact]
        public void CatalogFormatsEachUnit()
        {
            // Damage keeps fewer decimals the larger it is: 123.4 shows as 123 but 1.234 as 1.23.
            Assert.Equal("1.5s", StatCatalog.Format(StatCatalog.For(StatCatalog.ReloadKey), 1.5));
            Assert.Equal("1.2x", StatCatalog.Format(StatCatalog.For("Gun|Gun|projectileSpeed"), 1.2));
            Assert.Equal("25%", StatCatalog.Format(StatCatalog.For("Gun|Gun|percentageDamage"), 0.25));
            Assert.Equal("2/s", StatCatalog.Format(StatCatalog.For("Body|HealthHandler|regeneration"), 2));
            Assert.Equal("123", StatCatalog.Format(StatCatalog.For(StatCatalog.DamageKey), 123.4));
            Assert.Equal("1.23", StatCatalog.Format(StatCatalog.For(StatCatalog.DamageKey), 1.234));
        }

        [Fact]
        public void ChangeTextsGiveThePercentOrTheRawStepAndTheImprovementFollowsTheStat()
        {
            // The percent is relative to the old value, so 1.2 to 1.8 is +50%. From 0 the raw step
            // is shown instead, and percent stats step in points. A lower reload counts as
            // improved; an unchanged one does not.
            Assert.Equal(("1.2x → 1.8x (+50%)", true), StatCatalog.Change(StatCatalog.For("Gun|Gun|knockback"), 1.2, 1.8));
            Assert.Equal(("0 → 3 (+3)", true), StatCatalog.Change(StatCatalog.For("Gun|Gun|reflects"), 0, 3));
            Assert.Equal(("0% → 25% (+25%)", true), StatCatalog.Change(StatCatalog.For("Gun|Gun|percentageDamage"), 0, 0.25));
            Assert.Equal(("2s → 1.5s (−25%)", true), StatCatalog.Change(StatCatalog.For(StatCatalog.ReloadKey), 2, 1.5));
            Assert.False(StatCatalog.Change(StatCatalog.For(StatCatalog.ReloadKey), 2, 2).improved);
        }

        [Fact]
        public void UnknownKeysGetReadableModNames()
        {
            // Unknown mod keys go to group Mod at order 1000 and are named from the type and the
            // last part of the field path, split at capitals with acronyms such as HP kept. An
            // empty key gives ?.
            StatInfo mod = StatCatalog.For("Mod|Thorns.ThornsEffect|effects[2].reflectDamage");
            Assert.Equal(("Mod", 1000), (mod.Group, mod.Order));
            Assert.Equal("Thorns Effect: Reflect Damage", mod.Name);
            Assert.Equal("Gun Ammo: Max Ammo", StatCatalog.ReadableName("Gun|GunAmmo|maxAmmo"));
            Assert.Equal("Pack: HP Regen", StatCatalog.ReadableName("Mod|Pack.Inner.GunAdditionalData|HPRegen"));
            Assert.Equal("?", StatCatalog.ReadableName(""));
        }

        [Fact]
        public void NoiseLeavesOutCountersTimersAndFlagsButKeepsReloadAndBetween()
        {
            // Counters, timers, ids, flags and the empty name are noise, while reloadTime and
            // timeBetweenBullets must stay even though they name times.
            foreach (string n in new[] { "", "playerID", "isActive", "currentAmmo", "lastHit", "ammoCount", "spawnTime", "frame" })
                Assert.True(NoiseFilter.IsNoise(n), n);
            foreach (string n in new[] { "reloadTime", "timeBetweenBullets", "damage", "maxAmmo" })
                Assert.False(NoiseFilter.IsNoise(n), n);
        }

        [Fact]
        public void DerivedValuesAndTheLockedCooldown()
        {
            Assert.Equal(2.5, Derived.Reload(2, 0.5, 1));
            Assert.Equal(3, Derived.BlockCooldown(4, -1, 1));
            Assert.Equal(2, Derived.ShotsPerSecond(0.3, 0.5, true, 1));
            // A zero shot interval still gives a finite rate, 100 shots per second.
            Assert.Equal(100, Derived.ShotsPerSecond(0, 1, false, 1), 6);
        }

        [Fact]
        public void DeckLayoutColumnsScaleAndInfoPlacement()
        {
            // A second column starts at 23 cards. The scale is the room over the needed size,
            // 150/200 = 0.75, and never above 1. The info panel goes right of the deck (200 + 300
            // = 500) unless that passes the limit of 400, which is then returned.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { DeckLayout.Columns(0), DeckLayout.Columns(22), DeckLayout.Columns(23) });
            Assert.Equal(0.75f, DeckLayout.ScaleToFit(200, 150));
            Assert.Equal(1f, DeckLayout.ScaleToFit(100, 150));
            Assert.Equal(500f, DeckLayout.InfoLeft(200, 300, 600));
            Assert.Equal(400f, DeckLayout.InfoLeft(200, 300, 400));
        }
    }

    public sealed class KillRules
    {
        /// <summary>
        /// The blank middle name checks that kill lines never quote a nameless card.
        /// </summary>
        private static readonly string[] Cards = { "Big Gun", " ", "Spray" };

        [Fact]
        public void ThePoolFollowsTheKindAndHow()
        {
            // The first argument is the victim and the third the killer. A null killer gives
            // NoKiller, and a killer equal to the victim takes the self pool even for a bounce.
            // Otherwise the last argument selects the bounce or sword pool.
            Assert.Equal(DeathKind.NoKiller, KillLines.Pick(1, 1, null, Cards, -1).Kind);
            Assert.Contains(KillLines.Pick(1, 1, 1, Cards, -1, "bounce").Template, KillLines.SelfPhrases);
            Assert.Contains(KillLines.Pick(1, 1, 2, Cards, -1, "bounce").Template, KillLines.BouncePhrases);
            Assert.Contains(KillLines.Pick(1, 1, 2, Cards, -1, "sword").Template, KillLines.SwordPhrases);
            Assert.Contains(KillLines.Pick(1, 1, null, Cards, -1).Template, KillLines.NoKillerPhrases);
        }

        [Fact]
        public void TheVictimsPreviousPhraseIsNotRepeatedAndTheSameInputsGiveTheSameLine()
        {
            KillLine first = KillLines.Pick(3, 2, 1, null, -1);
            // Passing the victim's previous phrase id moves to the next phrase, wrapping at the
            // pool's end; the same inputs with -1 give the same template again.
            KillLine again = KillLines.Pick(3, 2, 1, null, first.PhraseId);
            Assert.Equal(first.Template, KillLines.Pick(3, 2, 1, null, -1).Template);
            Assert.Equal((first.Phrase + 1) % KillLines.KillPhrases.Length, again.Phrase);
        }

        [Fact]
        public void CardLinesNameOneOfTheKillersNamedCards()
        {
            // Death numbers 1 to 60 vary the pick so that some lines name a card. Format fills
            // {victim} from its first argument and {killer} from its second.
            var cardLines = Enumerable.Range(1, 60).Select(d => KillLines.Pick(0, d, 1, Cards, -1))
                .Where(l => l.Card != null).ToList();
            Assert.NotEmpty(cardLines);
            Assert.All(cardLines, l => Assert.Contains(l.Card, new[] { "Big Gun", "Spray" }));
            Assert.All(cardLines, l => Assert.Contains(l.Template, KillLines.KillCardPhrases));
            Assert.Equal("Bo's Spray x", new KillLine { Template = "{killer}'s {card} {victim}", Card = "Spray" }.Format("x", "Bo"));
        }

        [Fact]
        public void OnlyTheStepIntoDeathIsANewDeath()
        {
            // The results fit a rule where a death is new only when neither of the first two flags
            // is set and one of the last two is.
            Assert.True(DeathEdge.IsNewDeath(false, false, true, false));
            Assert.True(DeathEdge.IsNewDeath(false, false, false, true));
            Assert.False(DeathEdge.IsNewDeath(true, false, true, false));
            Assert.False(DeathEdge.IsNewDeath(true, false, true, true));
            Assert.False(DeathEdge.IsNewDeath(false, true, false, true));
        }

        [Fact]
        public void TheFeedShowsNewestFirstCappedByPlayersAndHidesOldLines()
        {
            var q = new FeedQueue();
            for (int i = 0; i < 6; i++) q.Add("l" + i, i);
            // Visible lists newest first; the six lines added at times 0 to 5 come back trimmed to
            // three, five or two by the arguments.
            Assert.Equal(new[] { "l5", "l4", "l3" }, q.Visible(5, 4).Select(v => v.Text));
            Assert.Equal(new[] { "l5", "l4", "l3", "l2", "l1" }, q.Visible(5, 5).Select(v => v.Text));
            Assert.Equal(new[] { "l5", "l4" }, q.Visible(9, 6).Select(v => v.Text));
        }
    }
}
