/*
 * Pointer handlers for the strip UI. StripClick toggles BarView's Open state for its player.
 * RowHover highlights a card row, shows or hides its details through BarView, and passes clicks on
 * deletable rows to the deletion bridge.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace FriendsCardBar.Game {
    internal sealed class StripClick : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler {
        public int PlayerId;

        private void Awake() {
            // Make the label itself a raycast target so it can take clicks.
            TextMeshProUGUI label = GetComponent<TextMeshProUGUI>();
            if (label) {
                label.raycastTarget = true;
            }
        }
        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData e) {
            // Clicks are ignored while a battle is running.
            if (GameManager.instance != null && GameManager.instance.battleOngoing) {
                return;
            }
            BarView.Instance.Open.Toggle(PlayerId);
            BarView.Instance.Digit(-1);
        }
    }
    // A card row on the strip: hovering shows the card's details, clicking
    // asks for its deletion when that is allowed.
    internal sealed class RowHover : MonoBehaviour,
        UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler,
        UnityEngine.EventSystems.IPointerClickHandler
    {
        public CardInfo Card;
        public int PlayerId;
        public string Name;
        public Image Highlight;
        public bool IsNew;
        public bool Deletable;
        public int Copy;

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData e) {
            if (Highlight) {
                // Deletable rows get a red tint on hover and other rows a faint white, so the
                // color shows whether a click will delete.
                Highlight.color = Deletable
                    ? new Color(1f, 0.35f, 0.3f, 0.45f)
                    : new Color(1f, 1f, 1f, 0.22f);
            }
            BarView.Instance.ShowInfo(Card, PlayerId, Name, Deletable, Copy);
        }
        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData e) {
            if (Deletable) {
                // Delete repeats the live pick-phase and turn checks, so a row marked deletable
                // earlier does nothing once that window has passed.
                CardDeletionBridge.Delete(Card);
            }
        }
        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData e) {
            if (Highlight) {
                // Exit restores the resting tint: a faint white for new cards, fully clear for the
                // rest.
                Highlight.color = new Color(1f, 1f, 1f, IsNew ? 0.06f : 0f);
            }
            BarView.Instance.HideInfo();
        }
    }
}
