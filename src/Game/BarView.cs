/*
 * Draws a screen-space overlay in the top-right corner with one strip per player, local human
 * first, showing name and card count. Below the strips it lays out side-by-side deck panels that
 * list either each card copy or stat rows, plus an info box for hovered entries. Update polls keys
 * every frame, and four times a second it builds a text signature of everything the bar shows; it
 * tears down and rebuilds all UI only when that signature changes. Game-mode hooks reset per-game
 * and per-point state and hand the starting decks to PickRounds at the first pick, so later card
 * copies can be tagged with their pick round. Developer command handlers registered in Awake drive
 * the same paths for testing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using FriendsCardBar.Logic;
using HarmonyLib;
using InControl;
using Photon.Pun;
using Photon.Realtime;
using UnboundLib;
using UnboundLib.Extensions;
using UnboundLib.GameModes;
using UnboundLib.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace FriendsCardBar.Game
{
    /// <summary>
    /// All layout is in reference units under Content, which is scaled by Plugin.Size times fit.
    /// </summary>
    internal sealed class BarView : MonoBehaviour
    {
        /// <summary>
        /// Assigned only by Create; other code reaches the bar through this field.
        /// </summary>
        internal static BarView Instance;

        /// <summary>
        /// Returns early once an instance exists and the object survives scene loads, so Awake,
        /// along with its hook and command registration, runs once.
        /// </summary>
        internal static void Create()
        {
            if (Instance != null) return;
            var go = new GameObject("FriendsCardBar");
            UnityEngine.Object.DontDestroyOnLoad(go);
            Instance = go.AddComponent<BarView>();
        }

        private Canvas canvas;
        private RectTransform strips, decks, info;
        private TMPro.TextMeshProUGUI infoText;
        /// <summary>
        /// Open holds which player decks are open, their order and their Cards/Stats mode. Rounds
        /// records the pick round in which each card copy appeared.
        /// </summary>
        internal readonly OpenDecks Open = new OpenDecks();
        internal readonly PickRounds Rounds = new PickRounds();
        /// <summary>
        /// Player id of whoever last killed the local player; -1 means none. It is reset at game
        /// and point start, and Rebuild labels the matching strip.
        /// </summary>
        internal int KillerOfMe = -1;
        internal RectTransform Content { get; private set; }
        internal TMPro.TMP_FontAsset Font { get; private set; }
        /// <summary>
        /// Vertical offset, in content units, just below the strips and hint line, set on each
        /// Rebuild; the feed area starts there.
        /// </summary>
        internal float FeedTop { get; private set; }

        /// <summary>
        /// Unscaled time of the next signature check. Setting it to 0 makes the next Update check
        /// at once.
        /// </summary>
        private float nextCheck;
        /// <summary>
        /// Setting this to "" forces a full rebuild at the next check, because no real signature is
        /// empty.
        /// </summary>
        private string lastSignature = "";
        /// <summary>
        /// Number of pick phases seen this game; 0 before the first pick.
        /// </summary>
        private int round;
        /// <summary>
        /// True from game start until the first pick hook records the starting decks.
        /// </summary>
        private bool snapshotPending;
        /// <summary>
        /// Makes only the first Update failure get logged.
        /// </summary>
        private bool warned;
        private static MethodInfo botName;
        /// <summary>
        /// Set after the first lookup, so the reflective search runs once even when the bot-name
        /// type is absent and botName stays null.
        /// </summary>
        private static bool botNameLooked;
        /// <summary>
        /// EnsureFont swaps this for a dagger or for nothing when the font lacks the skull glyph.
        /// </summary>
        private string killMark = "☠";

        private static readonly Color Muted  = new Color(0.44f, 0.53f, 0.59f);
        private static readonly Color Body   = new Color(0.90f, 0.93f, 0.95f);
        private static readonly Color StripBg = new Color(0f, 0f, 0f, 0.45f);
        private static readonly Color PanelBg = new Color(0f, 0f, 0f, 0.72f);
        private static readonly Color InfoBg  = new Color(0.02f, 0.05f, 0.07f, 0.90f);

        /// <summary>
        /// Sizes in 1920x1080 reference pixels, matching the CanvasScaler set up in Awake.
        /// </summary>
        private const float Margin = 12f, StripH = 24f, StripW = 460f, RowH = 20f, ColW = 200f, HeaderH = 24f, Gap = 8f, InfoW = 280f;
        private const int StripFont = 17, RowFont = 15, InfoFont = 15;
        /// <summary>
        /// Stat rows are recomputed at most once a second. statsSig is appended to the signature so
        /// that changed stat values also trigger a rebuild.
        /// </summary>
        private float nextStats;
        private readonly Dictionary<int, List<StatRow>> statRows = new Dictionary<int, List<StatRow>>();
        private string statsSig = "";

        private void Awake()
        {
            canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A sorting order of 30 puts the bar above overlay canvases with a lower order.
            canvas.sortingOrder = 30;
            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // Matching fully on height fixes the reference height at 1080 while the width follows
            // the aspect ratio; Rebuild relies on this to compute screenW.
            scaler.matchWidthOrHeight = 1f;
            gameObject.AddComponent<GraphicRaycaster>();

            Content = NewRect("content", transform);
            // Content is a zero-size rect pinned to the top-right corner, so children placed with
            // negative x extend leftward from the screen edge.
            Content.pivot = Content.anchorMin = Content.anchorMax = new Vector2(1f, 1f);
            Content.anchoredPosition = new Vector2(-Margin, -Margin);
            Content.sizeDelta = Vector2.zero;

            strips = NewRect("strips", Content);
            decks = NewRect("decks", Content);
            info = NewRect("info", Content);
            var infoBg = info.gameObject.AddComponent<Image>();
            infoBg.color = InfoBg;
            infoBg.raycastTarget = false;
            infoText = NewText("text", info, InfoFont, TMPro.TextAlignmentOptions.TopLeft);
            infoText.rectTransform.anchorMin = Vector2.zero;
            infoText.rectTransform.anchorMax = Vector2.one;
            infoText.rectTransform.offsetMin = new Vector2(10f, 8f);
            infoText.rectTransform.offsetMax = new Vector2(-10f, -8f);
            // Stays hidden until ShowText places and enables it.
            info.gameObject.SetActive(false);

            // Any settings change clears the signature so the next check rebuilds.
            Plugin.SettingsChanged += () => lastSignature = "";

            GameModeManager.AddHook(GameModeHooks.HookGameStart, OnGameStart);
            GameModeManager.AddHook(GameModeHooks.HookPickStart, OnPickStart);
            GameModeManager.AddHook(GameModeHooks.HookPointStart, OnPointStart);

            // Arguments go through int.Parse, so a missing or non-numeric argument throws inside
            // the handler. "open" presses a digit unconditionally, while "key" behaves like a real
            // key and is ignored while chat is open.
            DevCommands.Handlers["open"] = a => Digit(int.Parse(a[0]));
            DevCommands.Handlers["key"] = a =>
            {
                if (InputReader.ChatOpen) Plugin.Log.LogInfo("[fcb] key ignored: chat open");
                else Digit(int.Parse(a[0]));
            };
            DevCommands.Handlers["fakechat"] = a => InputReader.FakeChat = a.Length > 0 && a[0] == "on";
            DevCommands.Handlers["quick"] = a => InputReader.FakeQuick = a.Length > 0 && a[0] == "on";
            DevCommands.Handlers["info"] = a => DevInfo(int.Parse(a[0]), int.Parse(a[1]));
            DevCommands.Handlers["dump"] = a => Dump();
            DevCommands.Handlers["statinfo"] = a => DevStatInfo(int.Parse(a[0]), int.Parse(a[1]));
            // Runs the named game-mode hook as a coroutine on this object.
            DevCommands.Handlers["hook"] = a => StartCoroutine(GameModeManager.TriggerHook(a[0]));
            DevCommands.Handlers["effectsof"] = a =>
            {
                var ps = Players();
                var d = Keys.StripForDigit(int.Parse(a[0]));
                // StripForDigit yields a nullable strip index; a null index, or one past the last
                // player, is ignored.
                if (d == null || d.Value >= ps.Count) return;
                // Logs only components whose type namespace starts with the given prefix.
                Plugin.Log.LogInfo("[fcb] components on " + NameOf(ps[d.Value]) + ": " + string.Join(", ", ps[d.Value].GetComponents<MonoBehaviour>().Where(m => m != null && m.GetType().Namespace != null && m.GetType().Namespace.StartsWith("PotatoCards")).Select(m => m.GetType().Name)));
            };
            DevCommands.Handlers["autodelete"] = a => StartCoroutine(AutoDelete());
            DevCommands.Handlers["givemany"] = a => GiveMany(int.Parse(a[0]), int.Parse(a[1]));
        }

        private IEnumerator OnGameStart(IGameModeHandler gm)
        {
            // Starts a new game: pick count back to 0, starting decks to be captured at the first
            // pick, no killer, forced rebuild.
            round = 0;
            snapshotPending = true;
            KillerOfMe = -1;
            lastSignature = "";
            yield break;
        }

        private IEnumerator OnPickStart(IGameModeHandler gm)
        {
            if (snapshotPending)
            {
                snapshotPending = false;
                // Hands every player's current card names to Rounds before round is incremented,
                // so cards held before the first pick are recorded as the starting state.
                Rounds.StartGame(Players().ToDictionary(p => p.playerID, p => (IReadOnlyList<string>)Names(p)));
            }
            // The first pick phase therefore runs with round 1, and Update passes this value to
            // Rounds.Update when decks change.
            round++;
            yield break;
        }

        private IEnumerator OnPointStart(IGameModeHandler gm)
        {
            // A new point clears the "killed you" label and forces a rebuild.
            KillerOfMe = -1;
            lastSignature = "";
            yield break;
        }

        /// <summary>
        /// Strip order: players sorted by playerID with the local human moved to index 0, so key
        /// [1] always means "you" when one exists. Example: ids 0, 1, 2 with local player 1 give
        /// [1, 0, 2].
        /// </summary>
        internal static List<Player> Players()
        {
            if (PlayerManager.instance == null) return new List<Player>();
            var all = PlayerManager.instance.players.Where(p => p != null).OrderBy(p => p.playerID).ToList();
            var me = all.FirstOrDefault(IsLocalHuman);
            if (me != null) { all.Remove(me); all.Insert(0, me); }
            return all;
        }

        /// <summary>
        /// Card Deletion's current player, but only if that player is the local human; otherwise
        /// -1. Delete hints and deletable rows therefore appear only on the machine that owns the
        /// pick.
        /// </summary>
        internal static int MyDeletablePlayer
        {
            get
            {
                var pid = CardDeletionBridge.DeletablePlayer;
                if (pid < 0) return -1;
                var p = PlayerManager.instance?.players.FirstOrDefault(x => x != null && x.playerID == pid);
                return p != null && IsLocalHuman(p) ? pid : -1;
            }
        }

        private static bool InFight() => GameManager.instance != null && GameManager.instance.battleOngoing;

        private static bool IsLocalHuman(Player p)
        {
            // Owned view and input not controlled elsewhere; any exception, such as missing data,
            // counts as not local.
            try { return p.data.view.IsMine && !p.data.input.controlledElseWhere; }
            catch { return false; }
        }

        /// <summary>
        /// Card names in held order with nulls skipped and duplicates kept; an empty list when data
        /// or cards are missing.
        /// </summary>
        internal static List<string> Names(Player p)
        {
            if (p.data?.currentCards != null)
                return p.data.currentCards.Where(c => c != null).Select(c => c.cardName).ToList();
            return new List<string>();
        }

        internal static Color ColorOf(Player p)
        {
            // Falls back to white if the skin lookup throws.
            try { return PlayerSkinBank.GetPlayerSkinColors(p.colorID()).color; }
            catch { return Color.white; }
        }

        /// <summary>
        /// Name sources in order: the optional reflected bot-name method, then the Photon nickname,
        /// then "Player n" with a 1-based id (playerID 2 gives "Player 3"). Exceptions at each step
        /// fall through to the next.
        /// </summary>
        internal static string NameOf(Player p)
        {
            try
            {
                if (!botNameLooked)
                {
                    botNameLooked = true;
                    botName = AccessTools.Method(AccessTools.TypeByName("FriendsFixes.BotNames"), "NameFor");
                }
                if (botName != null && botName.Invoke(null, new object[] { p }) is string n && n.Length > 0) return n;
            }
            catch { }
            try { var n = p.data.view.Owner?.NickName; if (!string.IsNullOrEmpty(n)) return n; } catch { }
            return "Player " + (p.playerID + 1);
        }

        /// <summary>
        /// Swaps angle brackets for look-alikes so names cannot open TextMeshPro rich-text tags;
        /// null becomes "".
        /// </summary>
        internal static string Esc(string s) => (s ?? "").Replace("<", "‹").Replace(">", "›");
        internal static string Hex(Color c) => ColorUtility.ToHtmlStringRGB(c);
        internal float Fit => fit;
        /// <summary>
        /// fit is the shrink factor from the last Rebuild. available is the deck-area width in
        /// content units at the final scale, used to place the info box; both keep these starting
        /// values until the first rebuild.
        /// </summary>
        private float available = 1900f, fit = 1f;

        private void Update()
        {
            try
            {
                var players = Players();
                bool show = Plugin.BarEnabled && players.Count > 0;
                // Hidden when disabled or when there are no players; the early return also skips
                // key polling.
                Content.gameObject.SetActive(show);
                if (!show) return;
                // The scale is applied every frame so Size changes show at once, using the fit
                // from the last rebuild.
                Content.localScale = Vector3.one * (Plugin.Size * fit);

                InputReader.Poll(Digit);
                QuickStats(players);
                // The throttled part runs four times a second.
                if (Time.unscaledTime >= nextCheck)
                {
                    nextCheck = Time.unscaledTime + 0.25f;
                    // Drops open-deck entries for players who are no longer present.
                    Open.Retain(players.Select(p => p.playerID).ToList());
                    RefreshStats(players);
                    var sig = Signature(players) + statsSig;
                    // Only on change are new card copies tagged with the current round and the
                    // whole bar rebuilt. Otherwise a live info box is regenerated so its text
                    // stays current without a rebuild.
                    if (sig != lastSignature) { lastSignature = sig; foreach (var p in players) Rounds.Update(p.playerID, Names(p), round); Rebuild(players); }
                    else if (liveInfo != null) ShowText(liveInfo());
                }
            }
            catch (Exception e)
            {
                // Exceptions are swallowed and only the first is logged; the bar keeps retrying
                // every frame.
                if (!warned) { warned = true; Plugin.Log.LogWarning("[fcb] card bar failed: " + e); }
            }
        }

        private void RefreshStats(List<Player> players)
        {
            // Runs at most once a second unless a caller zeroes nextStats.
            if (Time.unscaledTime < nextStats) return;
            nextStats = Time.unscaledTime + 1f;
            var sig = new System.Text.StringBuilder();
            // The cache is rebuilt from scratch, so decks not in Stats mode lose their rows and
            // CurrentValue returns null for them.
            statRows.Clear();
            foreach (var id in Open.Order.Where(id2 => Open.ModeOf(id2) == DeckMode.Stats))
            {
                var p = players.FirstOrDefault(x => x.playerID == id);
                if (p == null) continue;
                var snap = Snapshotter.Take(p, Snapshotter.GunOf(p));
                // The first snapshot of a player in this ledger becomes the starting baseline for
                // that player.
                if (!StatTracker.Ledger.HasStart(p.playerID)) StatTracker.Ledger.SeeStart(p.playerID, snap);
                var rows = StatsView.Rows(p, snap);
                statRows[id] = rows;
                // Each deck contributes "id{rows signature}" in open order, so reordering or a
                // changed value alters statsSig.
                sig.Append(id).Append('{').Append(StatsView.Signature(rows)).Append('}');
            }
            statsSig = sig.ToString();
        }

        /// <summary>
        /// Joins every input the layout depends on: fight state, size, resolution, killer,
        /// deletable player, open decks with modes, then per player the id, name, card count and
        /// each card name. Example player part: "2:Player 3:2:Card A;Card B;|".
        /// </summary>
        private string Signature(List<Player> players)
        {
            var s = new System.Text.StringBuilder();
            s.Append(InFight()).Append('|').Append(Plugin.Size).Append('|').Append(Screen.width).Append('x').Append(Screen.height).Append('|').Append(KillerOfMe).Append('|').Append(MyDeletablePlayer)
                .Append('|').Append(string.Join(",", Open.Order.Select(id => id + Open.ModeOf(id).ToString()))).Append('|');
            foreach (var p in players)
            {
                var cards = Names(p);
                s.Append(p.playerID).Append(':').Append(NameOf(p)).Append(':').Append(cards.Count).Append(':');
                foreach (var c in cards) s.Append(c).Append(';');
                s.Append('|');
            }
            return s.ToString();
        }

        private bool quickOn, quickWasOpen;
        private DeckMode quickWasMode;

        private void QuickStats(List<Player> players)
        {
            bool held = InputReader.QuickHeld;
            // Edge-triggered: acts only when the held state flips, and does nothing with no
            // players.
            if (held == quickOn || players.Count == 0) return;
            // Always acts on strip 1, the local player when there is one.
            int id = players[0].playerID;
            if (held)
            {
                // On press, remembers whether the deck was open and in which mode, opens it if
                // needed and switches to Stats.
                quickWasOpen = Open.IsOpen(id);
                quickWasMode = Open.ModeOf(id);
                if (!quickWasOpen) Open.Toggle(id);
                Open.SetMode(id, DeckMode.Stats);
            }
            else if (Open.IsOpen(id))
            {
                // On release, closes the deck if the press opened it, otherwise restores the old
                // mode. If the deck was closed while held, nothing is restored.
                if (!quickWasOpen) Open.Toggle(id); else Open.SetMode(id, quickWasMode);
            }
            quickOn = held;
            // Zeroing both timers makes the next Update refresh stats and recheck the signature
            // immediately.
            nextCheck = 0f;
            nextStats = 0f;
        }

        internal void Digit(int d)
        {
            var players = Players();
            // 0 cycles every deck at once; other digits cycle the deck of the strip the digit maps
            // to, if that strip exists.
            if (d == 0) Open.CycleAll(players.Select(p => p.playerID).ToList());
            else { var key = Keys.StripForDigit(d); if (key != null && key.Value < players.Count) Open.Cycle(players[key.Value].playerID); }
            nextStats = 0f;
            nextCheck = 0f;
        }

        private void Rebuild(List<Player> players)
        {
            EnsureFont();
            // Destroy is deferred to the end of the frame, so old objects linger briefly beside
            // the new ones.
            Clear(strips);
            Clear(decks);

            // Measure names first, then size the strips to fit the widest.
            float nameW = 60f;
            // Name labels are created first so their preferred widths can be measured before the
            // strip boxes are sized.
            var labels = new List<TMPro.TextMeshProUGUI>();
            for (int i = 0; i < players.Count; i++)
            {
                var t = NewText("name" + i, strips, StripFont, TMPro.TextAlignmentOptions.Left);
                Place(t.rectTransform, 0f, -i * StripH, 224f, StripH);
                t.enableWordWrapping = false;
                t.overflowMode = TMPro.TextOverflowModes.Overflow;
                t.text = "<color=#" + Hex(ColorOf(players[i])) + "><b>" + Esc(NameOf(players[i])) + "</b></color>";
                t.ForceMeshUpdate();
                // Each name counts for at most 220 units and the column is never narrower than 60.
                nameW = Mathf.Max(nameW, Mathf.Min(220f, t.preferredWidth));
                labels.Add(t);
            }

            // Box width is the key column (10 padding plus 26), the name column, a gap, the
            // 38-unit count and 10 padding; nameW 100 gives 36 + 100 + 8 + 38 + 10 = 192.
            float boxW = 36f + nameW + Gap + 38f + 10f;

            for (int i = 0; i < players.Count; i++)
            {
                var p = players[i];
                float rowY = -i * StripH;

                var bg = NewRect("back" + i, strips);
                // Moving the background first puts it behind the name label created earlier.
                bg.SetAsFirstSibling();
                Place(bg, -boxW, rowY - 1f, boxW, StripH - 2f);
                var bgImg = bg.gameObject.AddComponent<Image>();
                bgImg.color = StripBg;
                // Raycasts stay on here so StripClick receives clicks on the strip.
                bgImg.raycastTarget = true;
                var click = bg.gameObject.AddComponent<StripClick>();
                click.PlayerId = p.playerID;

                var key = NewText("key" + i, strips, StripFont - 2, TMPro.TextAlignmentOptions.Center);
                Place(key.rectTransform, -boxW + 10f, rowY, 26f, StripH);
                // Only the first nine strips get a digit, matching the keys 1 to 9.
                key.text = "<color=#" + Hex(Muted) + ">" + (i < 9 ? (i + 1).ToString() : "") + "</color>";

                Place(labels[i].rectTransform, -boxW + 10f + 26f, rowY, nameW + 4f, StripH);
                labels[i].ForceMeshUpdate();

                var count = NewText("count" + i, strips, StripFont, TMPro.TextAlignmentOptions.Right);
                // The count sits at a fixed spot from -48 to -10 along the right edge, whatever
                // the name width.
                Place(count.rectTransform, -48f, rowY, 38f, StripH);
                count.text = Names(p).Count.ToString();

                if (p.playerID == KillerOfMe)
                {
                    var killed = NewText("killer" + i, strips, RowFont - 2, TMPro.TextAlignmentOptions.Right);
                    // The killer label goes to the left of the strip box, outside it.
                    Place(killed.rectTransform, -boxW - 160f, rowY, 154f, StripH);
                    killed.enableWordWrapping = false;
                    killed.text = "<color=#FF6B6B>" + (killMark != "" ? killMark + " " : "") + "killed you</color>";
                }
            }
            float depth = players.Count * StripH;

            // Hint priority: a delete hint during the local player's deletion pick, else the key
            // legend outside fights; in a fight with no pick, no hint line.
            string hint = null;
            var mine = MyDeletablePlayer;
            // If the local deck is already open in Cards mode the hint drops the [1] step.
            if (mine >= 0)
                hint = Open.IsOpen(mine) && Open.ModeOf(mine) == DeckMode.Cards
                    ? "<color=#FF9F6B>your pick: click a card to delete it</color>"
                    : "<color=#FF9F6B>your pick: [1] then click a card to delete it</color>";
            else if (!InFight())
                hint = "<color=#" + Hex(Muted) + ">[1] you   [2–9] others   [0] all   [`] stats</color>";
            if (hint != null)
            {
                var keys = NewText("keys", strips, StripFont - 5, TMPro.TextAlignmentOptions.Right);
                Place(keys.rectTransform, -boxW - ColW, -depth - 1f, boxW + ColW - 4f, 16f);
                keys.enableWordWrapping = false;
                keys.text = Glyphs(hint);
                // The hint line adds 18 units below the strips.
                depth += StripH - 6f;
            }

            FeedTop = depth + Gap;

            // Reserves 3 feed rows for up to four players and 5 beyond, at 20 units each plus 8;
            // for example 4 players give 68. Nothing is reserved when the feed is off.
            float feedH = Plugin.FeedEnabled ? (players.Count <= 4 ? 3 : 5) * RowH + 8f : 0f;
            float deckTop = FeedTop + feedH;

            // Lay the decks out as one row so they always fit the screen. If the
            // row is too wide to show at full size, shrink all of them together;
            // the "Size" setting still sets how big they are at most.
            float right = 0f;
            // Decks are placed right to left: each BuildDeck starts at the current right offset
            // and returns its width, which is added along with a gap. Ids whose player is gone are
            // skipped.
            foreach (var id in Open.Order)
            {
                var p = players.FirstOrDefault(x => x.playerID == id);
                if (p != null) right += BuildDeck(p, right, deckTop) + Gap;
            }

            // Screen width in reference units, since the height is fixed at 1080; a 2560x1080
            // screen gives 2560. Max(1, …) guards a zero height.
            float screenW = 1080f * Screen.width / Mathf.Max(1, Screen.height);
            fit = DeckLayout.ScaleToFit(right, (screenW - Margin * 2f) / Plugin.Size);
            // Example: screenW 1920, Size 1 and fit 1 leave 1896 units of width.
            available = (screenW - Margin * 2f) / (Plugin.Size * fit);

            // The info box is positioned from the deck row just built, and any box left from
            // before the rebuild is closed.
            infoRight = right;
            infoTop = deckTop;
            HideInfo();
        }

        private void BuildTabs(RectTransform panel, int playerId, float w, DeckMode current)
        {
            // Two 50-wide tabs in the header's right corner: Cards at w-106 and Stats at w-56.
            var tabs = new[] { (DeckMode.Cards, "Cards", w - 106f), (DeckMode.Stats, "Stats", w - 56f) };
            foreach (var (mode, label, x) in tabs)
            {
                var tab = NewText("tab" + label, panel, 14, TMPro.TextAlignmentOptions.Center);
                Place(tab.rectTransform, x, -4f, 50f, RowH);
                // The current tab is bold white and underlined; both tabs take clicks, and
                // TabClick carries the player id and the target mode.
                tab.text = mode == current ? "<b><color=#FFFFFF>" + label + "</color></b>" : "<color=#" + Hex(Muted) + ">" + label + "</color>";
                tab.raycastTarget = true;
                var click = tab.gameObject.AddComponent<TabClick>();
                click.PlayerId = playerId;
                click.Mode = mode;
                if (mode == current)
                {
                    var line = NewRect("underline", tab.transform);
                    Place(line, 8f, -18f, 34f, 2f);
                    var li = line.gameObject.AddComponent<Image>();
                    li.color = Body;
                    li.raycastTarget = false;
                }
            }
        }

        private void KeyHint(RectTransform panel, Player p, float w, float h, DeckMode mode)
        {
            var order = Players();
            // The digit comes from the player's position in the strip order, so it matches the
            // strip key; no digit is shown past the ninth strip.
            int n = order.IndexOf(p);
            string digit = n >= 0 && n < 9 ? (n + 1).ToString() : "";
            var t = NewText("keyhint", panel, 11, TMPro.TextAlignmentOptions.Right);
            Place(t.rectTransform, Margin / 2f, -h + 16f, w - Margin, 13f);
            var next = OpenDecks.NextAction(true, mode);
            t.text = "<color=#" + Hex(Muted) + ">" + (digit != "" ? "[" + digit + "] " + next + " · " : "") + "[0] close all</color>";
        }

        private float BuildStats(Player p, float right, float top)
        {
            // Uses the cached rows when present; otherwise it takes a fresh snapshot, as when the
            // mode switched before RefreshStats ran.
            if (!statRows.TryGetValue(p.playerID, out var rows)) rows = StatsView.Rows(p, Snapshotter.Take(p, Snapshotter.GunOf(p)));
            int cols = Math.Max(1, DeckLayout.Columns(rows.Count));
            int lines = Math.Min(rows.Count, DeckLayout.RowsPerColumn);
            // At least 230 wide; height comes from the rows in the first column, which is always
            // the tallest.
            float w = Math.Max(cols * StatColW + Margin, 230f);
            float h = HeaderH + lines * RowH + 24f;

            var panel = NewRect("deck" + p.playerID, decks);
            Place(panel, -right - w, -top, w, h);
            var bg = panel.gameObject.AddComponent<Image>();
            bg.color = PanelBg;
            bg.raycastTarget = false;
            var accent = NewRect("accent", panel);
            Place(accent, 0f, 0f, w, 3f);
            var accentImg = accent.gameObject.AddComponent<Image>();
            accentImg.color = ColorOf(p);
            accentImg.raycastTarget = false;

            var head = NewText("head", panel, RowFont, TMPro.TextAlignmentOptions.Left);
            Place(head.rectTransform, Margin / 2f + 2f, -4f, w - 120f, HeaderH);
            head.text = "<color=#" + Hex(ColorOf(p)) + "><b>" + Esc(NameOf(p)) + "</b></color>";

            BuildTabs(panel, p.playerID, w, DeckMode.Stats);
            KeyHint(panel, p, w, h, DeckMode.Stats);

            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                int c = i / DeckLayout.RowsPerColumn;
                int l = i % DeckLayout.RowsPerColumn;
                var line = NewRect("stat" + i, panel);
                Place(line, Margin / 2f + c * StatColW, -HeaderH - l * RowH, StatColW - 8f, RowH);

                // Header rows are plain captions; only stat rows get hover handling.
                if (row.Header != null)
                {
                    var h2 = NewText("h", line, RowFont - 3, TMPro.TextAlignmentOptions.BottomLeft);
                    Place(h2.rectTransform, 2f, 0f, StatColW - 12f, RowH);
                    h2.text = "<color=#" + Hex(Muted) + "><b>" + row.Header + "</b></color>";
                }
                else
                {
                    var highlight = line.gameObject.AddComponent<Image>();
                    // A fully transparent image that StatHover can tint and that gives the row a
                    // hit area.
                    highlight.color = new Color(1f, 1f, 1f, 0f);
                    var name = NewText("name", line, RowFont, TMPro.TextAlignmentOptions.Left);
                    Place(name.rectTransform, 4f, 0f, 160f, RowH);
                    name.enableWordWrapping = false;
                    name.overflowMode = TMPro.TextOverflowModes.Overflow;
                    var value = NewText("value", line, RowFont, TMPro.TextAlignmentOptions.Right);
                    Place(value.rectTransform, 154f, 0f, 84f, RowH);
                    // Changed stats are drawn brighter and bold; unchanged ones are muted.
                    var emphasis = row.Changed ? Hex(Color.white) : Hex(Muted);
                    name.text = "<color=#" + (row.Changed ? Hex(Body) : Hex(Muted)) + ">" + Esc(row.Info.Name) + "</color>";
                    value.text = "<color=#" + emphasis + ">" + (row.Changed ? "<b>" : "") + StatCatalog.Format(row.Info, row.Value) + (row.Changed ? "</b>" : "") + "</color>";
                    var hover = line.gameObject.AddComponent<StatHover>();
                    hover.PlayerId = p.playerID;
                    hover.Info = row.Info;
                    hover.Value = row.Value;
                    hover.Highlight = highlight;
                }
            }
            return w;
        }

        private float BuildDeck(Player p, float right, float top)
        {
            // Stats mode is drawn by BuildStats, which returns its own width.
            if (Open.ModeOf(p.playerID) == DeckMode.Stats) return BuildStats(p, right, top);
            // The predicate tells DeckModel whether a copy has a recorded pick round above 0,
            // meaning it arrived after the starting decks.
            var copies = DeckModel.EachCopy(Names(p), 2, (name, copy) => Rounds.RoundOf(p.playerID, name, copy) > 0);
            int cols = Math.Max(1, DeckLayout.Columns(copies.Count));
            // Height uses at most one column's worth of rows, since extra copies spill into
            // further columns.
            int shown = Math.Min(copies.Count, DeckLayout.RowsPerColumn);
            float w = Math.Max(cols * ColW + Margin, 230f);
            float h = HeaderH + shown * RowH + 24f;

            var panel = NewRect("deck" + p.playerID, decks);
            Place(panel, -right - w, -top, w, h);
            var bg = panel.gameObject.AddComponent<Image>();
            bg.color = PanelBg;
            bg.raycastTarget = false;
            var accent = NewRect("accent", panel);
            Place(accent, 0f, 0f, w, 3f);
            var accentImg = accent.gameObject.AddComponent<Image>();
            accentImg.color = ColorOf(p);
            accentImg.raycastTarget = false;

            var head = NewText("head", panel, RowFont, TMPro.TextAlignmentOptions.Left);
            Place(head.rectTransform, Margin / 2f + 2f, -4f, w - 120f, HeaderH);
            head.enableWordWrapping = false;
            head.overflowMode = TMPro.TextOverflowModes.Overflow;
            head.text = "<color=#" + Hex(ColorOf(p)) + "><b>" + Esc(NameOf(p)) + "</b></color>" +
                        "  <color=#" + Hex(Muted) + ">" + Names(p).Count + "</color>";

            BuildTabs(panel, p.playerID, w, DeckMode.Cards);
            KeyHint(panel, p, w, h, DeckMode.Cards);

            // Look the cards up once per deck, not once per drawn line.
            var currentCards = p.data.currentCards.Where(c => c != null).ToList();

            for (int i = 0; i < copies.Count; i++)
            {
                var entry = copies[i];
                int c = i / DeckLayout.RowsPerColumn;
                int l = i % DeckLayout.RowsPerColumn;

                var line = NewRect("row" + i, panel);
                Place(line, Margin / 2f + c * ColW, -HeaderH - l * RowH, ColW - 4f, RowH);

                var highlight = line.gameObject.AddComponent<Image>();
                // New copies get a faint tint; the image also serves as RowHover's hit area and
                // highlight.
                highlight.color = new Color(1f, 1f, 1f, entry.IsNew ? 0.06f : 0f);

                // Matched by name, so every copy of a card shares the same first CardInfo; null
                // when no card matches.
                CardInfo card = currentCards.FirstOrDefault(cc => cc.cardName == entry.Name);
                var fact = CardFacts.For(card);
                var dotRt = NewRect("dot", line);
                Place(dotRt, 2f, -RowH / 2f + 3.5f, 7f, 7f);
                var dot = dotRt.gameObject.AddComponent<Image>();
                // Rarity colour when CardFacts knows the card, muted otherwise.
                dot.color = fact != null ? fact.RarityColor : Muted;
                dot.raycastTarget = false;

                var text = NewText("name", line, RowFont, TMPro.TextAlignmentOptions.Left);
                Place(text.rectTransform, 14f, 0f, ColW - 20f, RowH);
                text.enableWordWrapping = false;
                text.overflowMode = TMPro.TextOverflowModes.Overflow;
                text.raycastTarget = false;
                // Copies after the first get a muted "#n" suffix, for example " #2".
                var suffix = entry.Copy > 1 ? " <color=#" + Hex(Muted) + ">#" + entry.Copy + "</color>" : "";
                text.text = entry.IsNew
                    ? "<b><color=#FFFFFF>" + Esc(entry.Name) + "</color></b>" + suffix
                    : "<color=#" + Hex(Body) + ">" + Esc(entry.Name) + "</color>" + suffix;

                var hover = line.gameObject.AddComponent<RowHover>();
                hover.Card = card;
                hover.PlayerId = p.playerID;
                hover.Name = entry.Name;
                hover.Highlight = highlight;
                hover.IsNew = entry.IsNew;
                hover.Copy = entry.Copy;
                // Rows are deletable only in the local player's own deck during their Card
                // Deletion pick.
                hover.Deletable = p.playerID == MyDeletablePlayer;
            }
            return w;
        }

        private float infoRight, infoTop;
        private const float StatColW = 250f;

        internal void ShowInfo(CardInfo card, int playerId, string name, bool deletable = false, int copy = 0)
        {
            // Cards without facts show no box at all.
            if (CardFacts.For(card) == null) { HideInfo(); return; }
            // Stored as a live generator so Update regenerates the text at each check while the
            // box stays open.
            ShowLive(() => (deletable ? "<color=#FF9F6B><b>Click to delete this card</b> (uses your pick)</color>\n" : "") + CardText(card, playerId, name, copy));
        }

        private string CardText(CardInfo card, int playerId, string name, int copy = 0)
        {
            var fact = CardFacts.For(card);
            // copy is 1-based here while RoundOf takes a 0-based index; copy 2 looks up index 1,
            // and copy 0 is clamped to index 0.
            int round = Rounds.RoundOf(playerId, name, Math.Max(0, copy - 1));
            // Round 0 reads "from save", a positive round reads "picked round n", and anything
            // else adds nothing.
            string when = round == 0 ? "from save" : round > 0 ? "picked round " + round : "";

            var sb = new System.Text.StringBuilder();
            sb.Append($"<b><size=18>{Esc(fact.Name)}</size></b>\n");
            sb.Append($"<color=#{Hex(fact.RarityColor)}>{Esc(fact.RarityName)}</color><color=#{Hex(Muted)}> · {Esc(fact.Mod)}{(when != "" ? " · " + when : "")}</color>\n");
            foreach (var (label, good) in fact.Stats)
                sb.Append($"<color={(good ? "#6FDC8C" : "#FF7B7B")}>{Esc(label)}</color>\n");

            if (!string.IsNullOrWhiteSpace(fact.Description))
                sb.Append($"\n<i><color=#B8C7CF>{Esc(fact.Description)}</color></i>\n");

            sb.Append(StatsView.WhatItDid(playerId, name, copy));
            return sb.ToString();
        }

        // Some fonts lack these glyphs, so swap in plain stand-ins.
        private string Glyphs(string text)
        {
            // Nothing is replaced before a font is known, because every check requires Font to be
            // non-null.
            if (Font != null && !Font.HasCharacter('→')) text = text.Replace("→", "->");
            if (Font != null && !Font.HasCharacter('−')) text = text.Replace("−", "-");
            if (Font != null && !Font.HasCharacter('×')) text = text.Replace("×", "x");
            if (Font != null && !Font.HasCharacter('–')) text = text.Replace("–", "-");
            return text;
        }

        internal void ShowLive(Func<string> make)
        {
            liveInfo = make;
            ShowText(make());
        }

        // The value the open stats deck currently shows for a stat key.
        internal double? CurrentValue(int playerId, string key)
        {
            // Null when the player has no cached rows, for example when their deck is not in Stats
            // mode.
            if (!statRows.TryGetValue(playerId, out var rows)) return null;
            return rows.FirstOrDefault(r => r.Info != null && r.Info.Key == key)?.Value;
        }

        internal void ShowText(string text)
        {
            infoText.text = Glyphs(text);
            infoText.ForceMeshUpdate();
            // The box is at least 60 tall, otherwise the text height plus 18 for padding.
            float h = Mathf.Max(60f, infoText.preferredHeight + 18f);
            // Horizontal placement comes from DeckLayout using the deck row's right edge and the
            // available width from the last rebuild; the top lines up with the decks.
            float left = DeckLayout.InfoLeft(infoRight, InfoW, available);
            Place(info, -left, -infoTop, InfoW, h);
            info.gameObject.SetActive(true);
        }

        internal void HideInfo()
        {
            // Clearing the generator stops Update from regenerating hidden text.
            liveInfo = null;
            info.gameObject.SetActive(false);
        }

        private Func<string> liveInfo;
        private void DevInfo(int digit, int row)
        {
            var players = Players();
            var key = Keys.StripForDigit(digit);
            if (key == null || key.Value >= players.Count) return;
            var p = players[key.Value];
            // Opens the deck if needed, then forces an immediate check so the rebuild happens
            // before the info is shown.
            if (!Open.IsOpen(p.playerID)) Open.Toggle(p.playerID);
            lastSignature = "";
            nextCheck = 0f;
            Update();
            // row indexes the list from DeckModel.Group, not the per-copy list drawn in the panel.
            var entries = DeckModel.Group(Names(p), 2);
            if (row >= entries.Count) return;
            ShowInfo(p.data.currentCards.FirstOrDefault(c => c != null && c.cardName == entries[row].Name), p.playerID, entries[row].Name);
            Plugin.Log.LogInfo($"[fcb] info (round lookup {Rounds.RoundOf(p.playerID, entries[row].Name, 0)}, current round {round}): " + infoText.text.Replace("\n", " / "));
        }

        // Dev helper: waits for a Card Deletion pick, deletes the first card and logs the outcome.
        private IEnumerator AutoDelete()
        {
            // Waits up to 120 seconds of real time for a deletion pick to appear.
            float until = Time.unscaledTime + 120f;
            while (CardDeletionBridge.DeletablePlayer < 0 && Time.unscaledTime < until) yield return null;

            var pid = CardDeletionBridge.DeletablePlayer;
            var p = Players().FirstOrDefault(x => x.playerID == pid);
            if (p == null) { Plugin.Log.LogInfo("[fcb] autodelete: no deletable pick seen"); yield break; }
            var before = Names(p);
            Plugin.Log.LogInfo($"[fcb] autodelete: Card Deletion allows {NameOf(p)} (human on this PC: {IsLocalHuman(p)}); delete hint shown for player {MyDeletablePlayer}; cards before: {before.Count}");

            // Yields one frame before deleting.
            yield return null;

            var card = p.data.currentCards.FirstOrDefault(c => c != null);
            bool sent = CardDeletionBridge.Delete(card);
            // Waits two real seconds so the outcome can be seen in the card list.
            yield return new WaitForSecondsRealtime(2f);
            Plugin.Log.LogInfo($"[fcb] autodelete: sent={sent} for {card?.cardName}; cards after: {Names(p).Count}; still holds it: {Names(p).Contains(card?.cardName)}");
        }

        // Dev helper: gives a strip n random cards from the pool.
        private static void GiveMany(int digit, int n)
        {
            var players = Players();
            var key = Keys.StripForDigit(digit);
            if (key == null || key.Value >= players.Count) return;
            var pool = CardChoice.instance.cards.Where(c => c != null).ToList();
            // Seeded from digit and n, so the same command over the same pool gives the same
            // cards.
            var rnd = new System.Random(digit * 7919 + n);
            for (int i = 0; i < n; i++)
                ModdingUtils.Utils.Cards.instance.AddCardToPlayer(players[key.Value], pool[rnd.Next(pool.Count)], false, "", 0f, 0f, true);
            Plugin.Log.LogInfo($"[fcb] gave {n} random cards to strip {digit}");
        }

        private void DevStatInfo(int digit, int row)
        {
            var players = Players();
            var key = Keys.StripForDigit(digit);
            if (key == null || key.Value >= players.Count) return;
            var p = players[key.Value];
            if (!Open.IsOpen(p.playerID)) Open.Toggle(p.playerID);
            Open.SetMode(p.playerID, DeckMode.Stats);
            nextStats = 0f;
            lastSignature = "";
            nextCheck = 0f;
            Update();
            // row counts only stat rows, skipping headers.
            var real = statRows.TryGetValue(p.playerID, out var all) ? all.Where(r => r.Header == null).ToList() : new List<StatRow>();
            if (row >= real.Count) return;
            ShowText(StatsView.Breakdown(p.playerID, real[row].Info, real[row].Value));
            Plugin.Log.LogInfo("[fcb] statinfo: " + infoText.text.Replace("\n", " / "));
        }

        private void Dump()
        {
            var players = Players();
            for (int i = 0; i < players.Count; i++)
                Plugin.Log.LogInfo($"[fcb] strip {i + 1}: {NameOf(players[i])} cards={Names(players[i]).Count} open={Open.IsOpen(players[i].playerID)} killer={players[i].playerID == KillerOfMe}");
            Plugin.Log.LogInfo($"[fcb] open order: {string.Join(",", Open.Order.Select(id => id + ":" + Open.ModeOf(id)))}; chat open: {InputReader.ChatOpen}; round {round}");
            foreach (Transform td in decks)
            {
                var r = (RectTransform)td;
                Plugin.Log.LogInfo($"[fcb] deck panel {td.name}: {r.rect.size} at {r.anchoredPosition}, rows {td.childCount - 2}");
            }
            FeedView.Instance?.Dump();
        }

        private void EnsureFont()
        {
            // The font is cached after the first success and looked up again while it is still
            // null.
            if (Font != null) return;
            // Sources in order: the first font used by any text already in the scene, then the
            // TextMeshPro default, then any loaded font asset.
            Font = UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>().Select(t => t.font).FirstOrDefault(f => f != null)
                   ?? TMPro.TMP_Settings.defaultFontAsset
                   ?? Resources.FindObjectsOfTypeAll<TMPro.TMP_FontAsset>().FirstOrDefault();
            // Without a skull glyph, the mark falls back to a dagger, or to nothing if that is
            // missing too.
            if (Font != null && !Font.HasCharacter('☠')) killMark = Font.HasCharacter('†') ? "†" : "";
            Plugin.Log.LogInfo($"[fcb] font: {(Font != null ? Font.name : "none")}, skull glyph: {killMark == "☠"}");
        }

        internal static RectTransform NewRect(string name, Transform parent)
        {
            // Anchors and pivot are set to top-left, and SetParent with false keeps local values,
            // so positions are measured from the parent's top-left corner.
            var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(parent, false);
            rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0f, 1f);
            return rt;
        }

        /// <summary>
        /// x and y give the top-left corner relative to the parent's top-left; negative y moves
        /// down and negative x moves left.
        /// </summary>
        internal static void Place(RectTransform rt, float x, float y, float w, float h)
        {
            rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(w, h);
        }

        internal TMPro.TextMeshProUGUI NewText(string name, Transform parent, int size, TMPro.TextAlignmentOptions align)
        {
            // Raycasts start off; callers switch them on only where a click or hover handler needs
            // them.
            var t = NewRect(name, parent).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            EnsureFont();
            if (Font != null) t.font = Font;
            t.fontSize = size;
            t.alignment = align;
            t.richText = true;
            t.color = Body;
            t.raycastTarget = false;
            return t;
        }

        private static void Clear(Transform t)
        {
            // Iterates backwards so indexes stay valid while children are removed.
            for (int i = t.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(t.GetChild(i).gameObject);
        }
    }
}
