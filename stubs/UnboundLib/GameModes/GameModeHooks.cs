// Stand-in for the modding library's hook names (UnboundLib.GameModes); written from the plug-in's calls.
namespace UnboundLib.GameModes
{
    public static class GameModeHooks
    {
        public const string HookGameStart = "GameStart";
        public const string HookPickStart = "PickStart";
        public const string HookPointStart = "PointStart";
        public const string HookPlayerPickStart = "PlayerPickStart";
        public const string HookPlayerPickEnd = "PlayerPickEnd";
        public const string HookBattleStart = "BattleStart";
    }
}
