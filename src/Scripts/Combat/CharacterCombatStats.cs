/*
 * A MonoBehaviour whose Start and Update do nothing, and whose ApplyDamageMultiplier only writes
 * an error log naming its two arguments.
 */
using UnityEngine;

public class CharacterCombatStats : MonoBehaviour
{

    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    internal void ApplyDamageMultiplier(float damageMultiplier, float duration)
    {
        Debug.LogError($"TODO: Implement ApplyDamageMultiplier({damageMultiplier}, {duration})");
    }
}
