/*
 * Tests of the start and the menu pages. Most tests start the game through TestWorld.StartGame on
 * emptied PlayerPrefs, drive it with Player commands through TestWorld.Do and then check
 * GameManager.GameState, the controls Program.Find sees, the settings or the screen size. The
 * "wait 1.5" steps give each page change time to finish before its state is read.
 */
using UnityEngine;
using Xunit;

public class StartAndMenuTests
{
	[Fact]
	public void The_start_shows_the_splash_then_the_main_menu()
	{
		// The Boot scene is loaded by hand and run for only two frames, so the splash can be
		// checked before StartGame resets the engine and starts again.
		Scenes.RegisterAll();
		Engine.Reset();
		Engine.LoadScene(Scenes.Boot);
		Engine.Frames(2);
		Assert.Equal(Scenes.Boot, Engine.SceneName);

		TestWorld.StartGame();
		Assert.Equal(State.Menu, GameManager.GameState);
		foreach (string button in new[] { "DEFENSE", "SKIRMISH", "MAYHEM", "LEVEL EDITOR", "OPTIONS" })
			Assert.NotNull(Program.Find(button));

		// the title music fades in: both channels, the one queued next too, at the music volume
		TestWorld.RunUntil(() => !_MusicManager.inst.switchingTheme, 10);
		// Each channel is checked only once switchingTheme is false, when the fade has reached the
		// music volume.
		foreach (AudioSource channel in _MusicManager.inst.levelMusicTrack)
			Assert.Equal(GameManager.settings.opt_volumeMusic, channel.volume);
	}

	[Fact]
	public void Each_menu_page_opens_from_the_main_page_and_goes_back()
	{
		TestWorld.StartGame();
		string[] buttons = { "USER LEVELS", "THEMES", "SCORES", "NEWS", "ACHIEVEMENTS", "EXTRAS", "OPTIONS" };
		// Each state must stay at the same index as the button that opens it.
		State[] pages = { State.LevelGallery, State.Themes, State.Scores, State.News, State.Achievements, State.Customise, State.Options };
		for (int i = 0; i < buttons.Length; i++) {
			TestWorld.Do("click " + buttons[i], "wait 1.5");
			Assert.Equal(pages[i], GameManager.GameState);
			TestWorld.Do("click BACK", "wait 1.5");
			Assert.Equal(State.Menu, GameManager.GameState);
		}
	}

	[Fact]
	public void A_themes_page_with_no_themes_on_it_is_ready_and_empty()
	{
		TestWorld.StartGame();
		TestWorld.Do("click THEMES", "wait 1.5");
		Assert.Equal(2, LevelThemes.levelThemeGallery.Count);
		// The assignment sets galleryPage and passes the same value, 1, to the load.
		LevelThemes.LoadLevelThemes(LevelThemes.galleryPage = 1);	// as NEXT does; the server's two themes are all on the first page
		TestWorld.RunUntil(() => LevelThemes.galleryReady, 5);
		Assert.Empty(LevelThemes.levelThemeGallery);
		Assert.NotNull(Program.Find("CURRENT THEME: NONE"));
	}

	[Fact]
	public void The_options_page_and_the_main_page_stay_inside_the_window_at_every_offered_size()
	{
		TestWorld.StartGame();
		// Every control's right and bottom edge must lie within the window; a failure names the
		// width and the control.
		void Inside() => Assert.All(GUI.LastPass, c => Assert.True(c.ScreenRect.xMax <= Screen.width && c.ScreenRect.yMax <= Screen.height, Screen.width + " " + c));
		// Each size is checked on the options page and again on the main page after BACK.
		foreach (string size in new[] { "1920x1080", "1280x720", "1024x768" }) {
			TestWorld.Do("click OPTIONS", "wait 1.5", "click " + size, "wait 1");
			Inside();
			TestWorld.Do("click BACK", "wait 1.5");
			Inside();
		}
	}

	[Fact]
	public void The_window_size_and_full_screen_chosen_in_the_options_are_kept_at_the_next_start()
	{
		TestWorld.StartGame();
		TestWorld.Do("click OPTIONS", "wait 1.5", "click 1280x720", "wait 1", "click FULL SCREEN", "wait 1");
		// With false, PlayerPrefs are kept, so only the saved choices can give these values.
		TestWorld.StartGame(false);
		Assert.Equal(1280, Screen.width);
		Assert.Equal(720, Screen.height);
		Assert.True(Screen.fullScreen);
	}

	[Fact]
	public void The_profile_page_keeps_a_player_without_a_name_until_one_is_typed()
	{
		TestWorld.StartGame();
		// Leaving the profile without a name lands on Ranks rather than the menu.
		TestWorld.Do("click PROFILE", "wait 1.5", "click BACK", "wait 1.5");
		Assert.Equal(State.Ranks, GameManager.GameState);
		TestWorld.Do("type 0 ANNA", "click BACK", "wait 1.5");
		Assert.Equal(State.Menu, GameManager.GameState);
		Assert.Equal("ANNA", GameManager.settings.opt_playername);
	}

	[Fact]
	public void Play_starts_the_chosen_level()
	{
		TestWorld.StartGame();
		TestWorld.Do("click DEFENSE", "click HELLO", "click PLAY", "wait 1.5");
		Assert.Equal(State.GameSelection, GameManager.GameState);
		TestWorld.Do("click PLAY");
		TestWorld.RunUntil(() => Engine.SceneName == "_Level_HELLO", 10);
		Assert.Equal("HELLO", GameManager.settings.opt_levelname);
	}
}
