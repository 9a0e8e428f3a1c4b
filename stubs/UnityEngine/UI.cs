// Stand-in for the Unity UI module (UnityEngine.UI, UnityEngine.EventSystems), written from the
// plug-in's calls: components hold their settings; nothing draws or raycasts.
using System;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public sealed class Image : Graphic { }

    public sealed class CanvasScaler : Component
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public sealed class GraphicRaycaster : Component { }

    public sealed class Slider : MonoBehaviour
    {
        private float current;
        public float minValue, maxValue = 1f;
        /// <summary>
        /// In Unity, Slider.onValueChanged and Toggle.onValueChanged are UnityEvents that take
        /// listeners through AddListener; here each is one plain Action that an assignment
        /// replaces.
        /// </summary>
        public Action<float> onValueChanged;

        /// <summary>Held to the range; a change calls onValueChanged.</summary>
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged?.Invoke(v);
            }
        }
    }

    public sealed class Toggle : MonoBehaviour
    {
        private bool on;
        public Action<bool> onValueChanged;

        /// <summary>A change calls onValueChanged.</summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (value == on) return;
                on = value;
                onValueChanged?.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
