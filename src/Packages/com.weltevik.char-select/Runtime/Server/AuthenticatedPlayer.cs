using System;
using System.Collections.Generic;

public class AuthenticatedPlayer
{
    public AuthenticatedAccountCharacter selectedCharacter;

    public Dictionary<string, FlagValue> GetFlags() => throw new NotImplementedException();

    public void SetFlag(string key, FlagValue value) => throw new NotImplementedException();

    public void RemoveFlag(string key) => throw new NotImplementedException();

    public void AddSkill(CastableSkill skill) => throw new NotImplementedException();

    public List<CastableSkill> GetSkills() => throw new NotImplementedException();

    public void SetSkillSlot(byte slotIndex, string skillId) => throw new NotImplementedException();

    public List<InventoryEntry> GetInventoryItems() => throw new NotImplementedException();

    public void AddInventoryItem(int slot, string itemId) => throw new NotImplementedException();

    public void RemoveInventoryItem(int slot) => throw new NotImplementedException();

    public List<QuestState> GetQuestStates() => throw new NotImplementedException();

    public void AcceptQuest(QuestState state) => throw new NotImplementedException();

    public struct InventoryEntry
    {
        public int Slot;
        public string ItemId;
    }
}
