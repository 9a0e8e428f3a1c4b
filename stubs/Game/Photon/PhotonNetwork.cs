// Stand-in for the network view lookup (Photon.Pun); written from the plug-in's calls.
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static PhotonView GetPhotonView(int viewID)
        {
            foreach (PhotonView view in Object.FindObjectsOfType<PhotonView>())
            {
                if (view.ViewID == viewID)
                {
                    return view;
                }
            }
            return null;
        }
    }
}
