using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DialogueCondition
{
    public DialogueData dialogue;
    public QuestData requiredQuest;
    public bool requireCompleted;
    public bool requireAccepted;
}

[CreateAssetMenu(menuName = "Dialogue/Dialogue Data")]
public class DialogueData : ScriptableObject
{
    /// <summary>
    /// Folder under a Resources directory, passed to Resources.LoadAll.
    /// </summary>
    public const string DIALOGUE_PATH = "Quests & Dialogue";
    [SerializeReference] public List<DialogueNode> nodes = new();
    public string dialogueId; // Unique ID for this dialogue
    public string entryNodeId; // The starting node for this dialogue

    /// <summary>
    /// Static cache shared by all assets. It stays null until the first load.
    /// </summary>
    private static Dictionary<string, DialogueData> dialogueDatabase;

    /// <summary>
    /// Loads all DialogueData assets from Resources/Quests & Dialogue into a dictionary for quick lookup.
    /// This should be called once at startup or before using GetDialogue.
    /// </summary>
    public static void LoadDialogueDatabase()
    {
        // The cache is rebuilt from scratch on every call.
        dialogueDatabase = new Dictionary<string, DialogueData>();
        DialogueData[] allDialogues = Resources.LoadAll<DialogueData>(DIALOGUE_PATH);
        foreach (var dialogue in allDialogues)
        {
            // Assets with a blank id are logged and left out of the database.
            if (string.IsNullOrWhiteSpace(dialogue.dialogueId))
            {
                Debug.LogError("Dialogue ID is empty or null for dialogue: " + dialogue.name + ". Please assign a unique ID.");
                continue;
            }
            // On a duplicate id the asset loaded first is kept and later ones are ignored.
            if (dialogueDatabase.ContainsKey(dialogue.dialogueId))
            {
                Debug.LogError("Duplicate dialogue ID found: " + dialogue.dialogueId + ". Please ensure all dialogue IDs are unique.");
                continue;
            }
            dialogueDatabase[dialogue.dialogueId] = dialogue;
        }
        Debug.Log($"Loaded {dialogueDatabase.Count} dialogues into the database");
    }

    /// <summary>
    /// Gets a DialogueData asset by its unique ID. Loads the database if needed.
    /// </summary>
    public static DialogueData GetDialogue(string dialogueId)
    {
        if (dialogueDatabase == null)
        {
            LoadDialogueDatabase();
        }
        // Throws KeyNotFoundException for an unknown id. Use TryGetDialogue when the id may be
        // absent.
        return dialogueDatabase[dialogueId];
    }

    /// <summary>
    /// Tries to get a DialogueData asset by its unique ID. Loads the database if needed.
    /// </summary>
    public static bool TryGetDialogue(string dialogueId, out DialogueData dialogue)
    {
        if (dialogueDatabase == null)
        {
            LoadDialogueDatabase();
        }
        return dialogueDatabase.TryGetValue(dialogueId, out dialogue);
    }

    public static string NewGuid()
    {
        // Format "N" gives 32 hex digits without hyphens.
        return Guid.NewGuid().ToString("N");
    }
}
