using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The level editor (main menu, LEVEL EDITOR) and the user levels of the menu (USER LEVELS).
/// Blocks are clicked where the editor camera shows their tops; a new 9x9 grid spans x and z -4..4.
/// </summary>
public class EditorTests
{
	// The width and height minus buttons of the new-level panel
	static readonly string[] nineByNine = Enumerable.Repeat(new[] { "clickat 290 405", "clickat 460 405" }, 4).SelectMany(c => c).ToArray();

	static LevelGenerator Editor { get { return LevelGenerator.inst; } }

	// A click on the top of the block at x, z whose top is at height top.
	static string Top(float x, float z, float top)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(x, top, z));
		return string.Format(CultureInfo.InvariantCulture, "clickat {0} {1}", p.x, p.y);
	}

	// From the main menu into the editor, past the welcome text, to a new 9x9 level of the given mode.
	static void NewLevel(string name, string mode = "DEFENSE")
	{
		TestWorld.StartGame();
		TestWorld.Do("click LEVEL EDITOR", "wait 2", "click START EDITING", "click NEW", "wait 0.2");
		TestWorld.Do(nineByNine);
		TestWorld.Do("click " + mode, "type 0 " + name, "type 1 ANNA", "wait 0.2", "click CREATE", "wait 0.5");
		Assert.Equal(name, Editor.currentLevel.name);
	}

	// Raises the blocks at x = 0 for each z (from the back, so none hides the next), then puts the
	// player base on z = baseZ and the enemy base on z = enemyZ.
	static void PathAndBases(int[] raise, int baseZ, int enemyZ)
	{
		TestWorld.Do("click SCULPT");
		TestWorld.Do(raise.Select(z => Top(0, z, 1)).ToArray());
		TestWorld.Do("click SCULPT", "click BASES", Top(0, baseZ, 2), "click ENEMY", Top(0, enemyZ, 2), "click BASES");
	}

	// A request of the game's own kind to the level server; the reply text.
	static string Ask(string page, params string[] fields)
	{
		WWWForm form = new WWWForm();
		for (int i = 0; i < fields.Length; i += 2)
			form.AddField(fields[i], fields[i + 1]);
		string reply = null;
		CoroutineHandler.DataConnection(form, "http://levels.example/scores/" + page, (text, ok) => reply = ok ? text : "FAILED " + text);
		TestWorld.RunUntil(() => reply != null, 10);
		return reply;
	}

	[Fact]
	public void A_Defense_level_built_with_the_tools_is_saved_published_found_in_the_gallery_and_played()
	{
		NewLevel("PATHWAY");
		Assert.Equal(81, Editor.tiles.Count);
		TestWorld.Do("click SCULPT", Top(0, 3, 1), Top(0, 2, 1), Top(0, 1, 1), "click SCULPT");
		// FLOAT: drop a block over (-2, 2), lower it (down arrow), then float the path block (0, 0) up (up arrow)
		TestWorld.Do("click FLOAT", Top(-2, 2, 1), "clickat 320 541", Top(-2, 2, 4), "clickat 270 541", Top(0, 0, 1), "click FLOAT");
		Assert.Contains(Editor.tiles, t => t.name == "56" && t.transform.localPosition.y == 2f);
		TestWorld.Do("click ERASE", Top(-2, 2, 3), "click ERASE");
		PathAndBases(new[] { -1, -2, -3 }, -3, 3);
		Assert.Single(Editor.bases);
		Assert.Single(Editor.spawners);
		Assert.Equal(82, Editor.tiles.Count);		// the floated block left a floor block behind; the dropped one is gone

		// SAVE: a new level takes the server's id, and its pictures are kept and uploaded under it
		TestWorld.Do("click SAVE", "wait 8");
		int id = Editor.currentLevel.id;
		Assert.True(id > 0);
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, id + ".png")));
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "high_" + id + ".png")));
		using (WWW thumb = new WWW("http://levels.example/scores/levels/thumbs/" + id + ".jpg")) {
			TestWorld.RunUntil(() => thumb.isDone, 10);
			Assert.True(string.IsNullOrEmpty(thumb.error));
		}

		// PUBLISH: the test passes, MAKE PUBLIC, then PUBLISH in the question box
		TestWorld.Do("click PUBLISH", "wait 8", "click MAKE PUBLIC", "wait 0.2");
		TestWorld.Do("clickat 460 250", "wait 6");
		Assert.Contains("40_1|", Editor.currentLevel.placementdata);

		// EXIT to the menu, the level in the gallery; EDIT opens it in the editor
		TestWorld.Do("click EXIT", "click EXIT", "wait 3", "click GALLERY", "wait 2", "click PATHWAY", "wait 1", "click EDIT", "wait 3");
		Assert.Equal("__LevelEditorNew", Engine.SceneName);
		Assert.Equal("PATHWAY", Editor.currentLevel.name);
		Assert.Single(Editor.bases);
		TestWorld.Do("click EXIT", "click EXIT", "wait 3", "click GALLERY", "wait 2", "click PATHWAY", "wait 1", "click PLAY", "wait 3", "click PLAY");
		TestWorld.RunUntil(() => Engine.SceneName == "__Level_UserGenerated" && Level.inst != null && Program.Find("START") != null, 15);

		// Built from its leveldata: every placement key names a block of the level, the floated one too
		Assert.Single(Level.inst.baseLocations);
		Assert.Equal(5, Level.inst.gridCanPlace.Count);
		foreach (string key in Level.inst.gridCanPlace.Keys)
			Assert.True(GameObject.Find(key) != null, "no block " + key);
		Assert.True(Level.inst.CanPlace("40_1"));

		// and played: the enemies walk out
		TestWorld.Do("wait 2", "click START");
		TestWorld.RunUntil(() => {
			if (Program.Find("OK") != null)
				Program.Run("click OK");		// the first-play hints
			return Level.inst.agentUpdates.Count > 0;
		}, 30);
	}

	[Fact]
	public void A_level_whose_enemy_base_cannot_reach_the_player_base_is_refused()
	{
		NewLevel("ISLANDS");
		PathAndBases(new[] { 3, 2, -2, -3 }, -3, 3);
		TestWorld.Do("click PUBLISH", "wait 8");
		Assert.Null(Program.Find("MAKE PUBLIC"));
		Assert.Contains(GUI.LastPass, c => c.Text != null && c.Text.Contains("ENEMY BASE #1 CANNOT REACH PLAYER BASE!"));
		TestWorld.Do("click CONTINUE EDITING", "wait 0.2");
		Assert.Equal(1, Editor.currentLevel.status);
		Assert.NotNull(Program.Find("PUBLISH"));

		// a flat level, no block raised: no position to check, and its bases are refused all the same
		NewLevel("FLATLAND");
		TestWorld.Do("click BASES", Top(0, -3, 1), "click ENEMY", Top(0, 3, 1), "click BASES", "click PUBLISH", "wait 8");
		Assert.Single(Editor.spawners);
		Assert.Contains(GUI.LastPass, c => c.Text != null && c.Text.Contains("ENEMY BASE #1 CANNOT REACH PLAYER BASE!"));
		Assert.NotNull(Program.Find("CONTINUE EDITING"));
	}

	[Fact]
	public void A_new_level_is_9_to_25_blocks_wide_and_high_and_at_least_13_for_Mayhem()
	{
		TestWorld.StartGame();
		TestWorld.Do("click LEVEL EDITOR", "wait 2", "click START EDITING", "click HELP", "wait 0.2");
		Assert.NotNull(Program.Find("WELCOME TO THE LEVEL EDITOR"));
		TestWorld.Do("click START EDITING", "click NEW", "wait 0.2");
		TestWorld.Do(Enumerable.Repeat("clickat 290 405", 6).ToArray());	// width down from 13
		TestWorld.Do(Enumerable.Repeat("clickat 560 405", 14).ToArray());	// height up from 13
		Assert.NotNull(Program.Find("9"));
		Assert.NotNull(Program.Find("25"));
		TestWorld.Do("click MAYHEM", "wait 0.2", "clickat 290 405", "type 0 BIGONE", "type 1 ANNA", "wait 0.2", "click CREATE", "wait 0.5");
		Assert.Equal(13 * 25, Editor.tiles.Count);
	}

	[Fact]
	public void Level_and_author_names_that_are_short_rude_or_taken_are_refused()
	{
		NewLevel("TAKENNAME");
		TestWorld.Do("click SAVE", "wait 8");
		TestWorld.Do("click EXIT", "click EXIT", "wait 3", "click LEVEL EDITOR", "wait 2", "click NEW", "wait 0.2");

		foreach (string[] names in new[] { new[] { "AB", "ANNA" }, new[] { "BULLSHITTER", "ANNA" }, new[] { "A:B:C", "ANNA" },
			new[] { "TAKENNAME", "ANNA" }, new[] { "GOODNAME", "DICKHEAD" }, new[] { "GOODNAME", " ANNA" } }) {
			TestWorld.Do("type 0 " + names[0], "type 1 " + names[1], "wait 0.2", "click CREATE", "wait 0.2");
			Assert.Null(Editor.currentLevel);
			Assert.NotNull(Program.Find("CREATE"));
		}
		TestWorld.Do("type 0 GOODNAME", "type 1 ANNA", "wait 0.2", "click CREATE", "wait 0.2");
		Assert.Equal("GOODNAME", Editor.currentLevel.name);
	}

	[Fact]
	public void Publishing_needs_the_bases_and_unit_locations_of_the_mode()
	{
		// Defense without an enemy base: only the requirements
		NewLevel("NOENEMY");
		TestWorld.Do("click SCULPT", Top(0, 0, 1), "click SCULPT", "click BASES", Top(0, 0, 2), "click BASES", "click PUBLISH", "wait 1");
		Assert.NotNull(Program.Find("PUBLISHING REQUIREMENTS!"));
		Assert.Null(Program.Find("MAKE PUBLIC"));

		// Skirmish: a band two blocks wide, the bases at its ends, then the LOCATION tool on the others
		NewLevel("TWOLANES", "SKIRMISH");
		TestWorld.Do("click SCULPT");
		for (int z = 3; z >= -3; z--)
			TestWorld.Do(Top(0, z, 1), Top(1, z, 1));
		TestWorld.Do("click SCULPT", "click BASES", Top(0, -3, 2), "click ENEMY", Top(0, 3, 2), "click BASES", "click LOCATION");
		TestWorld.Do(Enumerable.Range(-3, 7).Select(z => Top(1, z, 2)).Concat(Enumerable.Range(-2, 4).Select(z => Top(0, z, 2))).ToArray());
		TestWorld.Do("click LOCATIONS", "click PUBLISH", "wait 1");
		Assert.Equal(11, Editor.locations.Count);
		Assert.NotNull(Program.Find("MINIMUM OF 12 LOCATIONS"));

		TestWorld.Do("click CONTINUE", "click LOCATION", Top(0, 2, 2), "click LOCATIONS", "click PUBLISH", "wait 10", "click MAKE PRIVATE", "wait 8");
		string level = Ask("get_level.php", "levelid", Editor.currentLevel.id.ToString());
		Assert.Contains("\"status\":2", level);
		Assert.Equal(13, Editor.currentLevel.placementdata.Split('|').Length);	// 12 locations and "OK"
	}

	[Fact]
	public void Own_levels_are_renamed_loaded_for_editing_and_deleted()
	{
		NewLevel("FIRSTONE");
		PathAndBases(new[] { 0 }, 0, 0);		// the enemy base takes the player base's place on the one block
		Assert.Empty(Editor.bases);
		Assert.Single(Editor.spawners);
		TestWorld.Do("click BASES", "click PLAYER", Top(0, 0, 2), "click BASES");
		Assert.Single(Editor.bases);
		Assert.Empty(Editor.spawners);
		TestWorld.Do("click SAVE", "wait 8", "click RENAME", "wait 0.2", "type 0 RENAMED", "wait 0.2", "click RENAME", "wait 0.2", "click SAVE", "wait 8");
		int renamed = Editor.currentLevel.id;
		TestWorld.Do("click NEW", "wait 0.2", "click IGNORE", "type 0 SECONDONE", "wait 0.2", "click CREATE", "wait 0.5", "click SAVE", "wait 8");

		// LOAD lists both; a click rebuilds the level, its base standing on its block again
		TestWorld.Do("click LOAD", "wait 1");
		Assert.NotNull(Program.Find("SECONDONE"));
		TestWorld.Do("click RENAMED", "wait 0.5");
		Assert.Equal(renamed, Editor.currentLevel.id);
		Assert.Contains(Editor.tiles, t => t.name == "40" && t.transform.localScale.y == 2f);
		TestWorld.Do("click ERASE", Top(0, 0, 2), "click ERASE");
		Assert.Empty(Editor.bases);

		TestWorld.Do("click DELETE", "wait 0.2", "click DELETE", "wait 1");
		Assert.Null(Editor.currentLevel);
		Assert.DoesNotContain("RENAMED", Ask("get_users_levels.php", "userid", GameManager.personalIdentifier, "auth", "USER_AUTH_PLACEHOLDER"));
		TestWorld.Do("click LOAD", "wait 1");
		Assert.NotNull(Program.Find("SECONDONE"));
		Assert.Null(Program.Find("RENAMED"));
	}
}
