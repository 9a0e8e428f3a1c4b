// Stand-in for the game's damage and death handling (Assembly-CSharp); written from the plug-in's calls.
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public class HealthHandler : MonoBehaviour
{
    private CharacterData data;
    private int respawnsUsed;
    public bool isRespawning;
    public float regeneration;
    public float flyingFor;

    private void Awake() => data = GetComponent<CharacterData>();

    public void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null,
        Player damagingPlayer = null, bool ignoreBlock = false)
        => DoDamage(damage, position, damagingWeapon, damagingPlayer, ignoreBlock);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon, Player damagingPlayer, bool ignoreBlock)
    {
        if (!data.isPlaying || data.dead || isRespawning || (data.block.IsBlocking() && !ignoreBlock))
        {
            return;
        }
        data.health -= damage.magnitude;
        if (data.health > 0f)
        {
            return;
        }
        if (respawnsUsed < GetComponent<CharacterStatModifiers>().respawns)
        {
            RPCA_Die_Phoenix(damage);
        }
        else
        {
            RPCA_Die(damage);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_Die(Vector2 deathDirection) => data.dead = true;

    /// <summary>
    /// In this stub, death only sets dead and a respawn only refills health after one second; the
    /// game's handler also plays death effects.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_Die_Phoenix(Vector2 deathDirection)
    {
        isRespawning = true;
        respawnsUsed++;
        StartCoroutine(Respawn());
    }

    private IEnumerator Respawn()
    {
        yield return new WaitForSecondsRealtime(1f);
        data.health = data.maxHealth;
        isRespawning = false;
    }

    public void Revive()
    {
        data.dead = false;
        isRespawning = false;
        data.health = data.maxHealth;
        respawnsUsed = 0;
    }
}
