/*
 * Keeps the skill window in step with a list of skills keyed by id. Bind must run first, because
 * it finds the window and the list, and it starts the window hidden. Adding an id that is already
 * present updates its row in place, removing it drops the row, and each Update refreshes every
 * row's cooldowns.
 */
using System.Collections.Generic;
using UI.Controls;
using UnityEngine.UIElements;

public class SkillUI : UIGroupBindable
{
    public static SkillUI Instance;

    private DraggableWindow window;
    private VisualElement skillList;

    /// <summary>
    /// Holds exactly the rows in skillList, one per skill id.
    /// </summary>
    private readonly Dictionary<string, SkillListItem> skillListItems = new();

    public SkillUI()
    {
        // Instance refers to the most recently constructed SkillUI.
        Instance = this;
    }

    public override void Bind(VisualElement root)
    {
        window = root.Q<DraggableWindow>("window");
        skillList = root.Q<VisualElement>("skillList");

        window.Title = "Skills";
        window.Hide();
    }

    private void Update()
    {
        foreach (SkillListItem item in skillListItems.Values)
        {
            item.UpdateCooldowns();
        }
    }

    public void ResetSkills()
    {
        skillList.Clear();
        skillListItems.Clear();
    }

    public void AddSkill(string skillId, CastableSkill skill)
    {
        if (skillListItems.TryGetValue(skillId, out SkillListItem item))
        {
            item.UpdateSkill(skill);
            return;
        }
        item = new SkillListItem(skill);
        skillListItems[skillId] = item;
        skillList.Add(item);
    }

    public void RemoveSkill(string skillId)
    {
        // An unknown id changes nothing.
        if (skillListItems.Remove(skillId, out SkillListItem item))
        {
            skillList.Remove(item);
        }
    }

    public void SetOpen(bool open)
    {
        if (open)
        {
            window.Show();
        }
        else
        {
            window.Hide();
        }
    }

    public void Toggle()
    {
        window.Toggle();
    }
}
