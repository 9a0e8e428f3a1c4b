using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FriendsCardBar.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FriendsCardBar.Game
{
    /// The kill feed: the latest kill lines in the top-right corner. While the bar
    /// shows, the list docks under its strips and shrinks with it.
    internal sealed class FeedView : MonoBehaviour
    {
        /// <summary>
        /// Set once by Create; later Create calls return early, so a bar never gets a second feed.
        /// </summary>
        internal static FeedView Instance;

        private readonly FeedQueue queue = new FeedQueue();
        private readonly List<(RectTransform row, Image back, TextMeshProUGUI tmp)> lines =
            new List<(RectTransform, Image, TextMeshProUGUI)>();

        private const float LineH = 20f;
        private const float LineW = 640f;

        private RectTransform area;
        private bool warned;

        internal static void Create(BarView bar)
        {
            if (Instance != null) return;
            Instance = bar.gameObject.AddComponent<FeedView>();
        }

        private void Start()
        {
            BarView bar = BarView.Instance;
            area = BarView.NewRect("feed", bar.transform);
            area.anchorMin = area.anchorMax = area.pivot = new Vector2(1f, 1f);
            area.sizeDelta = Vector2.zero;
            // right:12 / top:12 with the pivot at the top right corner.
            area.anchoredPosition = new Vector2(-12f, -12f);

            // Five rows are built up front and reused by Draw, so at most five entries show at
            // once, however many the queue holds.
            for (int i = 0; i < 5; i++)
            {
                RectTransform row = BarView.NewRect("line" + i, area);
                Image back = BarView.NewRect("back", row).gameObject.AddComponent<Image>();
                back.color = new Color(0f, 0f, 0f, 0.45f);
                back.raycastTarget = false;
                TextMeshProUGUI tmp = bar.NewText("text", row, 15,
                    TextAlignmentOptions.Right);
                tmp.enableWordWrapping = false;
                // The text spans LineW to the left of the row origin and is right-aligned, so
                // lines grow leftward from the top-right anchor.
                BarView.Place(tmp.rectTransform, -LineW, 0f, LineW, LineH);
                row.gameObject.SetActive(false);
                lines.Add((row, back, tmp));
            }
        }

        internal void Add(string coloredText) => queue.Add(coloredText, Time.unscaledTime);

        private void Update()
        {
            try { Draw(); }
            catch (Exception e)
            {
                if (!warned) { warned = true; Plugin.Log.LogWarning("[fcb] kill feed failed: " + e); }
                // Draw runs again next frame and re-shows the area if it succeeds; only the first
                // failure is logged.
                if (area != null) area.gameObject.SetActive(false);
            }
        }

        private void Draw()
        {
            if (area == null) return;
            int players = BarView.Players().Count;
            bool barOpen = BarView.Instance.Content.gameObject.activeSelf;
            bool show = Plugin.FeedEnabled && players > 0;
            area.gameObject.SetActive(show);
            if (!show) return;

            // Same reference size as the card bar, scaled down by the bar's fit
            // while it shows, and docked under its strips.
            area.localScale = Vector3.one * (Plugin.Size * (barOpen ? BarView.Instance.Fit : 1f));
            float top = barOpen ? BarView.Instance.FeedTop : 0f;
            var visible = queue.Visible(Time.unscaledTime, players);
            for (int i = 0; i < lines.Count; i++)
            {
                var (row, back, tmp) = lines[i];
                if (i >= visible.Count) { row.gameObject.SetActive(false); continue; }
                var (text, age) = visible[i];
                row.gameObject.SetActive(true);
                // Assigning only on change avoids re-laying out unchanged text every frame.
                if (tmp.text != text) tmp.text = text;
                // Fully opaque up to 4 s, then a linear fade to 0 at 5 s; an age of 4.5 s gives
                // 0.5.
                float alpha = Mathf.Clamp01(FeedQueue.Lifetime - age);
                tmp.alpha = alpha;
                // Regenerates the mesh so preferredWidth below reflects text set this frame.
                tmp.ForceMeshUpdate();
                // Size the backdrop to the text — a glassy pill, not a billboard.
                float w = Mathf.Min(LineW, tmp.preferredWidth + 14f);
                // Row i sits i * 20 below top, which is FeedTop while the bar is open and 0 while
                // it is closed.
                BarView.Place(row, 0f, -top - i * LineH, 0f, LineH);
                // The backdrop spans from -w + 6 to +6, so it sticks out 6 past the text's right
                // edge; its height of 18 leaves a gap in each 20-high row.
                BarView.Place(back.transform as RectTransform, -w + 6f, -1f, w, 18f);
                back.color = new Color(0f, 0f, 0f, 0.45f * alpha);
            }
        }

        /// Debug dump of what the feed holds and how old each entry is.
        internal void Dump()
        {
            foreach (var (text, age) in queue.Visible(Time.unscaledTime, BarView.Players().Count))
                Plugin.Log.LogInfo(string.Format("[fcb] feed ({0:0.0}s): {1}", age, text));
        }
    }
}
