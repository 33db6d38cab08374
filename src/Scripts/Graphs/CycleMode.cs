/// <summary>
/// Five cycling modes numbered 0 to 4, so Loop is the default value.
/// </summary>
public enum CycleMode
{
	Loop,
	PingPong,
	ReverseLoop,
	Random,
	RandomForceChange,
}
