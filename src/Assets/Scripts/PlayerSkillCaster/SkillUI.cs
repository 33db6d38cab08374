using System;
using UnityEngine.UIElements;

public class SkillUI : UIGroupBindable
{
    public static SkillUI Instance;

    public override void Bind(VisualElement root) => throw new NotImplementedException();

    public void ResetSkills() => throw new NotImplementedException();

    public void AddSkill(string skillId, CastableSkill skill) => throw new NotImplementedException();

    public void RemoveSkill(string skillId) => throw new NotImplementedException();

    public void SetOpen(bool open) => throw new NotImplementedException();

    public void Toggle() => throw new NotImplementedException();
}
