// Stand-in for the modding library's game mode hooks (UnboundLib.GameModes); written from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnboundLib.GameModes
{
    public static class GameModeManager
    {
        private static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> hooks =
            new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (!hooks.TryGetValue(key, out List<Func<IGameModeHandler, IEnumerator>> list))
            {
                hooks[key] = list = new List<Func<IGameModeHandler, IEnumerator>>();
            }
            list.Add(action);
        }

        public static IEnumerator TriggerHook(string key)
        {
            if (!hooks.TryGetValue(key, out List<Func<IGameModeHandler, IEnumerator>> list))
            {
                yield break;
            }
            for (int i = 0; i < list.Count; i++)
            {
                // Each hook gets a null handler here, where UnboundLib passes the current game
                // mode handler.
                yield return list[i](null);
            }
        }
    }
}
