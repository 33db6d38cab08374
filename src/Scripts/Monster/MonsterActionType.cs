/// <summary>
/// Monster action kinds, where None is 0 and so the default.
/// </summary>
public enum MonsterActionType {
    None,
    MoveTowardsPlayer,
    FleeFromPlayer,
}
