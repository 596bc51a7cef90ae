/*
 * Draws Level's in-game immediate-mode GUI whenever Unity calls OnGUI, choosing what to show from
 * GameManager.GameState and GameManager.settings. Only Repaint, mouse down, mouse up and key down
 * passes do any work. Each of those passes applies the skin and an optional scale, paints the
 * camera backdrop or the loading curtains, then runs one branch of the state switch: the ready
 * lobby, intro panel, tutorial windows, pause menu, disconnect notice, game-over screens or
 * in-game HUD. Buttons and hotkeys change state only by starting ChangeState or ExitGame
 * coroutines, or by writing shared fields such as gSpeed, nextClick, canClick, insideUI and the
 * settings object. At the end, a tooltip under the cursor blocks world clicks, and in GameOver the
 * curtains are painted over everything on Repaint.
 */
using System;
using System.Linq;
using UnityEngine;
using JsonFx.Json;

public partial class Level : Photon.MonoBehaviour {

	/// <summary>
	/// Unity calls this once per GUI event, several times a frame. Controls are rebuilt on every
	/// pass, so a GUI.Button returns true only on the pass that carries the click, and anything
	/// drawn only shows up on the Repaint pass.
	/// </summary>
	void OnGUI()  {
		
		// normal calls
		if (Event.current.type==EventType.Repaint || Event.current.type==EventType.mouseDown || Event.current.type==EventType.mouseUp || Event.current.type==EventType.keyDown) {
			
			GUI.skin=guiSkin;
			
			// Values of opt_retina below 2 scale every later GUI rect from the top-left corner: 1
			// gives a factor of 1.2 and any other value under 2 gives 1.66, so a 500-wide panel
			// covers 600 or 830 pixels. The matrix in place before scaling is kept in oldMatrix.
			if (GameManager.settings.opt_retina<2) {
				oldMatrix=GUI.matrix;
				float m=(GameManager.settings.opt_retina==1) ? 1.2f : 1.66f;
				GUI.matrix=Matrix4x4.TRS(new Vector3(0f,0f,0f), Quaternion.identity, new Vector3(m,m,m));
			}
		
			// GUI.depth orders this script's GUI against other OnGUI scripts, and lower depths are
			// drawn in front.
			GUI.depth=1;
						
			if (Event.current.type==EventType.Repaint) {
				
				// The full-screen backdrop is painted on Repaint except in GameOver,
				// NetworkGameDead and Paused. It is tinted by cameraSwapColor, and the colour is
				// reset to white so later textures are not tinted.
				if (!(
					GameManager.GameState==State.GameOver ||
					GameManager.GameState==State.NetworkGameDead ||
					GameManager.GameState==State.Paused )) {
					
					GUI.color=cameraSwapColor;
					GUI.DrawTexture(new Rect(0,0,sWidth,sHeight), cameraBackground);
					GUI.color=Color.white;
				
					// achievements
					if (nextHint.Length>0) {
					// The hint banner follows achievementGO's y position. It shows only while that
					// object is above the bottom edge, outside Loading and FirstPlay, and while
					// achievementText holds no entries.
					if (achievementGO.position.y<sHeight &&
						GameManager.GameState!=State.Loading &&
						GameManager.GameState!=State.FirstPlay &&
						achievementText.Count==0
					) {
						GUI.Label(new Rect(sWidth/2-250, achievementGO.position.y, 500, 115), nextHint, "HINT");
					}
					}
				
					// While the level loads or is not ready, only the curtain textures are
					// painted. The top swatch fills from 0 down to GOtop's y, and the 2500-wide
					// strips are centred on sWidth/2. mainMen sits 180 above the top strip, and
					// the bottom swatch fills the rest: with sHeight 768, GObottom y 500 and
					// mainBottomHeight 100 it covers 600 to 768.
					if (lState==LevelState.Load || !ready) {
						GUI.DrawTexture(new Rect(0f, 0f, sWidth, GOtop.transform.position.y), mainTopSwatch);
						GUI.DrawTexture(new Rect(sWidth/2-1250, GOtop.transform.position.y, 2500 ,mainTopHeight), mainTop);
						GUI.DrawTexture(new Rect(sWidth/2-380, GOtop.transform.position.y-180f, 760, 180), mainMen);
						GUI.DrawTexture(new Rect(sWidth/2-1250, GObottom.transform.position.y, 2500, mainBottomHeight), mainBottom);
						GUI.DrawTexture(new Rect(0f, GObottom.transform.position.y+mainBottomHeight, sWidth, sHeight -GObottom.transform.position.y -mainBottomHeight), mainBottomSwatch);
						// Returning here skips the else branch, so canClick is set to true only on
						// a Repaint that finds the level ready. The tooltip check at the end of
						// the method can clear it again.
						return;
					} else {
						// allow gameplay stuff
						canClick=true;
					}
				}
				
			}
		
		
			// broken level uber-alles
			if (brokenLevel) {
				// A broken level overrides every game state. The message panel and EXIT button are
				// drawn, and the method returns before the state switch runs.
				GUI.color=colorFader;
				GUI.BeginGroup(new Rect(sWidth/2-200, sHeight/2-95, 400, 120), "", "blackBonus");					// menu
				GUI.Label(new Rect(0, 0, 400, 120), "", "black");													// background
				GUI.color=flashColor;
				GUI.Label(new Rect(10, 10, 400, 98), "IT SEEMS THIS LEVEL HAS\n\nBROKEN DATA AND\n\nIS NOT PLAYABLE. SORRY!", "UI_Center_10");
				GUI.color=colorFader;
				GUI.EndGroup();
				
				// close button
				if (GUI.Button(new Rect(sWidth/2-75, sHeight/2+35, 150, 40), "EXIT")) {
					// In network games the disconnect is logged before ExitGame loads __Menu.
					if (networkGame) { LogDisconnect(2); }
					_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
					StartCoroutine(ExitGame("__Menu", State.Menu));
				}
				return;
			}

		
		
			// game state processing
			switch (GameManager.GameState) {
				case State.Intro:
					
					if (GameManager.settings.opt_playMode!=PlayModes.Defense) {
						// Non-Defense modes with any network involvement get the ready lobby: a
						// current network game, an earlier one, or Photon not in offline mode. Its
						// break skips the single-player panel and the START and EXIT buttons
						// below.
						if ((networkGame || wasNetworkGame || !PhotonNetwork.offlineMode)
						) {
							// The panel grows with the connection list. Its top is sHeight/2 minus
							// max(135, 30+26*count) and its height is max(205, 90+51*count), so 4
							// entries give 135 and 294 while 6 entries give 186 and 396.
							GUI.BeginGroup(new Rect(sWidth/2-250, sHeight/2-Mathf.Max(135, 30+(GameManager.connectionList.Count*26)),500,Mathf.Max(205,90+(GameManager.connectionList.Count*51))), "", "blackBonus");					// menu
							// A selected user level supplies the title; otherwise LevelName is
							// shown in upper case. The Defense and Skirmish panels below repeat
							// this choice.
							if (UserLevels.selectedUserLevel!=null) {
								GUI.Label(new Rect(10,10,400,38), UserLevels.selectedUserLevel.name, "UI_Left_14");															// level name label
							} else {
								GUI.Label(new Rect(10, 10, 400, 38), LevelName.ToUpper(), "UI_Left_14");															// level name label
							}
							
							GUI.color=new Color(1f,1f,1f, 0.7f);
							GUI.Label(new Rect(10, 19, 490, 38), (GameManager.settings.opt_playMode==PlayModes.Skirmish) ? "SKIRMISH VERSUS HUMAN" : string.Format("{0} MAYHEM", (GameManager.settings.opt_teams) ? "TEAM" : "INDIVIDUAL"), "UI_Left_10");	// versus/defense
							// Wave counts of 999 or more are shown as UNLIMITED.
							GUI.Label(new Rect(10, 10, 480, 20), string.Format("{0} WAVES", (selectedNumberOfWaves<999) ? selectedNumberOfWaves.ToString() : "UNLIMITED"), "UI_Right_8");
							// diffs is indexed by the integer value of the difficulty enum, so it
							// needs an entry for each Difficulty value in use.
							GUI.Label(new Rect(10, 23, 480, 20), string.Format("DIFFICULTY: {0}", _NetworkManager.inst.diffs[(int)GameManager.settings.opt_difficulty]), "UI_Right_8");
							GUI.color=Color.white;
							GUI.Label(new Rect(10, 24, 460, 38), "READY", "UI_RIGHT_10");
							
							// Rows start 60 below the group top and are 40 apart. allReady starts
							// true and is ANDed only over human rows, so AI rows never hold the
							// game back and an empty connection list counts as all ready.
							int yy=60;
							bool allReady=true;
							for (int n=0; n<GameManager.connectionList.Count; n++) {
								ConnectionDetails p=GameManager.connectionList[n];
								
								// The local human's row gets the red box; every other row,
								// including AI rows, gets the black box.
								if (p.pNetworkPlayerID==PhotonNetwork.player && !p.pAI) {
									GUI.Label(new Rect(5,yy-4,490,38), "", "red");					// me box
								} else {
									GUI.Label(new Rect(5,yy-4,490,38), "", "black");				// plain box
									GUI.Label(new Rect(5,yy-4,490,38), "", "black");				// plain box
								}
								
								// Human rows show the flag and platform textures when present,
								// then a colour swatch chosen by pColorIndex, the visual style,
								// the name and the ready state.
								if (!p.pAI) {
									if (p.pFlag!=null) {
										GUI.DrawTexture(new Rect(10, yy+1, 28, 28), p.pFlag);	// flag
									}
									if (p.pPlatform!=null) {
										GUI.DrawTexture(new Rect(45, yy-1, 32, 32), p.pPlatform);	// platform
									}
									GUI.color=_NetworkManager.inst.unitColorSwatches[p.pColorIndex];
									GUI.DrawTexture(new Rect(86, yy+4, 35,20), _NetworkManager.inst.whiteSwatch);
									GUI.color=Color.white;
									GUI.Label(new Rect(140, yy, 100, 30), _NetworkManager.inst.visualStyles[p.pStyle], "UI_Center_10");
									GUI.Label(new Rect(260, yy, 200, 30), string.Format("{0}", p.pName), "UI_Left_10");
									// Only the local player's unticked box is a button. Pressing
									// it sets pReady on GameManager.connectionDetails and, when
									// online, sends UpdateReadyState with this row's player ID to
									// every client, this one included.
									if (p.pNetworkPlayerID==PhotonNetwork.player && !p.pReady) {
										GUI.color=flashColor;
										if (GUI.Button(new Rect(422, yy+1, 28, 28), "", "ButtonCheckbox")) {
											_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
											GameManager.connectionDetails.pReady=true;
											
											// update neighbour
											if (_NetworkManager.inst.IsOnline()) {
												photonView.RPC("UpdateReadyState", PhotonTargets.All, new object[]{p.pNetworkPlayerID, true});
											}
										}
										GUI.color=Color.white;
									} else if (p.pReady) {
										GUI.DrawTexture(new Rect(422, yy+1, 28, 28), _NetworkManager.inst.checkBoxOn);
									} else if (!p.pReady) {
										GUI.DrawTexture(new Rect(422, yy+1, 28, 28), _NetworkManager.inst.checkBoxOff);
									}
									
									allReady=allReady && p.pReady;
								} else {
									GUI.color=_NetworkManager.inst.unitColorSwatches[p.pColorIndex];
									GUI.DrawTexture(new Rect(86, yy+4, 35,20), _NetworkManager.inst.whiteSwatch);
									GUI.color=Color.white;
									GUI.Label(new Rect(140, yy, 100, 30), _NetworkManager.inst.visualStyles[p.pStyle], "UI_Center_10");
									GUI.Label(new Rect(260, yy, 200, 30), string.Format("{0}", p.pName), "UI_Left_10");
									GUI.DrawTexture(new Rect(422, yy+1, 28, 28), _NetworkManager.inst.checkBoxOn);
								}
								
								yy+=40;
								
							}

							// Once every human row is ready, the switch to Game is started. If the
							// achievement panel is still on screen, it is tweened to sHeight+10
							// over one second with sine easing.
							if (allReady) {
								StartCoroutine(ChangeState(State.Game));
								if (achievementGO.position.y<sHeight) {
									Go.to(achievementGO, 1f, new TweenConfig().position(new Vector3(0f, sHeight+10f, 0f), false).setEaseType(EaseType.SineOut));
								}
							}
							
							// The exit button sits 10 below the last row.
							yy+=10;
							if (GUI.Button(new Rect(170, yy, 160, 45), "EXIT GAME")) {
								_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
								StartCoroutine(ExitGame("__Menu", State.Menu));
							}
							
							GUI.EndGroup();
							
							break;
							
						}
					}
					
					// Offline Defense shows the level panel with scores, and offline Skirmish
					// shows the AI difficulty panel. Any other mode that reaches here draws no
					// panel but still gets the START and EXIT buttons.
					if (GameManager.settings.opt_playMode==PlayModes.Defense) {
						
						GUI.color=colorFader;
						GUI.BeginGroup(new Rect(sWidth/2-200, sHeight/2-95, 400, 120), "", "blackBonus");					// menu
		
						GUI.Label(new Rect(0, 0, 400, 120), "", "black");													// background

						if (UserLevels.selectedUserLevel!=null) {
							GUI.Label(new Rect(10,10,400,38), UserLevels.selectedUserLevel.name, "UI_Left_14");															// level name label
						} else {
							GUI.Label(new Rect(10, 10, 400, 38), LevelName.ToUpper(), "UI_Left_14");															// level name label
						}
						
						// gameModes is indexed by the integer value of opt_gameMode.
						GUI.Label(new Rect(10, 19, 400, 38), gameModes[(int)GameManager.settings.opt_gameMode], "UI_Left_10");
						
						// When both the last and best scores are zero or below, the panel shows
						// the first-play line instead of the scores.
						if (lastScore>0 || bestScore>0) {
							GUI.Label(new Rect(0, 52, 400, 20), string.Format("YOUR LAST SCORE {0}", lastScore), "UI_Center_10");					// last score
							GUI.Label(new Rect(0, 71, 400, 20), string.Format("YOUR BEST SCORE {0}", bestScore), "UI_Center_10");					// best score
						} else {
							GUI.Label(new Rect(0, 60, 400, 20), "YOUR FIRST PLAY", "UI_Center_14");		// show 'first play' messag	
						}
						
						GUI.Label(new Rect(0, 90, 400, 20), string.Format("BEST INTERNET SCORE {0}", againstScore), "UI_Center_10");			// best arcade score
						// The toplist icon is looked up by level name and game mode and drawn in
						// the panel's top-right corner.
						GUI.DrawTexture(new Rect(332,4,62,62), ScoreManager.GetIcon(GameManager.settings.opt_levelname, GameManager.settings.opt_gameMode));									// level score toplist icon
						
						GUI.EndGroup();
						
					} else if (GameManager.settings.opt_playMode==PlayModes.Skirmish) {
						
						GUI.color=Color.white;
						GUI.BeginGroup(new Rect(sWidth/2-200, sHeight/2-95, 400, 120), "", "blackBonus");					// menu
		
						GUI.Label(new Rect(0, 0, 400, 120), "", "black");													// background
						
						if (UserLevels.selectedUserLevel!=null) {
							GUI.Label(new Rect(10,10,400,38), UserLevels.selectedUserLevel.name, "UI_Left_14");															// level name label
						} else {
							GUI.Label(new Rect(10, 10, 400, 38), LevelName.ToUpper(), "UI_Left_14");															// level name label
						}
						GUI.color=new Color(1f,1f,1f, 0.7f);
						GUI.Label(new Rect(10, 19, 400, 38), "VERSUS AI", "UI_Left_10");	// versus/defense
						GUI.Label(new Rect(10, 10, 380, 20), string.Format("{0} WAVES", (selectedNumberOfWaves<999) ? selectedNumberOfWaves.ToString() : "UNLIMITED"), "UI_Right_8");
						GUI.Label(new Rect(10, 23, 380, 20), string.Format("DIFFICULTY: {0}", _NetworkManager.inst.diffs[(int)GameManager.settings.opt_difficulty]), "UI_Right_8");
						// Each difficulty label pairs an AI placement speed with a per-wave cube
						// bonus text. A difficulty outside these three cases adds no lines.
						switch (GameManager.settings.opt_difficulty) {
							case Difficulty.Chicken:
								GUI.Label(new Rect(0, 60, 400, 20), "SLOW AI PLACEMENT SPEED", "UI_Center_10");
								GUI.Label(new Rect(0, 80, 400, 20), "10 CUBE BONUS EACH WAVE", "UI_Center_10");
								break;
							case Difficulty.Midcore:
								GUI.Label(new Rect(0, 60, 400, 20), "MEDIUM AI PLACEMENT SPEED", "UI_Center_10");
								GUI.Label(new Rect(0, 80, 400, 20), "20 CUBE BONUS EACH WAVE", "UI_Center_10");
								break;
							case Difficulty.Hardcore:
								GUI.Label(new Rect(0, 60, 400, 20), "FAST AI PLACEMENT SPEED", "UI_Center_10");
								GUI.Label(new Rect(0, 80, 400, 20), "30 CUBE BONUS EACH WAVE", "UI_Center_10");
								break;
						}
						GUI.color=Color.white;
						
						GUI.EndGroup();
						
					}
					
					// START sends first-time Defense players to FirstPlay with show_firstLevel
					// set, and everyone else straight to Game. In both cases the hint is then
					// closed.
					if (	GUI.Button(new Rect(sWidth/2-30, sHeight/2+35, 230, 40), "START")) {
						_SoundManager.inst.PlaySFX(SoundEffects.total, 0.7f);
						if (GameManager.settings.opt_firstLevel && GameManager.settings.opt_playMode==PlayModes.Defense) {
							GameManager.show_firstLevel=true;
							StartCoroutine(ChangeState(State.FirstPlay));
						} else {
							StartCoroutine(ChangeState(State.Game));
						}
						CloseHint();
					}
					if (	GUI.Button(new Rect(sWidth/2-200, sHeight/2+35, 150, 40), "EXIT")) {
						// As in the broken-level screen, network games log the disconnect before
						// returning to __Menu.
						if (networkGame) { LogDisconnect(2); }
						_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
						StartCoroutine(ExitGame("__Menu", State.Menu));
					}
					break;
					
				// Only the first set flag in this chain is shown, so a life-lost notice hides any
				// spawn, multiplier, kill, level or mayhem window that is also pending.
				case State.FirstPlay:
					GUI.color=colorFader;
					GUI.enabled=true;
					if (GameManager.show_firstLifeLost) {
						ShowFirstPlayWindow(baseLocations[0].position, 230, 195, true, "YOU JUST LOST A LIFE BECAUSE ONE OF THE ENEMY CUBEMEN MADE IT TO YOUR BASE. IF YOU LOSE ALL 10 LIVES IT'S GAME OVER!");
					} else if (GameManager.show_firstPlayerSpawn) {
						ShowFirstPlayWindow(firstKillPos, 460, 175, true, "YOU HAVE JUST BOUGHT YOUR FIRST CUBEMAN, WELL DONE! YOUR CUBEMAN WILL NOW WALK FROM YOUR BASE TO HERE. YOU CAN CLICK ON ANY OF YOUR CUBEMEN AT ANY TIME AND CLICK ON A VALID LEVEL POSITION AND THEY WILL WALK TO THERE.");
					} else if (GameManager.show_firstMultiplier) {
						ShowFirstPlayWindow(firstKillPos, 460, 175, true, "WELL DONE! YOU JUST EARNED YOUR FIRST x MULTIPLIER. YOU EARN MULTIPLIERS FOR THE NUMBER OF CUBEMEN YOU KILL IN A REALLY SHORT PERIOD OF TIME BETWEEN KILLS. A 5x MULTIPLIER WOULD EARN YOU 5x THE SCORE FOR THAT KILL.");
					} else if (GameManager.show_firstKill) {
						ShowFirstPlayWindow(firstKillPos, 390, 175, true, "WELL DONE! YOU KILLED YOUR FIRST ENEMY CUBEMAN. THE +1 VALUE SHOWS HOW MANY CUBES YOU EARNED FOR THE KILL. HARDER ENEMIES EARN YOU MORE CUBES. CUBES ARE USED TO BUY NEW CUBEMEN.");
					} else if (GameManager.show_firstLevel) {
						// show_firstLevel labels every spawn location and every base at once.
						for(int n=0; n<spawnLocations.Count; n++) {
							ShowFirstPlayWindow(spawnLocations[n].position, 240, 50, false, "THIS IS WHERE ENEMY CUBEMEN SPAWN FROM.");
						}
						for(int n=0; n<baseLocations.Count; n++) {
							ShowFirstPlayWindow(baseLocations[n].position, 230, 225, true, "THIS IS YOUR BASE. IT'S WHERE YOUR CUBEMEN SPAWN FROM AND WHERE THE ENEMY CUBEMEN ARE TRYING TO GET TO. PROTECT YOUR BASE OR IT'S GAME OVER!");
						}
					} else if (GameManager.show_firstMayhem) {
						// In free-for-all games, each base other than the player's own is marked
						// as an enemy. Team games skip those labels, and the player's own base is
						// always labelled.
						if (!GameManager.settings.opt_teams) {
							for(int n=0; n<baseLocations.Count; n++) {
								if (baseLocations[n]!=GameManager.connectionDetails.pBaseTransform) {
									ShowFirstPlayWindow(baseLocations[n].position, 240, 80, false, "THIS IS YOUR ENEMY. TAP ON THIS TOWER TO TARGET YOUR UNITS TO ATTACK THIS BASE");
								}
							}
						}
						ShowFirstPlayWindow(GameManager.connectionDetails.pBaseTransform.position, 230, 225, true, "THIS IS YOUR BASE. IT'S WHERE YOUR CUBEMEN SPAWN FROM AND WHERE SOME ENEMY CUBEMEN ARE TRYING TO GET TO. PROTECT YOUR BASE OR IT'S GAME OVER!");
					}
					break;
				
				case State.Paused:
					
					GUI.color=colorFader;
					// Online games keep running while this menu is open, so a notice says so.
					if (!PhotonNetwork.offlineMode) {
						GUI.Label(new Rect(sWidth/2-100, sHeight/2-165, 200, 40), "ONLINE GAMES DON'T PAUSE", "message_c");
					}
				
					// This play button sits in the same bottom-right rect as the in-game pause
					// button. It and CONTINUE both restore Time.timeScale from gSpeed (Slow 0.5,
					// Fast 1.5, otherwise 1) before starting the switch back to Game.
					if (GUI.Button(new Rect(sWidth-58, sHeight-58, 50, 50), "", "PlayButton")) {
						_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
						switch(gSpeed) {
							case GameSpeeds.Slow:
								Time.timeScale=0.5f;
								break;
							case GameSpeeds.Fast:
								Time.timeScale=1.5f;
								break;
							default:
								Time.timeScale=1f;
								break;
						}
						StartCoroutine(ChangeState(State.Game));
					}
							
					// Menu entries are stacked 50 apart from y 10. RESTART LEVEL appears only
					// outside network games, which pushes EXIT GAME down by one slot.
					GUI.BeginGroup(new Rect(sWidth/2-100, sHeight/2-105, 200, 210));			// menu
					GUI.Label(new Rect(0, 0, 200, 0),"", "black");												// background fade

					int menuY=10;
					// Releasing Escape while paused also continues the game.
					if (GUI.Button(new Rect(10,menuY, 180,40), "CONTINUE") || Input.GetKeyUp(KeyCode.Escape)) {
						_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
						switch(gSpeed) {
							case GameSpeeds.Slow:
								Time.timeScale=0.5f;
								break;
							case GameSpeeds.Fast:
								Time.timeScale=1.5f;
								break;
							default:
								Time.timeScale=1f;
								break;
						}
						StartCoroutine(ChangeState(State.Game));
					}
					menuY+=50;
					if (!networkGame) {
						if (GUI.Button(new Rect(10,menuY, 180, 40), "RESTART LEVEL")) {
							_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
							// Restart reloads the currently loaded scene through ExitGame rather
							// than returning to __Menu.
							StartCoroutine(ExitGame(Application.loadedLevelName , State.Menu));
						}
						menuY+=50;
					}
					if (GUI.Button(new Rect(10,menuY, 180,40), "EXIT GAME")) {
						_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
						StartCoroutine(ExitGame("__Menu" , State.Menu));
					}
					GUI.EndGroup();
					break;
			
				case State.NetworkGameDead:	
					GUI.Label(new Rect(sWidth/2-200, sHeight/2-50, 400, 20), "NETWORK GAME DISCONNECTED", "message_c");
					// After a disconnect, the only control offered is the return to __Menu.
					if (GUI.Button(new Rect(sWidth/2-90, sHeight/2, 180, 40), "EXIT TO MENU")) {
						_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
						StartCoroutine(ExitGame("__Menu" , State.Menu));
					}
					break;
			
				case State.GameOver:
					GUI.color=colorFader;
					// GameOver hands the screen to the per-mode game-over UI; play modes other
					// than these three draw nothing here.
					switch (GameManager.settings.opt_playMode) {
						case PlayModes.Defense:
							GameOverUI_Defense();
							break;
						case PlayModes.Skirmish:
							GameOverUI_Skirmish();
							break;
						case PlayModes.Mayhem:
							GameOverUI_Mayhem();
							break;
					}
					break;
				
				case State.Game:
				
					// call wave
					if (waves[waveNumber].waveCountdown>0f &&
						GameManager.settings.opt_playMode==PlayModes.Defense) {
						// In Defense, while the current wave still has countdown left, this button
						// or the W key starts the wave at once. The button takes its size from the
						// first wave counter graphic.
						if (GUI.Button(new Rect(8, 8, waveCounterGraphic[0].width, waveCounterGraphic[0].height), "SEND\nNEXT\nWAVE", "WaveButton") || Input.GetKeyUp(KeyCode.W)) {
							_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
							// Setting the countdown to zero is what starts the next wave.
							waves[waveNumber].waveCountdown=0f;	// start next wave
						}
					}

					// player sell
					if (selectedPlayer!=null) {
						
						// The targeting mode is read before its button runs, so the label drawn on
						// this pass shows the mode as it was at the start of the pass.
						bool tFlag=selectedPlayer.targetClose;
						
						// The selected-unit panel follows PlayerDetailsGO's position. Its text and
						// textures are painted only on Repaint, while the buttons run on every
						// handled pass so that clicks register.
						GUI.BeginGroup(new Rect(PlayerDetailsGO.position.x, PlayerDetailsGO.position.y, 500, 64));
						
						if (Event.current.type==EventType.Repaint) {
							// details box
							GUI.color=new Color(1f,1f,1f, 0.8f);
							GUI.DrawTexture(new Rect(68, 0, 130, 64), playerDetailsBack);
							GUI.color=new Color(1f,1f,1f, 0.6f);
							GUI.Label(new Rect(79, 7, 64, 10), selectedPlayer.m_agentName, "UI_Left_6");
							// COOLING shows while nextFire is still in the future.
							GUI.Label(new Rect(79, 7, 108, 10), (selectedPlayer.nextFire-Time.time>0f) ? "COOLING" : "READY", "UI_Right_6");
							GUI.Label(new Rect(79, 20, 64, 10), selectedPlayer.m_agentWeapon, "UI_Left_6");
							GUI.Label(new Rect(79, 32, 64, 10), string.Format("{0}/{1} hp", selectedPlayer.m_hits, selectedPlayer.m_starthits), "UI_Left_6");
							// The health bar texture is picked by GetHealthBar, and the bar is
							// skipped once hits reach zero.
							if (selectedPlayer.m_hits>0) {
								GUI.DrawTexture(new Rect(76, 52, 114, 6), playerHealthBar[selectedPlayer.GetHealthBar()]);
							}
						}
							
						// sell button
						if (GUI.Button(new Rect(0, 0, 64, 64), string.Format("SELL\n{0}\nFOR: {1}\nCUBES", selectedPlayer.m_agentName, Mathf.RoundToInt(selectedPlayer.m_spent*0.5f)), "ButtonSmall")
						|| Input.GetKeyUp(KeyCode.X)) {
							// The label quotes half of m_spent rounded to an integer, so 30 spent
							// shows 15 cubes. Clicking the button or pressing X sells the unit and
							// sets lState to None.
							selectedPlayer.Sell();
							lState=LevelState.None;
						}

						// target closer or further
						if (GUI.Button(new Rect(201, 0, 74, 64), (tFlag) ? "TARGETING\nCLOSER\nENEMY\nUNITS" : "TARGETING\nFUTHER\nENEMY\nUNITS", "ButtonSmall")
						|| Input.GetKeyUp(KeyCode.T)) {
							// Clicking the button or pressing T flips between targeting closer and
							// further enemies.
							selectedPlayer.targetClose=!selectedPlayer.targetClose;
						}
						
						GUI.EndGroup();
						
						// insideUI is set from whether the mouse lies in a fixed rect near the
						// screen corner. On iPad retina the rect is 700 by 128, twice the 350 by
						// 64 used elsewhere.
						if (GameManager.isIpadRetina) {
							if (new Rect(8, 8, 700, 128).Contains(Input.mousePosition)) {
								insideUI=true;
							} else {
								insideUI=false;
							}
						} else {
							if (new Rect(8, 8, 350, 64).Contains(Input.mousePosition)) {
								insideUI=true;
							} else {
								insideUI=false;
							}
						}
						
					} else if (PlayerDetailsGO.position.y<sHeight+ 10 && Event.current.type==EventType.Repaint) {		// because we can't hide it on the fly - make it as small as possible
						GUI.BeginGroup(new Rect(PlayerDetailsGO.position.x, PlayerDetailsGO.position.y, 130, 64));
						GUI.color=new Color(1f,1f,1f, 0.8f);
						GUI.DrawTexture(new Rect(0, 0, 130, 64), playerDetailsBack);
						GUI.EndGroup();
					}
					
					// cameras and speed controls
					
					GUI.color=Color.white;
					playerSelection.y=104f;
					// The right-hand button column starts in the bottom-right 50 by 50 slot, and
					// each button moves uiButtonRect up by 58. The order is pause, camera, then
					// speed and the info toggle where their modes allow them.
					uiButtonRect=new Rect(sWidth-58, sHeight-58, 50,50);
				
					// In POV camera mode none of the column, audio or bonus controls are drawn.
					if (throwCamera!=CamType.POV) {
					
						// pause button
						GUI.color=new Color(1f,1f,1f, 0.7f);
						// Pause also fires when Escape is released.
						if (GUI.Button(uiButtonRect, "", "PauseButton") || Input.GetKeyUp(KeyCode.Escape)) {
							_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
							StartCoroutine(ChangeState(State.Paused));
						}
						uiButtonRect.y-=58f;
					
						// game camera
						GUI.enabled=(nextClick<Time.time);
						// Key presses are not blocked by GUI.enabled, so nextClick is checked
						// again before switching between Normal and Ortho. The style names the
						// mode the button switches to, and other camera types are left unchanged.
						if (GUI.Button(uiButtonRect, "", (throwCamera==CamType.Ortho) ? "ButtonCamPers" : "ButtonCamOrtho") || Input.GetKeyUp(KeyCode.BackQuote) || Input.GetKeyUp(KeyCode.Backslash)) {
							if (nextClick<Time.time)
							{
								_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
								if (throwCamera==CamType.Normal) {
									ThrowTheCamera(CamType.Ortho);
								} else if (throwCamera==CamType.Ortho) {
									ThrowTheCamera(CamType.Normal);
								}
							}
						}
						GUI.enabled=true;
						uiButtonRect.y-=58f;
						
						// speed button - disallow online games
						if (GameManager.settings.opt_playMode==PlayModes.Defense || PhotonNetwork.offlineMode) {
							// The speed control appears in Defense or offline games. A click, = or
							// + cycles Slow to Normal to Fast and back to Slow, and SetGameSpeed
							// applies the new gSpeed.
							switch(gSpeed) {
								case GameSpeeds.Slow:
									if (GUI.Button(uiButtonRect, "", "SpeedButtonSlow")
									|| Input.GetKeyUp(KeyCode.Equals) || Input.GetKeyUp(KeyCode.Plus)) {
										_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
										gSpeed=GameSpeeds.Normal;
										SetGameSpeed();
									}
									break;
								case GameSpeeds.Normal:
									if (GUI.Button(uiButtonRect, "", "SpeedButtonNormal")
									|| Input.GetKeyUp(KeyCode.Equals) || Input.GetKeyUp(KeyCode.Plus)) {
										_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
										gSpeed=GameSpeeds.Fast;
										SetGameSpeed();
									}
									break;
								case GameSpeeds.Fast:
									if (GUI.Button(uiButtonRect, "", "SpeedButtonFast")
									|| Input.GetKeyUp(KeyCode.Equals) || Input.GetKeyUp(KeyCode.Plus)) {
										_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
										gSpeed=GameSpeeds.Slow;
										SetGameSpeed();
									}
									break;
							}
							uiButtonRect.y-=58f;
						}
						
						// player hp and info
						if (GameManager.settings.opt_playMode!=PlayModes.Defense) {
							if (GUI.Button(uiButtonRect, "", (GameManager.settings.opt_showUIInfo) ? "ButtonShowInfoOn" : "ButtonShowInfoOff") || Input.GetKeyUp(KeyCode.I)) {
								_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
								GameManager.settings.opt_showUIInfo=!GameManager.settings.opt_showUIInfo;
								ShowPlayerNameTags();
							}
						}
						
						// audio
						GUI.enabled=(nextClick<Time.time);
						// The audio button or M opens and closes the mixer. Each use pushes
						// nextClick one second ahead, which also disables the camera button for
						// that time.
						if (GUI.Button(new Rect(sWidth-116, sHeight-58, 50,50), "", "AudioButtonOn") || Input.GetKeyUp(KeyCode.M)) {
							
							if (nextClick<Time.time)
							{
								nextClick=Time.time+1.0f;
								_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
								
								if (adjustingAudio) {
									// Settings are saved only when the mixer closes, so the slider
									// and theme changes made while it was open are saved then.
									GameManager.SaveSettings();
								}
								adjustingAudio=!adjustingAudio;	
							}
						}
						
						// eq
						if (adjustingAudio) {	
							GUI.enabled=true;
							// The mixer panel sits left of the audio button. The labels show the
							// volume in tenths, rounded: 0.64 shows 6, and 0.04 shows as off.
							GUI.BeginGroup(new Rect(sWidth-566, sHeight-177, 500, 110), "", "black");			// menu
							
							// titles
							GUI.Label(new Rect(10,10,130,40), (Mathf.RoundToInt(GameManager.settings.opt_volumeMusic*10f)>0) ? string.Format("MUSIC VOL {0}", Mathf.RoundToInt(GameManager.settings.opt_volumeMusic*10f)) : "MUSIC IS OFF", "UI_Right_10");
							// The music slider works on the local musicVol copy. The SFX slider
							// writes the setting directly.
							musicVol=GUI.HorizontalSlider(new Rect(150, 10, 90, 40), musicVol, 0f, 1f);	// music	
							if (musicVol!=GameManager.settings.opt_volumeMusic) {
								// AdjustVolume is called only when the slider value differs from
								// the stored setting.
								_MusicManager.inst.AdjustVolume(musicVol);
							}
							GUI.Label(new Rect(260,10,130,40), (Mathf.RoundToInt(GameManager.settings.opt_volumeSFX*10f)>0) ? string.Format("SFX VOL {0}", Mathf.RoundToInt(GameManager.settings.opt_volumeSFX*10f)) : "SFX IS OFF", "UI_Right_10");
							GameManager.settings.opt_volumeSFX=GUI.HorizontalSlider(new Rect(400, 10, 90, 40), GameManager.settings.opt_volumeSFX, 0f, 1f);
							
							// Theme buttons are disabled while a theme switch is in progress. Each
							// play mode keeps its own theme index from 0 to 5: going forward past
							// 5 wraps to 0, going back past 0 wraps to 5, and the new theme starts
							// playing straight away.
							GUI.enabled=!_MusicManager.inst.switchingTheme;
							switch (GameManager.settings.opt_playMode) {
								case PlayModes.Defense:
									GUI.Label(new Rect(10,60,170,40), "DEFENSE MUSIC", "UI_Right_10");
									if (GUI.Button(new Rect(450,60,40,40), "", "PlayButton")) {
										_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
										GameManager.settings.opt_defaultMusicDefense++;
										if (GameManager.settings.opt_defaultMusicDefense>5) {
											GameManager.settings.opt_defaultMusicDefense=0;
										}
										_MusicManager.inst.PlayTheme(GameManager.settings.opt_defaultMusicDefense);
									}
									// themeNames needs an entry for each index from 0 to 5.
									GUI.Label(new Rect(240,60,200,40), _MusicManager.inst.themeNames[GameManager.settings.opt_defaultMusicDefense].ToUpper(), "Button");
									if (GUI.Button(new Rect(190,60,40,40), "", "RevButton")) {
										_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
										GameManager.settings.opt_defaultMusicDefense--;
										if (GameManager.settings.opt_defaultMusicDefense<0) {
											GameManager.settings.opt_defaultMusicDefense=5;
										}
										_MusicManager.inst.PlayTheme(GameManager.settings.opt_defaultMusicDefense);
									}
									break;
								case PlayModes.Skirmish:
									GUI.Label(new Rect(10,60,170,40), "SKIRMISH MUSIC", "UI_Right_10");
									if (GUI.Button(new Rect(450,60,40,40), "", "PlayButton")) {
										_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
										GameManager.settings.opt_defaultMusicSkirmish++;
										if (GameManager.settings.opt_defaultMusicSkirmish>5) {
											GameManager.settings.opt_defaultMusicSkirmish=0;
										}
										_MusicManager.inst.PlayTheme(GameManager.settings.opt_defaultMusicSkirmish);
									}
									GUI.Label(new Rect(240,60,200,40), _MusicManager.inst.themeNames[GameManager.settings.opt_defaultMusicSkirmish].ToUpper(), "Button");
									if (GUI.Button(new Rect(190,60,40,40), "", "RevButton")) {
										_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
										GameManager.settings.opt_defaultMusicSkirmish--;
										if (GameManager.settings.opt_defaultMusicSkirmish<0) {
											GameManager.settings.opt_defaultMusicSkirmish=5;
										}
										_MusicManager.inst.PlayTheme(GameManager.settings.opt_defaultMusicSkirmish);
									}
									break;
								case PlayModes.Mayhem:
									GUI.Label(new Rect(10,60,170,40), "MAYHEM MUSIC", "UI_Right_10");
									if (GUI.Button(new Rect(450,60,40,40), "", "PlayButton")) {
										_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
										GameManager.settings.opt_defaultMusicMayhem++;
										if (GameManager.settings.opt_defaultMusicMayhem>5) {
											GameManager.settings.opt_defaultMusicMayhem=0;
										}
										_MusicManager.inst.PlayTheme(GameManager.settings.opt_defaultMusicMayhem);
									}
									GUI.Label(new Rect(240,60,200,40), _MusicManager.inst.themeNames[GameManager.settings.opt_defaultMusicMayhem].ToUpper(), "Button");
									if (GUI.Button(new Rect(190,60,40,40), "", "RevButton")) {
										_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
										GameManager.settings.opt_defaultMusicMayhem--;
										if (GameManager.settings.opt_defaultMusicMayhem<0) {
											GameManager.settings.opt_defaultMusicMayhem=5;
										}
										_MusicManager.inst.PlayTheme(GameManager.settings.opt_defaultMusicMayhem);
									}
									break;
							}
							GUI.enabled=true;
							GUI.EndGroup();
						}			
						GUI.enabled=true;
						// Bonus slots exist only in Defense with a package manager present. bonusY
						// is sHeight/2-104 and slot n sits n*58 lower, so with sHeight 768 slot 2
						// is at 396.
						if (_PackageManager.inst!=null && GameManager.settings.opt_playMode==PlayModes.Defense) {
							int bonusY=sHeight/2-58-46;
							for (int n=0; n<_PackageManager.inst.bonusSlots.Length; n++) {
								// Slot values above 90 show the dimmed placeholder. Other values
								// are 1-based indexes into bonusColours, packageInitials and
								// packageStrings.
								if (_PackageManager.inst.bonusSlots[n]>90) {
									GUI.color=new Color(1f, 1f, 1f,0.3f);
									GUI.DrawTexture(new Rect(sWidth-58, bonusY+ (n*58), 50, 50), _PackageManager.inst.bonusPlaceholder);
								} else {
									// Without any colours the bonus button is drawn untinted.
									if (_PackageManager.inst.bonusColours.Length>0) {
										GUI.color=_PackageManager.inst.bonusColours[_PackageManager.inst.bonusSlots[n]-1];
									} else {
										GUI.color=new Color(1f,1f,1f, 1f);
									}
									if (GUI.Button(new Rect(sWidth-58, bonusY+ (n*58), 50, 50), _PackageManager.inst.packageInitials[_PackageManager.inst.bonusSlots[n]-1], "bonusButton")) {
										_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
										// The slot's value is copied into bonusUsed before
										// UseBonus runs, and the fader below reads that copy. The
										// timer starts at 1.1.
										bonusUsed[n]=_PackageManager.inst.bonusSlots[n];
										_PackageManager.inst.UseBonus(n);
										bonusUsedTimer[n]=1.1f;
									}
								}
								// A bonusUsed value of 99 means no fader. The timer doubles as the
								// label's alpha and drops by deltaTime on each handled pass; once
								// it goes below zero, it is clamped and the fader is hidden by
								// resetting the value to 99.
								if (bonusUsed[n]<99) {
									// we're still showing the 'packageused' fader
									Color c2=_PackageManager.inst.bonusColours.Length>0 ? _PackageManager.inst.bonusColours[bonusUsed[n]-1] : new Color(1f,1f,1f, 1f);
									c2.a=bonusUsedTimer[n];
									GUI.color=c2;
									bonusUsedTimer[n]-=Time.deltaTime;
									GUI.Label(new Rect(sWidth-198, bonusY+ (n*58), 132, 50), _PackageManager.inst.packageStrings[bonusUsed[n]-1],"bonusButton");
									if (bonusUsedTimer[n]<0f) {
										bonusUsedTimer[n]=0f;
										bonusUsed[n]=99;
									}
		
								}
							}
						}
					}
						
					// The unit HUD and the upper HUD are drawn on every Game pass, including in
					// POV mode.
					DoUnitHUDPlatform();
					UpperHUD();
					
					// demo mini hints
					if (GameManager.show_firstPurchase && !networkGame) {
						// The tutorial hints for the purchase panel and the cube counter show only
						// offline while show_firstPurchase is set. The purchase hint is placed
						// differently on iPad retina.
						GUI.color=Color.white;
						if (GameManager.isIpadRetina) {
							ShowFirstPlayWindow(new Vector2(100, 280), 390f, 205f, 0f, true, true, "THIS IS WHERE YOU CAN SEE WHICH CUBEMEN YOU CAN AFFORD AND WHERE YOU BUY THEM TO PLACE ON THE LEVEL. CLICK/TAP ONE OF THE NON-DISABLED BOXES TO SELECT THAT CUBEMAN AND THEN CLICK/TAP A VALID SPOT ON THE LEVEL.");
						} else {
							ShowFirstPlayWindow(new Vector2(80, 140), 390f, 205f, 0f, true, true, "THIS IS WHERE YOU CAN SEE WHICH CUBEMEN YOU CAN AFFORD AND WHERE YOU BUY THEM TO PLACE ON THE LEVEL. CLICK/TAP ONE OF THE NON-DISABLED BOXES TO SELECT THAT CUBEMAN AND THEN CLICK/TAP A VALID SPOT ON THE LEVEL.");
						}
						ShowFirstPlayWindow(new Vector2(216, 44), 400f, 90, 100, false, false, "YOU CAN SEE HOW MANY CUBES YOU HAVE TO SPEND HERE. YOU CAN ALSO SEE YOUR CURRENT SCORE AND HOW MANY LIVES YOU HAVE LEFT.");
					}	
					// The wave difficulty hint is likewise shown only offline.
					if (GameManager.show_firstWaveDiff && !networkGame) {
						GUI.color=Color.white;
						ShowFirstPlayWindow(new Vector2(103, 0), 420f, 140f, 0f, true, true, "THIS IS YOUR WAVE DIFFICULTY INDICATOR. GREEN MEANS AN EASY WAVE. DOUBLE RED MEANS SUPER HARD. USE THIS TO PLAN YOUR STRATEGY.");
					}	

					break;
					
			}
			
			// cancel clicks if over UI
			if (GameManager.GameState!=State.GameOver) {
				// A tooltip under the cursor blocks world clicks for 0.1 seconds and clears
				// canClick, except on the game-over screen.
				if (GUI.tooltip.Length>0) {
					nextClick=Time.time+0.1f;
					canClick=false;
				}
			}
		}
		
		// cover the base at the end game
		if (GameManager.GameState==State.GameOver && Event.current.type==EventType.Repaint) {
			// In GameOver, the curtain textures are painted last on Repaint, after the game-over
			// UI, using the same layout as the loading curtains.
			GUI.DrawTexture(new Rect(0f, 0f, sWidth, GOtop.transform.position.y), mainTopSwatch);
			GUI.DrawTexture(new Rect(sWidth/2-1250, GOtop.transform.position.y, 2500, mainTopHeight), mainTop);
			GUI.DrawTexture(new Rect(sWidth/2-380, GOtop.transform.position.y-180f, 760, 180), mainMen);
			GUI.DrawTexture(new Rect(sWidth/2-1250, GObottom.transform.position.y, 2500, mainBottomHeight), mainBottom);
			GUI.DrawTexture(new Rect(0f, GObottom.transform.position.y+mainBottomHeight, sWidth, sHeight -GObottom.transform.position.y -mainBottomHeight), mainBottomSwatch);
			return;
		}
		
	}
	
}
