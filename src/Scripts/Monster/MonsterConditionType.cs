/// <summary>
/// Two monster condition kinds, where PlayerTooClose is 0 and so the default.
/// </summary>
public enum MonsterConditionType {
	PlayerTooClose,
	PlayerTooFar,
}
