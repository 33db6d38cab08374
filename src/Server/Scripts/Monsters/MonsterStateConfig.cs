/*
 * Asset data that MonsterController turns into a state machine: named states with an action,
 * transitions between state names under a condition, and the start state's name. Names must match
 * across all three.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Monster/Monster State Config")]
public class MonsterStateConfig : ScriptableObject
{
    public string startState;
    public List<MonsterStateDefinition> states;
    public List<MonsterTransitionDefinition> transitions;
}

[System.Serializable]
public class MonsterStateDefinition
{
    public string stateName;
    public MonsterActionType action;
}

[System.Serializable]
public class MonsterTransitionDefinition
{
    public string fromState;
    public string toState;
    public MonsterConditionType condition;
}
