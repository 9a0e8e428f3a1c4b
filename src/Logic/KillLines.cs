/*
 * Chooses a flavour-text template for a death and returns it with its placeholders unfilled. Pick
 * classifies the death from the killer and victim ids, hashes the ids, death count and kind into a
 * seed, and uses that seed to choose one of six phrase pools and then an index within it. The
 * result's PhraseId is the pool offset plus that index. Passing the victim's previous PhraseId
 * back in makes Pick step past that phrase so the same line does not show twice in a row.
 */
using System;
using System.Collections.Generic;

namespace FriendsCardBar.Logic
{
    /// <summary>
    /// Scoreboard flavour lines for a death. Pure and deterministic: the pick is a hash
    /// of (victim, deaths, killer, kind), so it holds steady while the scoreboard is open.
    /// </summary>
    public static class KillLines
    {
        // Templates: {killer} {victim} {card}
        public static readonly string[] KillPhrases =
        {
            "{killer} sent {victim} to the shadow realm",
            "{victim} got cooked by {killer}",
            "{killer} deleted {victim}",
            "{victim} was no match for {killer}",
            "{killer} turned {victim} into a fine paste",
            "{victim} got absolutely diffed by {killer}",
            "{killer} sent {victim} back to the lobby (spiritually)",
            "{victim} caught {killer}'s hands",
            "{killer} put {victim} in the group chat obituary",
            "{victim} has been uninstalled by {killer}",
            "{killer} made {victim} touch grass. Permanently.",
            "{victim} got ratio'd by {killer}",
            "{killer} gave {victim} a free trip to the respawn screen",
            "{victim} forgot to block. {killer} did not forget to shoot.",
            "{killer} served {victim} a fresh plate of bullets",
            "{victim} was speedrun by {killer}",
            "{killer} hit {victim} with the skill issue",
            "{victim} got folded like a lawn chair by {killer}",
            "{killer} sent {victim} to Ohio",
            "{victim} learned what {killer}'s gun does",
            "{killer} unalived {victim} (respectfully)",
            "{victim} was too slow for {killer}",
            "{killer} turned {victim}'s health bar into a rumor",
            "{victim} got clipped by {killer}. Somebody save the replay.",
            "{killer} rolled {victim} like a 50/50 that only went one way",
            "{victim} blinked and {killer} was already done",
            "{killer} posted {victim}'s L in 4K",
            "{victim} tried their best. {killer} tried harder.",
        };

        /// <summary>
        /// Used only for murders whose killer has at least one non-blank card name and whose seed
        /// is divisible by 3; every template here needs {card}.
        /// </summary>
        public static readonly string[] KillCardPhrases =
        {
            "{killer}'s {card} turned {victim} into confetti",
            "{victim} found out what {card} does. Thanks, {killer}.",
            "{killer} picked {card} for exactly this moment, {victim}",
            "{card} strikes again: {killer} 1, {victim} 0",
            "{victim} got {card}'d by {killer}",
            "{killer}'s {card} sends its regards to {victim}",
            "{victim} should have read {killer}'s {card} card",
            "{killer} + {card} = {victim} on the floor",
            "Tonight's {card} victim: {victim}, courtesy of {killer}",
        };

        /// <summary>
        /// Used when killerId equals victimId; no {killer} placeholder, so nothing else needs
        /// filling.
        /// </summary>
        public static readonly string[] SelfPhrases =
        {
            "{victim} played themselves",
            "{victim} tripped over their own bullet",
            "{victim} found out their gun works on them too",
            "{victim} took the shortcut to the respawn screen",
            "{victim} has been eliminated by {victim}. Tragic.",
            "{victim} wanted to see what their own build feels like",
            "{victim} friendly-fired the friendliest target: themselves",
            "{victim} pulled a 200 IQ move. It was not 200 IQ.",
            "{victim} rage-quit their own health bar",
            "{victim} self-destructed with style",
            "{victim} bounced one too many times",
        };

        /// <summary>
        /// Used when killerId is null; templates reference only {victim}.
        /// </summary>
        public static readonly string[] NoKillerPhrases =
        {
            "{victim} fell off the map. Gravity: 1, {victim}: 0",
            "{victim} died of mysterious causes",
            "{victim} was taken out by the map itself",
            "{victim} walked into the void and the void said hi",
            "{victim} got bonked by the environment",
            "{victim} forgot that floors are optional here",
            "{victim} has left the chat",
            "{victim} was defeated by nothing in particular",
            "{victim} took a tour of the out-of-bounds",
            "{victim} lost a 1v1 against physics",
            "{victim} got cursed into oblivion",
        };

