/// <summary>
/// Screen and phase states numbered from 0; None is 26, so a zeroed State means Loading, not None.
/// </summary>
public enum State
{
	Loading,
	Menu,
	Password,
	Quit,
	GameSelection,
	GameSetup,
	Options,
	AudioOptions,
	Scores,
	FirstPlay,
	Achievements,
	SkirmishFame,
	MayhemFame,
	Ranks,
	Intro,
	Game,
	Paused,
	GameOver,
	Connection,
	PreLobby,
	FindGame,
	LobbySkirmish,
	LobbyMayhem,
	NetworkGameDead,
	PreGameOver,
	News,
	None,
	Customise,
	Themes,
	LevelFavourites,
	LevelGallery,
	LevelEditor,
	UserLevelsSearch
}
