using System;
using BepInEx.Logging;
using UnityEngine;

namespace FriendsCardBar.Game
{
    /// Vanilla slides its card bar along the top while the quick menu is held. We
    /// draw our own bar over it, so the vanilla rows are hidden with a
    /// CanvasGroup on each of them.
    internal static class OldBarHider
    {
        private static bool warned;

        public static void Apply(bool hide)
        {
            try
            {
                CardBarHandler handler = CardBarHandler.instance;
                if (handler == null) return;
                // Passing true includes inactive bars, so bars that appear later are already
                // covered.
                CardBar[] bars = handler.GetComponentsInChildren<CardBar>(true);
                for (int i = 0; i < bars.Length; i++)
                {
                    // The group is added on the first call and reused on later ones.
                    CanvasGroup g = bars[i].GetComponent<CanvasGroup>()
                        ?? bars[i].gameObject.AddComponent<CanvasGroup>();
                    // Raycasts and interaction are turned off along with alpha, so hidden rows
                    // take no clicks; Apply(false) restores all three.
                    g.alpha = hide ? 0f : 1f;
                    g.blocksRaycasts = !hide;
                    g.interactable = !hide;
                }
            }
            catch (Exception e)
            {
                // Runs every call, but only the first failure is logged.
                if (!warned) { warned = true;
                    Plugin.Log.LogWarning("hiding the old card bar failed: " + e); }
            }
        }
    }
}
