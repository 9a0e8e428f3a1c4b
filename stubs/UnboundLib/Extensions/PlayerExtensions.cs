// Stand-in for the modding library's player extensions (UnboundLib.Extensions); written from the plug-in's calls.
namespace UnboundLib.Extensions
{
    public static class PlayerExtensions
    {
        public static int colorID(this Player player) => player.playerID;
    }
}
