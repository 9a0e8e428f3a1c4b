// Stand-in for the game's gun ammo (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    public float reloadTime = 2f;
    public float reloadTimeAdd;
    public float reloadTimeMultiplier = 1f;
    public float ammoReg;
}
