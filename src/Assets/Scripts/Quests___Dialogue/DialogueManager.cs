/*
 * Runs the client side of an NPC conversation in a UI Toolkit panel. Bind caches the panel's
 * elements and hides it, so it must run before the other methods. DisplayNode receives a dialogue
 * ID and a node ID, starts that dialogue if it is not the current one, and renders a text node as
 * a Continue button or a choice node as one button per choice. Each button calls Proceed, which
 * asks the server for the next node through the local player's PlayerDialogueServerHandler.
 */
using System;
using System.Collections.Generic;
using Mirror;
using Decay.Dialogue;
using UnityEngine;
using UnityEngine.UIElements;

public class DialogueManager : UIGroupBindable
{
    public static DialogueManager Instance;


    /// <summary>
    /// Conversation state shared by DisplayNode, Proceed and FindNode; EndDialogue sets all three
    /// back to null.
    /// </summary>
    DialogueData currentData;
    DialogueNode currentNode;
    NPCInteraction currentInteraction;


    VisualElement root;
    Label dialogueText;
    Image npcPortrait;
    VisualElement choicesContainer;
    
    public DialogueManager()
    {
        Instance = this;
    }
    
    
    public override void Bind(VisualElement root)
    {
        this.root = root;
        root.focusable = true;
        dialogueText = root.Q<Label>("dialogueText");
        npcPortrait = root.Q<Image>("npcPortrait");
        choicesContainer = root.Q<VisualElement>("choicesContainer");
        root.style.display = DisplayStyle.None;
    }

    public void StartDialogue(NPCInteraction interaction,DialogueData data, string startNodeId)
    {
        currentData = data;
        currentInteraction = interaction;
        // Must come after currentData is assigned, because FindNode searches it.
        currentNode = FindNode(startNodeId);
        npcPortrait.sprite = interaction.npcPortraitSprite;
        Show();
    }
    public void EndDialogue()
    {
        currentData = null;
        currentNode = null;
        currentInteraction = null;
        npcPortrait.sprite = null;
        dialogueText.text = string.Empty;
        ClearChoices();
        Hide();
    }

    public void Proceed(int? choiceIndex = null)
    {
        // Disabling the buttons first stops a second click from sending another request before the
        // server answers; DisplayNode enables them again.
        choicesContainer.SetEnabled(false);
        //send a message to the server
        
        var playerDialogueServerHandler = Mirror.NetworkClient.localPlayer.GetComponent<PlayerDialogueServerHandler>();
        //find the npc that we are interacting with
        var npcIdentity = currentInteraction.GetComponent<NetworkIdentity>();
        //send the choice and the npc Id to the server
        playerDialogueServerHandler.CmdRequestNextNode(npcIdentity, choiceIndex);
    }

    public void DisplayNode(NetworkIdentity npcIdentity, string dialogueId, string nextNodeId)
    {
        //server sends the dialogueId of the node to the client 
        //client displays the node
        //client sends a message to proceed to the next node

        //get the dialogue data
        if (currentData == null || currentData.dialogueId != dialogueId)
        {
            // When no dialogue is active or the ID differs, a fresh dialogue starts and the NPC's
            // NPCInteraction supplies the portrait. If the ID is unknown, the method returns and
            // the panel and buttons are left as they were.
            if (!DialogueData.TryGetDialogue(dialogueId, out var dialogue))
            {
                Debug.LogError("Dialogue " + dialogueId + " not found in database");
                return;
            }

            var interaction = npcIdentity.GetComponent<NPCInteraction>();
            StartDialogue(interaction, dialogue, nextNodeId);
        }

        choicesContainer.SetEnabled(true);
            
        // FindNode returns null when no node has this ID, which falls through to EndDialogue
        // below.
        var nextNode = FindNode(nextNodeId);
        currentNode = nextNode;
        if (nextNode is TextNode textNode)
        {
            // The Continue button calls Proceed with no index, so the server receives a null
            // choice.
            ShowText(textNode.text, () => Proceed());
            return;
        }
        else if (nextNode is ChoiceNode choiceNode)
        {
            ShowChoices(choiceNode.prompt,choiceNode.choices, (selectedIndex) => Proceed(selectedIndex));
            return;
        }
        else if (nextNode != null)
        {
            Debug.LogError($"Unknown node type: {nextNode.GetType()}");
        }
        EndDialogue();
    }

    DialogueNode FindNode(string id)
    {
        return currentData.nodes.Find(n => n.id == id);
    }


    public void Show()
    {
        root.style.display = DisplayStyle.Flex;
        root.BringToFront();
    }


    public void Hide()
    {
        root.style.display = DisplayStyle.None;
        root.SendToBack();
    }

    internal void Toggle()
    {
        if (root.resolvedStyle.display == DisplayStyle.Flex)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }



    public void ShowText(string text, Action onContinue)
    {
        ClearChoices();
        dialogueText.text = text;
        AddChoice("Continue", () => onContinue());
    }



    public void ShowChoices(string prompt,List<ChoiceNode.Choice> choices, Action<int> onChoiceSelected)
    {
        dialogueText.text = prompt;
        ClearChoices();

        for (int i = 0; i < choices.Count; i++)
        {
            int index = i; // AVOID closure issue
            // Each button passes its own index, e.g. 0, 1 and 2 for three choices; capturing i
            // directly would make every button pass 3, the value i ends at.
            AddChoice(choices[i].text, () => onChoiceSelected(index));
        }
    }


    void AddChoice(string text, Action callback)
    {
        var btn = new Button(callback) { text = text };
        btn.AddToClassList("button");
        btn.AddToClassList("choice-button");
        choicesContainer.Add(btn);
    }

    void ClearChoices()
    {
        choicesContainer.Clear();
    }
}
