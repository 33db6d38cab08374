using System;
using UnityEngine.UIElements;

public class SkillBarUI : UIGroupBindable
{
    public static SkillBarUI Instance;

    public override void Bind(VisualElement root) => throw new NotImplementedException();

    public void PutSkillInSlot(byte slot, CastableSkill skill, bool sendToServer) => throw new NotImplementedException();

    public void RemoveSkillFromSlot(byte slot) => throw new NotImplementedException();

    public PlayerSkillCaster GetCaster() => throw new NotImplementedException();
}
