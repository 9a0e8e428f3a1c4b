// Stand-in for the modding library's menu registration (UnboundLib); written from the plug-in's calls.
using System;
using UnityEngine;

namespace UnboundLib
{
    public static class Unbound
    {
        public static void RegisterMenu(string name, Action buttonAction, Action<GameObject> guiAction, GameObject parent = null, bool showInPauseMenu = false) => guiAction(new GameObject(name));
    }
}
