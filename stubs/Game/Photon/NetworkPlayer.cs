// Stand-in for the network player (Photon.Realtime); written from the plug-in's calls.
namespace Photon.Realtime
{
    public class Player
    {
        public string NickName;
    }
}
