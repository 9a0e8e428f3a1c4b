// Stand-in for the network view component (Photon.Pun); written from the plug-in's calls.
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        public bool IsMine;
        public Photon.Realtime.Player Owner;
        public int ViewID;
    }
}
