// Stand-in for the modding library's game mode handler (UnboundLib.GameModes); written from the plug-in's calls.
namespace UnboundLib.GameModes
{
    public interface IGameModeHandler
    {
    }
}
