using FriendsCardBar.Logic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FriendsCardBar.Game
{
    /// <summary>A stats row: hovering shows how the stat came to be, with its live value.</summary>
    internal sealed class StatHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public int PlayerId;
        public StatInfo Info;
        public double Value;
        public Image Highlight;

        public void OnPointerEnter(PointerEventData e)
        {
            if (Highlight) Highlight.color = new Color(1f, 1f, 1f, 0.22f);
            BarView.Instance.ShowLive(() =>
                StatsView.Breakdown(PlayerId, Info, BarView.Instance.CurrentValue(PlayerId, Info.Key) ?? Value));
        }

        public void OnPointerExit(PointerEventData e)
        {
            if (Highlight) Highlight.color = new Color(1f, 1f, 1f, 0f);
            BarView.Instance.HideInfo();
        }
    }

    /// <summary>A deck's Cards or Stats tab: a click switches that deck to it.</summary>
    internal sealed class TabClick : MonoBehaviour, IPointerClickHandler
    {
        public int PlayerId;
        public DeckMode Mode;

        public void OnPointerClick(PointerEventData e)
        {
            BarView.Instance.Open.SetMode(PlayerId, Mode);
            BarView.Instance.Digit(-1);
        }
    }
}
