/*
 * Tests of the game core. They check that settings survive Save and LoadSettings, that an
 * achievement is awarded once even across Setup calls, and that server replies and failures reach
 * DataConnection callbacks. They also check that empty scores and ratings replies are parsed
 * without adding bogus entries.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

public class CoreTests
{
	/// <summary>
	/// The discard only reads TestWorld.Server so its getter runs before Engine.Reset; xUnit builds
	/// a new instance for each test, so this runs before every test.
	/// </summary>
	public CoreTests() { _ = TestWorld.Server; Engine.Reset(); }

	[Fact]
	public void Settings_saved_in_one_run_are_loaded_in_the_next()
	{
		GameManager.settings.opt_playername = "ANNA";
		GameManager.settings.opt_volumeMusic = 0.25f;
		GameManager.settings.opt_playMode = PlayModes.Mayhem;
		GameManager.settings.opt_teams = true;
		GameManager.settings.Save();

		// A fresh Settings object drops the values set above, so the asserts pass only if
		// LoadSettings reads back what Save stored.
		GameManager.settings = new Settings();
		GameManager.LoadSettings();

		Assert.Equal("ANNA", GameManager.settings.opt_playername);
		Assert.Equal(0.25f, GameManager.settings.opt_volumeMusic);
		Assert.Equal(PlayModes.Mayhem, GameManager.settings.opt_playMode);
		Assert.True(GameManager.settings.opt_teams);
	}

	[Fact]
	public void An_achievement_is_awarded_only_the_first_time_even_after_a_restart()
	{
		AchievementManager.Setup();
		int before = AchievementManager.CountAll();
		Assert.True(AchievementManager.Award("WIN_ALL_LEVELS"));
		Assert.False(AchievementManager.Award("WIN_ALL_LEVELS"));

		// A second Setup stands for a restart; over both rounds the count grows by exactly one.
		AchievementManager.Setup();
		Assert.False(AchievementManager.Award("WIN_ALL_LEVELS"));
		Assert.Equal(before + 1, AchievementManager.CountAll());
	}

	[Fact]
	public void A_server_reply_reaches_its_callback_and_a_failed_request_reports_failure()
	{
		var results = new List<(string text, bool ok)>();
		WWWForm form = new WWWForm();
		form.AddField("userid", GameManager.personalIdentifier);
		CoroutineHandler.DataConnection(form, "http://levels.example/scores/get_level_names.php", (t, ok) => results.Add((t, ok)));
		// This page is expected to fail. The callbacks may arrive in either order, so the asserts
		// look for one success and one failure rather than checking positions.
		CoroutineHandler.DataConnection(new WWWForm(), "http://levels.example/scores/no_such_page.php", (t, ok) => results.Add((t, ok)));
		TestWorld.RunUntil(() => results.Count == 2);

		Assert.Contains(results, r => r.ok);
		Assert.Contains(results, r => !r.ok);
	}

	[Fact]
	public void An_empty_scores_against_reply_as_from_a_server_with_no_scores_adds_nothing()
	{
		int before = ScoreManager.localScores.Count;
		ScoreManager.AssignScoresAgainst(string.Empty);
		Assert.Equal(before, ScoreManager.localScores.Count);
	}

	[Fact]
	public void A_ratings_reply_with_no_ratings_or_a_trailing_comma_is_read_with_dot_decimal_averages_in_a_comma_locale()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// de-DE uses a comma as its decimal separator, so culture-dependent parsing would misread
		// "4.6"; the finally restores the culture even if parsing throws.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try {
			RatingManager.AssignRatings("0|0:0|");
			RatingManager.AssignRatings("3|2:10|L1:4.6:5,L2:2.5:0,");
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
		Assert.Equal(4, RatingManager.GetAverageRating("L1"));
		Assert.Equal(2, RatingManager.GetAverageRating("L2"));
		// The trailing comma must not produce an entry with an empty level name.
		Assert.DoesNotContain(RatingManager.ratings, r => r.level.Length == 0);
	}
}
