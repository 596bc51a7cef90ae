/// <summary>
/// Six team identifiers, TeamA through TeamF, numbered 0 to 5.
/// </summary>
public enum Side		{ TeamA, TeamB, TeamC, TeamD, TeamE, TeamF };
