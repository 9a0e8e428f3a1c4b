// Stand-in for the game's bullet hit (Assembly-CSharp); written from the plug-in's calls.
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class ProjectileHit : MonoBehaviour
{
    public Player ownPlayer;
    public float damage = 55f;

    /// <summary>
    /// Only damages a hit player; the game's hit also runs hit effects.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoHit(Vector2 hitPoint, Vector2 hitNormal, Vector2 vel, int viewID = -1, int colliderID = -1, bool wasBlocked = false)
    {
        PhotonView view = PhotonNetwork.GetPhotonView(viewID);
        Player target = view != null ? view.GetComponent<Player>() : null;
        if (target == null || wasBlocked)
        {
            return;
        }
        target.data.healthHandler.CallTakeDamage(vel.normalized * damage, hitPoint, gameObject, ownPlayer);
    }
}
