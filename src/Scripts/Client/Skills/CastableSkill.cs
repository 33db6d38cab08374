/*
 * Holds one skill slot's runtime state: the skill definition, the NetworkTime at which it may be
 * cast again, its points and its slot number. StartCooldown raises SyncObjectChanged so listeners
 * learn of the change. ApplyUpdate copies another instance's fields without raising the event.
 */
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

[JsonConverter(typeof(CastableSkillConverter))]
public class CastableSkill : ISyncObjectUpdates<CastableSkill>
{
    public SkillData skillData;

    public double nextCastTime;
    public uint currentPoints;
    public byte slotId;

    internal bool IsOnCooldown()
    {
        return NetworkTime.time < nextCastTime;
    }

    internal float GetRemainingCooldown()
    {
        double timeRemaining = nextCastTime - NetworkTime.time;
        // Clamped at zero, so an expired cooldown reads 0: with nextCastTime 10 and time 12, the
        // result is 0, not -2.
        return (float) (timeRemaining > 0 ? timeRemaining : 0);
    }

    internal void StartCooldown()
    {
        nextCastTime = NetworkTime.time + skillData.cooldownTime;
        OnSyncObjectChanged();
    }

    public event SyncObjectChangedEventHandler SyncObjectChanged;

    private void OnSyncObjectChanged()
    {
        SyncObjectChanged?.Invoke(this, new SyncObjectChangedEventArgs());
    }

    public void ApplyUpdate(CastableSkill newValuesToAssume)
    {
        skillData = newValuesToAssume.skillData;
        nextCastTime = newValuesToAssume.nextCastTime;
        currentPoints = newValuesToAssume.currentPoints;
        slotId = newValuesToAssume.slotId;
    }
}
