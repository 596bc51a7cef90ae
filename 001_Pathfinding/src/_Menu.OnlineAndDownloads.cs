/*
 * Draws the two online game ladders and runs the network, theme and user-level requests that the
 * menu pages start. Each room name is a comma list that the ladders split into level, host, flag
 * code, platform index, wave index and further fields. Joining a room whose level id field is
 * above -1 first downloads that level through GrabSelectedLevelNetwork. Its callback then joins
 * the room, using the name and host kept in tempGameName and tempUsername. A private room asks for
 * a password, hashes it with a field of the room name and compares the result with the hash stored
 * there. LoadTheme fetches a theme image into GameManager.customTheme and falls back to the
 * default theme on any error.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

public partial class _Menu : Photon.MonoBehaviour
{
	void DoSkirmishLadder()
	{
		// Rects inside the group are relative to its top left corner, which sits 648 left of
		// roomListT's x.
		GUI.BeginGroup(new Rect(roomListT.position.x - 648, sHeight / 2 - 190, 650, 290));
		GUI.Box(new Rect(0, 0, 650, 280), string.Empty);
		GUI.Label(new Rect(15, 6, 480, 30), string.Format("{0} SKIRMISH GAMES", _NetworkManager.inst.roomListSkirmish.Count), "UI_LEFT_10");
		
		GUI.Label(new Rect(4, 35, 642, 20), string.Empty, "black");
		GUI.Label(new Rect(4, 35, 642, 20), string.Empty, "black");
		
		GUI.Label(new Rect(15, 41, 190, 20), "LEVEL", "UI_LEFT_8");
		// skirmishPasswordRoom holds the hash of the room whose password is being typed. While it
		// is set, the header swaps HOST and WAVES for a PASSWORD column.
		if (skirmishPasswordRoom.Length == 0)
		{
			GUI.Label(new Rect(250, 41, 50, 20), "HOST", "UI_LEFT_8");
			GUI.Label(new Rect(390, 41, 50, 20), "WAVES", "UI_Center_8_Mid");
		}
		else
		{
			GUI.Label(new Rect(280, 41, 150, 20), "PASSWORD", "UI_Center_8_Mid");
		}		
		
		if (_NetworkManager.inst.roomListSkirmish.Count > 0)
		{
			// The content height allows 36 per room while rows step by 34, so the scroll area
			// reaches a little past the last row.
			scrollPos = GUI.BeginScrollView(new Rect(0, 60, 640, 210), scrollPos, new Rect(0, 0, 600, 36 * _NetworkManager.inst.roomListSkirmish.Count));
			var yPos = 0;	

			foreach (var game in _NetworkManager.inst.roomListSkirmish)
			{
				// Skirmish room names split into these fields: 0 level, 1 host, 2 flag code, 3
				// index into platforms, 4 index into numWaves, 5 the value hashed with the
				// password, 6 the password hash (empty for an open room), 7 the mID level id.
				var details = game.name.Split(","[0]);
				
				var aTexture = (Texture2D)Resources.Load("Flags/" + details[2], typeof(Texture2D));
				if (aTexture == null)
				{
					aTexture = emptyFlag;
				}				
				
				GUI.Label(new Rect(4, 0 + yPos, 600, 28), string.Empty, "black");
				GUI.Label(new Rect(15, 10 + yPos, 250, 32), details[0].ToUpper(), "UI_Left_8");
				GUI.DrawTexture(new Rect(180, 0 + yPos, 28, 28), aTexture);
				// Field 3 is parsed as an index into _NetworkManager.inst.platforms, so it must be
				// a number within that array.
				GUI.DrawTexture(new Rect(210, -2 + yPos, 32, 32), _NetworkManager.inst.platforms[Convert.ToInt32(details[3])]);
				if (skirmishPasswordRoom.Length == 0)
				{
					GUI.Label(new Rect(250, 10 + yPos, 150, 32), details[1].ToUpper(), "UI_Left_8");
					GUI.Label(new Rect(390, 10 + yPos, 50, 32), _NetworkManager.inst.numWaves[Convert.ToInt32(details[4])], "UI_Center_8_Mid");
					
					if (details[6].Length > 0)
					{
						GUI.DrawTexture(new Rect(490, 2 + yPos, 24, 24), padlock);
					}
				}				
				
				// The password row is chosen by hash, so every listed room whose field 6 equals
				// skirmishPasswordRoom shows the entry field.
				if (skirmishPasswordRoom.Length > 0 && skirmishPasswordRoom == details[6])
				{
					// The entry is upper-cased every frame and capped at 12 characters, so the
					// hash is always taken over upper-case text.
					skirmishPassword = GUI.TextField(new Rect(280, 0 + yPos, 150, 28), skirmishPassword.ToUpper(), 12);
					if (GUI.Button(new Rect(440, 0 + yPos, 70, 28), "GO"))
					{
						// The typed text is hashed with field 5 and compared with field 6. A
						// mismatch clears both the entry and the chosen room, which closes the
						// prompt.
						if (skirmishPasswordRoom == _NetworkManager.PasswordHash(skirmishPassword, details[5]))
						{
							_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
							var mID = Convert.ToInt32(details[7]);
							// An mID of 0 or more means the user level must be downloaded before
							// joining. tempGameName and tempUsername carry the room to
							// GrabSelectedLevelNetworkComplete, which makes the join.
							if (mID > -1)
							{
								tempGameName = game.name;
								tempUsername = details[1].ToUpper();
								GrabSelectedLevelNetwork(mID);
							}
							else
							{
								_NetworkManager.inst.JoinGame(game.name, details[1].ToUpper());
							}
						}
						else
						{
							_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
							skirmishPassword = string.Empty;
							skirmishPasswordRoom = string.Empty;
						}
					}
					if (GUI.Button(new Rect(520, 0 + yPos, 90, 28), "CANCEL"))
					{
						_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
						skirmishPassword = string.Empty;
						skirmishPasswordRoom = string.Empty;
					}					
				}
				else
				{
					// A full room shows FULL and offers no button.
					if(game.playerCount < game.maxPlayers)
					{
						
						if (details[6].Length > 0)
						{
							if (GUI.Button(new Rect(520, 0 + yPos, 90, 28), "PRIVATE")) // join
							{
								_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
								// PRIVATE only opens the password prompt for this room; joining
								// waits for a correct GO.
								skirmishPasswordRoom = details[6];
							}
						}
						else
						{
							if (GUI.Button(new Rect(520, 0 + yPos, 90, 28), "JOIN")) // join
							{
								_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
								var mID = Convert.ToInt32(details[7]);
								if (mID > -1)
								{
									tempGameName = game.name;
									tempUsername = details[1].ToUpper();
									GrabSelectedLevelNetwork(mID);
								}
								else
								{
									_NetworkManager.inst.JoinGame(game.name, details[1].ToUpper());
								}
							}
							
						}
						
					}
					else
					{
						GUI.Label(new Rect(620, 0 + yPos, 80, 32), "FULL", "BOX");
					}						
				}

				
				yPos += 34;
			}
			GUI.EndScrollView();
		}
		else
		{
			GUI.Label(new Rect(0, 120, 640, 20), "THIS GAMES LIST WILL AUTO REFRESH", "UI_Center_8_Mid");
		}
		GUI.EndGroup();
	}

	void DoMayhemLadder()
	{
		GUI.BeginGroup(new Rect(roomListT.position.x - 2, sHeight / 2 - 190, 750, 290));
		GUI.Box(new Rect(0, 0, 750, 280), string.Empty);
		GUI.Label(new Rect(0, 6, 740, 30), string.Format("{0} MAYHEM GAMES", _NetworkManager.inst.roomListMayhem.Count), "UI_RIGHT_10");
		GUI.Label(new Rect(4, 35, 742, 20), string.Empty, "black");
		GUI.Label(new Rect(4, 35, 742, 20), string.Empty, "black");
		GUI.Label(new Rect(15, 41, 190, 20), "LEVEL", "UI_LEFT_8");
		GUI.Label(new Rect(250, 41, 50, 20), "HOST", "UI_LEFT_8");
		
		if (mayhemPasswordRoom.Length == 0)
		{
			GUI.Label(new Rect(390, 41, 50, 20), "WAVES", "UI_Center_8_Mid");
			GUI.Label(new Rect(460, 41, 50, 20), "SLOTS", "UI_Center_8_Mid");
			GUI.Label(new Rect(530, 41, 50, 20), "TEAMS", "UI_Center_8_Mid");
		}
		else
		{
			GUI.Label(new Rect(380, 41, 150, 20), "PASSWORD", "UI_Center_8_Mid");
		}
		
		if (_NetworkManager.inst.roomListMayhem.Count > 0)
		{
			scrollPos2 = GUI.BeginScrollView(new Rect(0, 60, 740, 210), scrollPos2, new Rect(0, 0, 700, 36 * _NetworkManager.inst.roomListMayhem.Count));
			var yPos = 0;	

			foreach (var game in _NetworkManager.inst.roomListMayhem)
			{
				// Mayhem names have one more field than skirmish ones: 5 is the text shown under
				// TEAMS, 6 the value hashed with the password, 7 the password hash and 8 the mID
				// level id.
				var details = game.name.Split(","[0]);
				
				var aTexture = (Texture2D)Resources.Load("Flags/" + details[2], typeof(Texture2D));
				if (aTexture == null)
				{
					aTexture = emptyFlag;
				}				
				
				GUI.Label(new Rect(4, 0 + yPos, 700, 28), string.Empty, "black");
				GUI.Label(new Rect(15, 10 + yPos, 250, 32), details[0].ToUpper(), "UI_Left_8");
				GUI.DrawTexture(new Rect(180, 0 + yPos, 28, 28), aTexture);
				GUI.DrawTexture(new Rect(210, -2 + yPos, 32, 32), _NetworkManager.inst.platforms[Convert.ToInt32(details[3])]);
				GUI.Label(new Rect(250, 10 + yPos, 150, 32), details[1].ToUpper(), "UI_Left_8");
				if (mayhemPasswordRoom.Length == 0)
				{
					GUI.Label(new Rect(390, 10 + yPos, 50, 32), _NetworkManager.inst.numWaves[Convert.ToInt32(details[4])], "UI_Center_8_Mid");
					// SLOTS comes from the room's own player counts, not from its name.
					GUI.Label(new Rect(460, 10 + yPos, 50, 32), string.Format("{0}/{1}", game.playerCount, game.maxPlayers), "UI_Center_8_Mid");
					GUI.Label(new Rect(530, 10 + yPos, 50, 32), details[5], "UI_Center_8_Mid");
					
					if (details[7].Length > 0)
					{
						GUI.DrawTexture(new Rect(590, 2 + yPos, 24, 24), padlock);
					}
				}
				
				// The password flow matches the skirmish ladder, with the hash in field 7 and the
				// hashed value in field 6.
				if (mayhemPasswordRoom.Length > 0 && mayhemPasswordRoom == details[7])
				{
					mayhemPassword = GUI.TextField(new Rect(380, 0 + yPos, 150, 28), mayhemPassword.ToUpper(), 12);
					if (GUI.Button(new Rect(540, 0 + yPos, 70, 28), "GO"))
					{
						if (mayhemPasswordRoom == _NetworkManager.PasswordHash(mayhemPassword, details[6]))
						{
							_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
							var mID = Convert.ToInt32(details[8]);
							if (mID > -1)
							{
								tempGameName = game.name;
								tempUsername = details[1].ToUpper();
								GrabSelectedLevelNetwork(mID);
							}
							else
							{
								_NetworkManager.inst.JoinGame(game.name, details[1].ToUpper());
							}
						}
						else
						{
							_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
							mayhemPassword = string.Empty;
							mayhemPasswordRoom = string.Empty;
						}
					}
					if (GUI.Button(new Rect(620, 0 + yPos, 90, 28), "CANCEL"))
					{
						_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
						mayhemPassword = string.Empty;
						mayhemPasswordRoom = string.Empty;
					}					
				}
				else
				{
					if(game.playerCount < game.maxPlayers)
					{
						if (details[7].Length > 0) // password protected level!
						{
							if (GUI.Button(new Rect(620, 0 + yPos, 90, 28), "PRIVATE")) 
							{
								_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
								mayhemPasswordRoom = details[7];
							}
						}
						else
						{
							if (GUI.Button(new Rect(610, 0 + yPos, 80, 28), "JOIN")) // join
							{
								_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
								var mID = Convert.ToInt32(details[8]);
								if (mID > -1)
								{
									tempGameName = game.name;
									tempUsername = details[1].ToUpper();
									GrabSelectedLevelNetwork(mID);
								}
								else
								{
									_NetworkManager.inst.JoinGame(game.name, details[1].ToUpper());
								}
							}
						}
					}
					else
					{
						GUI.Label(new Rect(620, 0 + yPos, 80, 32), "FULL", "BOX");
					}
				}
				yPos += 34;
			}
			GUI.EndScrollView();
		}
		else
		{
			GUI.Label(new Rect(0, 120, 740, 20), "THIS GAMES LIST WILL AUTO REFRESH", "UI_Center_8_Mid");
		}
		GUI.EndGroup();		
	}	
	
	/// <summary>
	/// Shows the ladder page at once, then builds a fresh online connection. Any open connection is
	/// closed and its end awaited, so ConnectUsingSettings always starts from Disconnected.
	/// </summary>
	IEnumerator JoiningNetwork()
	{
		StartCoroutine(ChangePage(State.FindGame));
		
		GameManager.connectionList.Clear();
		GameManager.preConnectionList.Clear();
		
		_NetworkManager.inst.SetPlayerName();
		
		PhotonNetwork.offlineMode = false;
		
		if (PhotonNetwork.connected)
		{
			PhotonNetwork.Disconnect();
		}
			
		// Both waits poll once a frame with no time limit, so the coroutine lasts until the state
		// is reached.
		while (PhotonNetwork.connectionState != ConnectionState.Disconnected)
		{
			yield return null;
		}
		
		// Photon only matches clients that connected with the same game version string, here
		// GameManager.networkVersion.
		PhotonNetwork.ConnectUsingSettings(GameManager.networkVersion);
			
		while (PhotonNetwork.connectionState != ConnectionState.Connected)
		{
			yield return null;
		}		

		yield return null;
	}

	IEnumerator FlipFullscreen()
	{
		// switchingFS stops the Options toggle from starting a second flip until this one
		// finishes.
		switchingFS = true;
		Screen.fullScreen = !Screen.fullScreen;
		// Two frames pass before the mode is read back, which gives the switch time to apply
		// before it is stored.
		yield return null;
		yield return null;
			
		GameManager.settings.opt_resolutionFS = Screen.fullScreen;
		// The key written here is the one Unity's screen manager reads for fullscreen at start-up.
		PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", Screen.fullScreen ? 1 : 0);
		switchingFS = false;
	}	
	
	public void ReloadSearch()
	{
		UserLevels.SearchOnline(searchTerm, byAuthor, UserLevels.galleryPage);
	}
	
	public void PushChatScroll()
	{
		// A large y scrolls to the end, because the scroll view clamps it to the content.
		// scrollPos is the same field that the skirmish ladder scrolls with.
		scrollPos.y = 100000;
	}
	void OnDisconnectedFromServer(NetworkDisconnection info)
	{
		levelShow.TurnOff();
		networkDisconnectMessage = "HOST DISCONNECTED FROM THE GAME";
		networkDisconnectTimer = 3;
		StartCoroutine(ChangePage(State.NetworkGameDead));
	}
	
	void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		// Only skirmish ends the game when a player leaves; in mayhem this handler does nothing.
		if (GameManager.settings.opt_playMode == PlayModes.Skirmish)
		{
			networkDisconnectMessage = "OPPONENT DISCONNECTED FROM THE GAME";
			networkDisconnectTimer = 3;
			levelShow.TurnOff();
			StartCoroutine(ChangePage(State.NetworkGameDead));
		}
	}
	
	IEnumerator CountriesSite()
	{
		WWW connection = new WWW("http://levels.example/scores/get_country.php");
		var timer = 15.0f;
		
		// Polls every 0.5 s for up to 15 s, which is 30 checks. A request still running after that
		// takes the error branch and is disposed.
		while (timer > 0 && !connection.isDone)
		{
			timer -= 0.5f;
			yield return new WaitForSeconds(0.5f);
		}
			
		if (connection.error == null && connection.isDone)
		{
			if (connection.text.Length > 0)
			{
				// Only the first line of the reply is kept as the country code: a reply "AB\nmore"
				// stores "AB".
				var aEnter = connection.text.IndexOf("\n"[0]);
				if (aEnter > -1)
				{
					GameManager.settings.playerCountryCode = connection.text.Substring(0, aEnter);
				}
				else
				{
					GameManager.settings.playerCountryCode = connection.text;
				}
				D.Log("Country is: " + GameManager.settings.playerCountryCode + " .... Saving from Cubemen site!");
			}
		}
		else
		{
			D.Log("Error: getting Country from Cubemen Website");
		}
		connection.Dispose();
	}	
	
	// load (over)downloadable theme
	IEnumerator LoadTheme(string themeName, int themeID)
	{
		// SEON_RESET restores the default: the level preview goes back to the texture of the
		// player's colour, and the saved theme name is cleared and saved with the given id.
		if (themeName == "SEON_RESET")
		{
			GameManager.customTheme = null;
			levelRenderer[0].material.mainTexture = _NetworkManager.inst.levelTextures[GameManager.settings.opt_colorMan1];
			levelRenderer[1].material.mainTexture = _NetworkManager.inst.levelTextures[GameManager.settings.opt_colorMan1];
			GameManager.settings.opt_selectedTheme = string.Empty;
			GameManager.settings.opt_selectedThemeID = themeID;
			GameManager.SaveSettings();
		}
		else if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			LevelThemes.loadingTheme = true;
			var error = false;
			// Spaces become underscores both in the requested image name and in the name saved on
			// success.
			themeName = themeName.Replace(" ", "_");
			
			var form = new WWWForm();
			form.AddField("image", string.Format("http://levels.example/themes/{0}", themeName));
			form.AddField("id", themeID);
			
			var timer = 15.0f;
			
			using(WWW connection = new WWW("http://levels.example/scores/get_theme_image.php", form))
			{				
				// Counts down by deltaTime, so the wait is up to 15 s of frames. The using block
				// disposes the request on every path out.
				while (timer > 0 && !connection.isDone)
				{
					timer -= Time.deltaTime;
					yield return null;	
				}
					
				if (connection.isDone && connection.error == null)
				{
					// A reply whose text contains "Not Found" is handled as a missing theme.
					if (!connection.text.Contains("Not Found"))
					{
						if (GameManager.customTheme != null)
						{
							// The old theme texture is destroyed before a new one replaces it, so
							// repeated loads don't keep the old textures.
							DestroyImmediate(GameManager.customTheme);
						}
						// 512x512 is only the starting size; LoadImageIntoTexture replaces it with
						// the downloaded image's size.
						GameManager.customTheme = new Texture2D(512, 512, TextureFormat.RGB24, true);
						
						connection.LoadImageIntoTexture(GameManager.customTheme);
						if (GameManager.customTheme != null)
						{
							GameManager.customTheme.name = themeName;
							GameManager.customTheme.filterMode = FilterMode.Trilinear;
							levelRenderer[0].material.mainTexture = GameManager.customTheme;
							levelRenderer[1].material.mainTexture = GameManager.customTheme;
							GameManager.settings.opt_selectedTheme = themeName;
							GameManager.settings.opt_selectedThemeID = themeID;
							GameManager.SaveSettings();
						}
					}
					else
					{
						Debug.Log("Issue with theme: " + themeName);
						Debug.Log("ERROR: " + connection.text);
						error = true;
					}
				}
				else
				{
					Debug.Log("Could not load theme: " + themeName);
					Debug.Log("ERROR: " + connection.error);
					error = true;
				}
			}
			
			LevelThemes.loadingTheme = false;
			// Any failure starts a reset with id -1, which restores the default theme and saves
			// it.
			if (error) // -1 will be reset id
			{
				StartCoroutine(LoadTheme("SEON_RESET", -1));
			}
		}
	}
	
	public void GrabSelectedLevel(int levelid, bool editmode)
	{
		// doTheUserLevelThing is set by both download starters here and cleared only by
		// GrabSelectedLevelNetworkComplete.
		doTheUserLevelThing = true;
		var data = new WWWForm();
		data.AddField("levelid", levelid);	
		data.AddField("download", editmode ? "NO" : "YES");
		
		// editmode picks both the download flag and the callback. Editing asks with NO and opens
		// the editor; playing asks with YES and opens the selection page.
		if (editmode)
		{
			CoroutineHandler.DataConnection(data, "http://levels.example/scores/get_level.php", EditSelectedLevelComplete);	
		}
		else
		{
			CoroutineHandler.DataConnection(data, "http://levels.example/scores/get_level.php", GrabSelectedLevelComplete);
		}
	}
	
	public void GrabSelectedLevelComplete(string data, bool success)
	{
		if (success)
		{
			// A level's JSON carries a downloads field, so a reply without that word is logged as
			// an error and nothing changes.
			if (data.Contains("downloads"))
			{
				UserLevels.selectedUserLevel = (UserLevel)new JsonReader(data).Deserialize(typeof(UserLevel));
				UserLevels.AddToLocalPlaylist();
					
				// Images are read from persistentDataPath when present, named by level id: id 42
				// gives 42.png and high_42.png. Otherwise the loading image is shown while the
				// download runs.
				var thumbName = string.Format("{0}/{1}.png", Application.persistentDataPath, UserLevels.selectedUserLevel.id);
				var featureName = string.Format("{0}/high_{1}.png", Application.persistentDataPath, UserLevels.selectedUserLevel.id);
				if (File.Exists(thumbName))
				{
					UserLevels.selectedUserLevel.thumbnail.LoadImage(File.ReadAllBytes(thumbName));
				}
				else
				{
					if (UserLevels.loadingImage != null)
					{
						UserLevels.selectedUserLevel.thumbnail = UserLevels.loadingImage;
					}
					else
					{
						Debug.Log("Loading Thumb is busted!");
					}
					CoroutineHandler.DataConnectionLevelThumbnail(UserLevels.selectedUserLevel, string.Format("http://levels.example/scores/levels/thumbs/{0}.jpg", UserLevels.selectedUserLevel.id), UserLevels.LevelThumbailComplete);
				}
				if (File.Exists(featureName))
				{
					// The 600x400 size is replaced by the file's own size when LoadImage decodes
					// it.
					UserLevels.selectedUserLevel.feature = new Texture2D(600, 400, TextureFormat.RGB24, false);
					UserLevels.selectedUserLevel.feature.LoadImage(File.ReadAllBytes(featureName));
				}
				else
				{
					if (UserLevels.loadingImage != null)
					{
						UserLevels.selectedUserLevel.feature = UserLevels.loadingImage;
					}
					else
					{
						Debug.Log("Loading Feature is busted!");
					}
					CoroutineHandler.DataConnectionLevelFeature(UserLevels.selectedUserLevel, string.Format("http://levels.example/scores/levels/thumbs/high_{0}.jpg", UserLevels.selectedUserLevel.id), UserLevels.LevelFeatureComplete);
				}
				StartCoroutine(ChangePage(State.GameSelection));
			}
			else
			{
				Debug.Log("Error: " + data);
			}
		}
		else
		{
			Debug.Log("Error: " + data);
		}
	}
	
	/// <summary>
	/// Same request as a play download, but the callback joins the waiting network room instead of
	/// changing page.
	/// </summary>
	public void GrabSelectedLevelNetwork(int levelid)
	{
		doTheUserLevelThing = true;
		_NetworkManager.inst.networkMessage = "LOADING USER LEVEL...";
		var data = new WWWForm();
		data.AddField("levelid", levelid);	
		data.AddField("download", "YES");
		CoroutineHandler.DataConnection(data, "http://levels.example/scores/get_level.php", GrabSelectedLevelNetworkComplete);
	}	
	
	
	public void EditSelectedLevelComplete(string data, bool success)
	{
		if (success)
		{
			if (data.Contains("downloads"))
			{
				UserLevels.selectedUserLevel = (UserLevel)new JsonReader(data).Deserialize(typeof(UserLevel));
				// The editor scene is loaded straight away, with the level left in
				// UserLevels.selectedUserLevel.
				Application.LoadLevel("__LevelEditorNew");
			}
			else
			{
				Debug.Log("Error: " + data);
			}
		}
		else
		{
			Debug.Log("Error: " + data);
		}
	}	
	
	public void GrabSelectedLevelNetworkComplete(string data, bool success)
	{
		if (success)
		{
			if (data.Contains("downloads"))
			{
				UserLevels.selectedUserLevel = (UserLevel)new JsonReader(data).Deserialize(typeof(UserLevel));
				// The room is joined only after a successful download. On any error,
				// doTheUserLevelThing stays set and no join happens.
				_NetworkManager.inst.JoinGame(tempGameName, tempUsername);
				doTheUserLevelThing = false;		
			}
			else
			{
				Debug.Log("Error: " + data);
			}
		}
		else
		{
			Debug.Log("Error: " + data);
		}
	}		
}
