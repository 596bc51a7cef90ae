/// <summary>
/// Game mode rule sets numbered 0 to 6; Classic is the default value.
/// </summary>
public enum GameModes
{
	Classic,
	LimitedPlayers,
	LimitedCubes,
	JustRockets,
	Endless,
	SuddenDeath,
	KillSpawn
}