        // Bounce / block and sword deaths.
        public static readonly string[] BouncePhrases =
        {
            "{victim} got their own bullet sent back with a bow on it by {killer}",
            "{killer} hit block and {victim} hit the floor",
            "{victim} was returned to sender by {killer}",
            "{killer} said \"no thanks\" and {victim}'s bullet agreed",
            "{victim} got parried by {killer}. Skill issue.",
            "{killer} blocked, {victim} regretted",
            "{victim}'s bullet switched teams. {killer} says thanks.",
            "{killer} reflected on life. {victim} didn't get the chance.",
        };

        /// <summary>
        /// Used only for murders when how is exactly "sword"; case matters.
        /// </summary>
        public static readonly string[] SwordPhrases =
        {
            "{victim} got skewered by {killer}'s Excalibur. The sword of kings has spoken.",
            "{killer}'s flying swords made {victim} into a kebab",
            "{victim} was knighted by {killer}. Permanently.",
            "{killer} didn't even swing. The swords did it. RIP {victim}.",
            "{victim} pulled the sword out of the stone. Wrong end. Thanks {killer}.",
            "{killer}'s Excalibur collected {victim}'s head as a souvenir",
            "{victim} got shish-kebabbed by {killer}'s floating cutlery",
        };

        // Offsets keep phrase ids unique across pools.
        private const int KillOffset = 0, KillCardOffset = 1000, SelfOffset = 2000, NoKillerOffset = 3000;
        /// <summary>
        /// Pools start 1000 apart and each holds far fewer than 1000 phrases, so offset plus index
        /// identifies one phrase across all pools without overlap.
        /// </summary>
        private const int BounceOffset = 4000, SwordOffset = 5000;

        /// <summary>
        /// killerCards may be null. A previousPhraseForVictim outside every pool range, such as -1,
        /// disables the no-repeat step.
        /// </summary>
        public static KillLine Pick(
            int victimId,
            int victimDeaths,
            int? killerId,
            IReadOnlyList<string> killerCards,
            int previousPhraseForVictim,
            string how = null)
        {
            // A null killer wins over the id comparison, and equal ids make a self-kill, so a
            // self-kill tagged "bounce" still uses SelfPhrases.
            DeathKind kind = killerId == null ? DeathKind.NoKiller
                : killerId == victimId ? DeathKind.Self
                : DeathKind.Murder;

            // A missing killer is hashed as -1; victimDeaths changes between deaths, which gives
            // each new death its own seed.
            uint seed = StableHash.Of(victimId, victimDeaths, killerId ?? -1, (int)kind);
            // Cards are collected only for murders; null, empty and whitespace names are dropped
            // so a picked card is never blank.
            var cards = new List<string>();
            if (kind == DeathKind.Murder && killerCards != null)
                foreach (string c in killerCards)
                {
                    if (!string.IsNullOrWhiteSpace(c)) cards.Add(c);
                }
            string[] pool;
            int offset;
            string card = null;

            // Bounce / sword first: a murder with a `how` from damage attribution.
            if (kind == DeathKind.Murder && how == "bounce")
            {
                pool = BouncePhrases;
                offset = BounceOffset;
            }
            else if (kind == DeathKind.Murder && how == "sword")
            {
                pool = SwordPhrases;
                offset = SwordOffset;
            }
            else if (kind == DeathKind.Murder && cards.Count > 0 && seed % 3 == 0)
            {
                // Roughly a third of murders whose killer has cards mention one of them.
                pool = KillCardPhrases;
                offset = KillCardOffset;
                // Every seed reaching this branch is a multiple of 3, so seed % Count would always
                // give 0 for three cards; a second hash of the seed avoids that. For example, a
                // second hash of 10 with 3 cards gives index 1.
                card = cards[(int)(StableHash.Of((int)seed, 7) % (uint)cards.Count)];
            }
            else if (kind == DeathKind.Murder)
            {
                pool = KillPhrases;
                offset = KillOffset;
            }
            else if (kind == DeathKind.Self)
            {
                pool = SelfPhrases;
                offset = SelfOffset;
            }
            else
            {
                pool = NoKillerPhrases;
                offset = NoKillerOffset;
            }

            // Dividing by 3 keeps the index apart from the residue already used for the card
            // branch. For example, seed 30 with the 28 kill phrases gives idx 10; with the 9 card
            // phrases it gives 1.
            int idx = (int)((seed / 3) % (uint)pool.Length);
            // Don't repeat the phrase shown for this player's previous death.
            if (offset + idx == previousPhraseForVictim)
                idx = (idx + 1) % pool.Length;
            // If the previous PhraseId was 2005, a Self pick of idx 5 becomes 6 and PhraseId
            // becomes 2006; idx 10 of the 11 self phrases would wrap to 0. Phrase is the
            // pool-local index and Card stays null outside the card pool.
            return new KillLine
            {
                Kind = kind,
                Phrase = idx,
                PhraseId = offset + idx,
                Card = card,
                Template = pool[idx],
            };
        }
    }
}
