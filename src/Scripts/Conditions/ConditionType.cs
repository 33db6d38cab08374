/// <summary>
/// Three condition kinds, whose underlying values run from 0 in declaration order.
/// </summary>
public enum ConditionType
{
	Flag,
	MonstersSlayed,
	InventoryState
}
