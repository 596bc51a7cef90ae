/// <summary>
/// Agent behaviour states, with None as the zero default.
/// </summary>
public enum AgentState {
	None,
	Walking,
	Climbing,
	Defending,
	Stealing,
	Healing,
	Hold
}
