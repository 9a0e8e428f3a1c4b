// Stand-in for the game's gun (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

/// <summary>
/// Fields only: this class never shoots, unlike the game's Gun, which fires bullets.
/// </summary>
public class Gun : MonoBehaviour
{
    public float damage = 1f;
    public float bulletDamageMultiplier = 1f;
    public float attackSpeed = 0.3f;
    public float attackSpeedMultiplier = 1f;
    public float defaultCooldown = 1f;
    public bool lockGunToDefault;
    public int numberOfProjectiles = 1;
    public int bursts;
    public int reflects;
    public float timeBetweenBullets;
    public float projectileSpeed = 1f;
    public float projectileSize;
    public float spread;
    public float knockback = 1f;
    public float gravity = 1f;
    public float damageAfterDistanceMultiplier = 1f;
    public float slow;
    public float percentageDamage;
    public float destroyBulletAfter;
    public bool unblockable;
    public bool ignoreWalls;
}
