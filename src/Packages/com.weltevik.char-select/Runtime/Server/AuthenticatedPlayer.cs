/*
 * Holds a connection's account, its characters and the selected character, and keeps that
 * character's flags, skills, inventory and quests together in one Progress object that the
 * constructor reads back from its JSON file. Each method that changes progress edits the in-memory
 * collections and then calls Save, which rewrites the whole file at once. The Get methods hand out
 * the live collections, so changes made through them reach disk only at the next Save.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The authentication data of a connection: the account, its characters and the selected one.
/// The selected character's progress lives in the game server's local database, one JSON file per character,
/// saved on each change.
/// </summary>
public class AuthenticatedPlayer
{
    public AuthenticatedAccount account;

    public List<AuthenticatedAccountCharacter> characters;

    public AuthenticatedAccountCharacter selectedCharacter;

    /// <summary>
    /// Starts empty, so a character with no save file begins with no flags, skills, items or
    /// quests.
    /// </summary>
    private Progress progress = new();

    public struct InventoryEntry
    {
        public int Slot;
        public string ItemId;
    }

    private class Progress
    {
        public Dictionary<string, FlagValue> flags = new();
        public List<CastableSkill> skills = new();
        public List<InventoryEntry> inventory = new();
        public List<QuestState> quests = new();
    }

    public AuthenticatedPlayer(AuthenticatedAccount account, List<AuthenticatedAccountCharacter> characters, AuthenticatedAccountCharacter selectedCharacter)
    {
        this.account = account;
        this.characters = characters;
        this.selectedCharacter = selectedCharacter;

        if (File.Exists(SavePath))
        {
            progress = JsonConvert.DeserializeObject<Progress>(File.ReadAllText(SavePath));
            // Null skill entries are dropped because SetSkillSlot reads fields of every skill and
            // would throw on one.
            progress.skills.RemoveAll(skill => skill == null);
        }
        // Hands the selected character the same dictionary that SetFlag and RemoveFlag edit.
        selectedCharacter.Flags = progress.flags;
    }

    /// <summary>
    /// One file per character id: an id "char-100" gives characters/char-100.json under
    /// persistentDataPath.
    /// </summary>
    private string SavePath => Path.Combine(Application.persistentDataPath, "characters", selectedCharacter.id + ".json");

    public void Save()
    {
        // Creates the characters folder before the first write; an existing folder is left as it
        // is.
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
        File.WriteAllText(SavePath, JsonConvert.SerializeObject(progress, Formatting.Indented));
    }

    public Dictionary<string, FlagValue> GetFlags() => progress.flags;

    public void SetFlag(string key, FlagValue value)
    {
        progress.flags[key] = value;
        Save();
    }

    public void RemoveFlag(string key)
    {
        progress.flags.Remove(key);
        Save();
    }

    public List<CastableSkill> GetSkills() => progress.skills;

    public void AddSkill(CastableSkill skill)
    {
        progress.skills.Add(skill);
        Save();
    }

    /// <summary>
    /// Gives the named skill this slot and frees the slot (0) on any other skill holding it: with A
    /// in 2 and B in 3, SetSkillSlot(3, "A") leaves A in 3 and B in 0.
    /// </summary>
    public void SetSkillSlot(byte slotIndex, string skillId)
    {
        foreach (var skill in progress.skills)
        {
            if (skill.skillData.skillId == skillId)
                skill.slotId = slotIndex;
            else if (skill.slotId == slotIndex)
                skill.slotId = 0;
        }
        Save();
    }

    public List<InventoryEntry> GetInventoryItems() => progress.inventory;

    public void AddInventoryItem(int slot, string itemId)
    {
        // Keeps one entry per slot, so adding to a taken slot replaces its item.
        progress.inventory.RemoveAll(entry => entry.Slot == slot);
        progress.inventory.Add(new InventoryEntry { Slot = slot, ItemId = itemId });
        Save();
    }

    public void RemoveInventoryItem(int slot)
    {
        progress.inventory.RemoveAll(entry => entry.Slot == slot);
        Save();
    }

    public List<QuestState> GetQuestStates() => progress.quests;

    public void AcceptQuest(QuestState state)
    {
        // Keeps one state per quest id, so accepting a quest again replaces its earlier state.
        progress.quests.RemoveAll(quest => quest.questId == state.questId);
        progress.quests.Add(state);
        Save();
    }
}
