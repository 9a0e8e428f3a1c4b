// Stand-in for the modding library's menu widgets (UnboundLib.Utils.UI); written from the plug-in's calls.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UnboundLib.Utils.UI
{
    public static class MenuHandler
    {
        public static GameObject CreateToggle(bool value, string text, GameObject parent, Action<bool> onValueChangedAction)
        {
            GameObject item = Child(text, parent);
            Toggle toggle = item.AddComponent<Toggle>();
            toggle.isOn = value;
            toggle.onValueChanged = onValueChangedAction;
            return item;
        }

        public static GameObject CreateSlider(string text, GameObject parent, int fontSize, float minValue, float maxValue, float defaultValue, Action<float> onValueChangedAction, out Slider slider)
        {
            // The fontSize argument is ignored here, where UnboundLib uses it for the slider's
            // label text.
            GameObject item = Child(text, parent);
            slider = item.AddComponent<Slider>();
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.value = defaultValue;
            slider.onValueChanged = onValueChangedAction;
            return item;
        }

        public static GameObject CreateText(string text, GameObject parent, out TextMeshProUGUI uGUI, int fontSize)
        {
            GameObject item = Child(text, parent);
            uGUI = item.AddComponent<TextMeshProUGUI>();
            uGUI.text = text;
            uGUI.fontSize = fontSize;
            return item;
        }

        private static GameObject Child(string name, GameObject parent)
        {
            var item = new GameObject(name);
            item.transform.SetParent(parent.transform, false);
            return item;
        }
    }
}
