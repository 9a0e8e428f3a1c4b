/*
 * Patches the health handler and projectile hits with Harmony to credit each death to a killer and
 * turn it into a kill-feed line. BeforeDamage records, per victim, who gets credit for the latest
 * unblocked hit and how it was dealt. It uses blocks recorded by BeforeHit, and nearby swords for
 * damage that has no owner. The BeforeDie/AfterDie pair on both die RPCs spots the moment a player
 * newly dies and passes the victim and recorded hitter to OnDeath. OnDeath counts deaths, picks
 * and logs a line, adds a colored copy to the feed and tells the local bar who killed its player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using FriendsCardBar.Logic;

namespace FriendsCardBar.Game {
    // Turns deaths into kill-feed lines, and keeps track of who hurt whom last so
    // a death can be credited to a killer.
    internal static class DeathWatcher {
        /// <summary>
        /// Field reference to the handler's private data field, used by every patch here to reach
        /// the player, block and dead state.
        /// </summary>
        private static readonly AccessTools.FieldRef<HealthHandler, CharacterData> Data
            = AccessTools.FieldRefAccess<HealthHandler, CharacterData>("data");
        /// <summary>
        /// Keyed by victim playerID; cleared at every point start.
        /// </summary>
        private static readonly Dictionary<int, Player> lastHitter = new Dictionary<int, Player>();
        /// <summary>
        /// Death counts and last phrase ids are keyed by victim playerID and cleared only at game
        /// start.
        /// </summary>
        private static readonly Dictionary<int, int> deaths = new Dictionary<int, int>();
        private static readonly Dictionary<int, int> previousPhrase = new Dictionary<int, int>();
        // How each player was last hurt, for the kill lines that depend on it.
        private static readonly Dictionary<int, string> lastHowFor = new Dictionary<int, string>();
        // Who last blocked each player's bullet, and when, so a bullet that
        // bounces back can be credited to the blocker.
        private static readonly Dictionary<int, (Player who, float at)> blockedBy
            = new Dictionary<int, (Player, float)>();
        private static bool warned;
        /// <summary>
        /// Kind of object OwnerNear last credited; used only in log text.
        /// </summary>
        private static string lastFoundKind = "";
        // How the hit being recorded hurt the player, set by Attribute.
        private static string lastHow;

        public static void Install() {
            // Both die RPCs get the same prefix and postfix; Harmony hands the value the prefix
            // writes to __state on to the postfix of the same call.
            foreach (string method in new[] { "RPCA_Die", "RPCA_Die_Phoenix" }) {
                Plugin.Harmony.Patch(
                    original: AccessTools.Method(typeof(HealthHandler), method),
                    prefix: new HarmonyMethod(typeof(DeathWatcher), nameof(BeforeDie)),
                    postfix: new HarmonyMethod(typeof(DeathWatcher), nameof(AfterDie))
                );
            }
            // Every damage hit, to record who dealt it.
            Plugin.Harmony.Patch(
                original: AccessTools.Method(typeof(HealthHandler), nameof(HealthHandler.DoDamage)),
                prefix: new HarmonyMethod(typeof(DeathWatcher), nameof(BeforeDamage))
            );
            // Blocked projectile hits, for bounce-back credit.
            Plugin.Harmony.Patch(
                original: AccessTools.Method(typeof(ProjectileHit), nameof(ProjectileHit.RPCA_DoHit)),
                prefix: new HarmonyMethod(typeof(DeathWatcher), nameof(BeforeHit))
            );
            UnboundLib.GameModes.GameModeManager.AddHook(UnboundLib.GameModes.GameModeHooks.HookGameStart,
                _ => Reset(true));
            // A new point clears the hits; death counts and phrase rotation
            // last for the whole game.
            UnboundLib.GameModes.GameModeManager.AddHook(UnboundLib.GameModes.GameModeHooks.HookPointStart,
                _ => Reset(false));
            // Registers the dev "slay" command; a bad number makes int.Parse throw, which the
            // command poller catches and logs. A missing killer digit defaults to 0.
            DevCommands.Handlers["slay"] = a => Slay(int.Parse(a[0]), a.Length > 1 ? int.Parse(a[1]) : 0);
        }

        private static IEnumerator Reset(bool match) {
            lastHitter.Clear();
            blockedBy.Clear();
            lastHowFor.Clear();
            if (match) {
                deaths.Clear();
                previousPhrase.Clear();
            }
            // Iterator body: the clearing runs when the hook advances the returned enumerator,
            // which then ends at once.
            yield break;
        }

        // Remembers whether the player was already dead (1) and/or respawning
        // (2), or -1 when they are not playing.
        private static void BeforeDie(HealthHandler __instance, out int __state) {
            CharacterData d = Data(__instance);
            // Example: a playing, living, not-respawning player gives 0; a player who is dead and
            // respawning gives 3.
            __state = d == null || !d.isPlaying ? -1 : (d.dead ? 1 : 0) | (__instance.isRespawning ? 2 : 0);
        }

        // Records the credited hitter for every hit that is not blocked.
        private static void BeforeDamage(HealthHandler __instance, Vector2 damage, Vector2 position,
                Player damagingPlayer, bool ignoreBlock) {
            try {
                CharacterData d = Data(__instance);
                if (d?.player == null || damage == Vector2.zero || !d.isPlaying || d.dead
                    || (d.block != null && d.block.IsBlocking() && !ignoreBlock)) {
                    return;
                }
                // lastHow is static and shared, so it is cleared before Attribute runs; otherwise
                // an earlier "bounce" or "sword" would carry over to a plain hit.
                lastHow = null;
                lastHitter[d.player.playerID] = Attribute(d.player, damagingPlayer, position);
                lastHowFor[d.player.playerID] = lastHow;
            } catch { }
        }

        // Remembers who blocked a player's bullet.
        private static void BeforeHit(ProjectileHit __instance, int viewID, bool wasBlocked) {
            try {
                if (!wasBlocked || viewID == -1 || __instance.ownPlayer == null) {
                    return;
                }
                // The view id gives the blocking player's object; a player blocking their own
                // bullet is not recorded.
                Player killer = PhotonNetwork.GetPhotonView(viewID)?.GetComponent<Player>();
                if (killer != null && killer != __instance.ownPlayer) {
                    // Keyed by the bullet's owner and stamped with the time so Attribute can apply
                    // its window; a later block replaces the entry.
                    blockedBy[__instance.ownPlayer.playerID] = (killer, Time.time);
                }
            } catch { }
        }

        // A player hit by their own bullet shortly after it was blocked is
        // credited to the blocker; damage without a hitter goes to the owner
        // of a nearby sword, if any.
        private static Player Attribute(Player victim, Player hitter, Vector2 position) {
            if (hitter == victim
                && blockedBy.TryGetValue(victim.playerID, out (Player who, float at) record)
                && record.who != null && Time.time - record.at <= BounceBackWindow) {
                Note("p" + victim.playerID + "'s own bullet bounced back off p"
                    + record.who.playerID + "'s block: credit p" + record.who.playerID);
                lastHow = "bounce";
                return record.who;
            }
            // A null hitter with no sword in reach stays null, so the death goes uncredited.
            if (hitter == null) {
                Player owner = OwnerNear(position, victim);
                if (owner != null) {
                    Note("ownerless damage on p" + victim.playerID + " next to p" + owner.playerID
                        + "'s " + lastFoundKind + ": credit p" + owner.playerID);
                    lastHow = "sword";
                }
                return owner;
            }
            // Any other hit, including self-damage outside the window, keeps the reported hitter.
            return hitter;
        }

        private const float BounceBackWindow = 4f;
        private static float lastNote;
        private static void Note(string msg) {
            // Notes within half a second of the last logged one are dropped, not queued.
            if (Time.time - lastNote < 0.5f) {
                return;
            }
            lastNote = Time.time;
            Plugin.Log.LogInfo("[fcb] kill credit: " + msg);
        }

        private static Type swordSpawner;
        private static bool swordLookedUp;
        private static Player OwnerNear(Vector2 pos, Player victim) {
            Player owner = null;
            float best = 3f; // a sword's whole reach; past it, call no owner
            // Cards+ is optional, so its sword spawner is looked up by name.
            if (!swordLookedUp) {
                // The lookup is done once; if the type is absent, swordSpawner stays null and
                // every later call skips the search.
                swordLookedUp = true;
                swordSpawner = AccessTools.TypeByName("CardsPlusPlugin.Cards.SwordSpawner");
            }
            if (swordSpawner != null) {
                // Scans every spawner in the scene except the victim's own and reads its sword
                // list by reflection; the closest sword under 3 units wins. For example, swords at
                // 2.5 and 1.2 credit the owner of the 1.2 one, while a lone sword at 3.0 credits
                // nobody.
                foreach (UnityEngine.Object so in UnityEngine.Object.FindObjectsOfType(swordSpawner)) {
                    Player who = (so as Component)?.GetComponentInParent<Player>();
                    if (who == null || who == victim) continue;
                    System.Collections.IEnumerable swords = Traverse.Create(so).Field("swords")
                        .GetValue<System.Collections.IEnumerable>();
                    if (swords == null) continue;
                    foreach (object entry in swords) {
                        GameObject sword = Traverse.Create(entry).Field("sword").GetValue<GameObject>();
                        if (sword == null) continue;
                        float d = Vector2.Distance(sword.transform.position, pos);
                        if (d < best) {
                            best = d;
                            owner = who;
                            lastFoundKind = "sword";
                        }
                    }
                }
            }
            return owner;
        }

        private static void AfterDie(HealthHandler __instance, int __state) {
            // -1 from BeforeDie means the player was not playing, so no kill is reported.
            if (__state < 0) return;
            CharacterData d = Data(__instance);
            // Only the transition into death makes a kill.
            if (d == null || !DeathEdge.IsNewDeath((__state & 1) != 0, (__state & 2) != 0, d.dead,
                    __instance.isRespawning)) {
                return;
            }
            try {
                Player victim = d.player;
                if (victim == null) {
                    return;
                }
                // No recorded hit leaves hitter null, so the death is reported without a killer.
                lastHitter.TryGetValue(victim.playerID, out Player hitter);
                if (hitter != null && !BarView.Players().Contains(hitter)) {
                    hitter = null; // a stale playerID on someone else is worse than no credit
                }
                OnDeath(victim, hitter);
            } catch (Exception e) {
                // Only the first failure is logged; Reset does not clear warned.
                if (!warned) {
                    warned = true;
                    Plugin.Log.LogWarning("[fcb] kill feed failed: " + e);
                }
            }
        }

        private static void OnDeath(Player victim, Player killer) {
            int v = victim.playerID;
            // Starts at 1 for a first death and goes up by one per death until the next game
            // start.
            deaths[v] = deaths.TryGetValue(v, out int n) ? n + 1 : 1;
            // -1 is passed when this victim has had no line yet this game.
            if (!previousPhrase.TryGetValue(v, out int last)) last = -1;

            // Null card entries are skipped; with no killer the card list is empty.
            List<string> killerCards = killer == null
                ? new List<string>()
                : killer.data.currentCards.Where(c => c != null).Select(c => c.cardName).ToList();
            lastHowFor.TryGetValue(v, out string howKilled);

            // How the kill happened is passed only for a kill by another player; for a self-kill
            // or no killer, null goes in its place.
            KillLine line = KillLines.Pick(v, deaths[v], killer?.playerID, killerCards, last, killer != null && killer != victim ? howKilled : null);
            // Stored so that this victim's next death passes this phrase id as the previous one.
            previousPhrase[v] = line.PhraseId;

            string text = line.Format(BarView.NameOf(victim), killer != null ? BarView.NameOf(killer) : null);
            Plugin.Log.LogInfo("[fcb] kill: victim=" + v + " death=" + deaths[v]
                + " killer=" + (killer != null ? killer.playerID.ToString() : "-")
                + " line=" + line.PhraseId + ": " + text);
            if (Plugin.FeedEnabled && FeedView.Instance != null) {
                FeedView.Instance.Add(Colored(line, victim, killer));
            }
            // Runs only on the victim's own client; KillerOfMe becomes -1 for a self-kill or an
            // uncredited death.
            if (victim.data.view.IsMine && BarView.Instance != null) {
                BarView.Instance.KillerOfMe = killer != null && killer != victim ? killer.playerID : -1;
            }
        }

        private static string Colored(KillLine line, Player victim, Player killer) {
            string Name(Player p) {
                return "<color=#" + BarView.Hex(BarView.ColorOf(p)) + "><b>"
                    + BarView.Esc(BarView.NameOf(p)) + "</b></color>";
            }
            // The feed copy fills the template with escaped, bold, player-colored names; a missing
            // card or killer shows as "?".
            return line.Template
                .Replace("{card}", "<b>" + BarView.Esc(line.Card ?? "?") + "</b>")
                .Replace("{victim}", Name(victim))
                .Replace("{killer}", killer != null ? Name(killer) : "?");
        }

        private static void Slay(int victimDigit, int killerDigit) {
            List<Player> players = BarView.Players();
            int? victimStrip = Keys.StripForDigit(victimDigit);
            int? killerStrip = Keys.StripForDigit(killerDigit);
            // Digits map to strip positions through Keys; an unmapped digit or one past the player
            // list cancels the command for the victim, but for the killer it only gives null.
            if (victimStrip == null || victimStrip.Value >= players.Count) return;
            Player killer = killerStrip != null && killerStrip.Value < players.Count ? players[killerStrip.Value] : null;
            Player victim = players[victimStrip.Value];
            // Deals a very large upward damage to the victim, passing the chosen killer (or null)
            // along with it.
            victim.data.healthHandler.CallTakeDamage(Vector2.up * 100000f, victim.transform.position, null, killer, true);
        }
    }
}
