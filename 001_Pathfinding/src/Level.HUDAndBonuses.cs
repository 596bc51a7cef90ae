/*
 * Draws the unit purchase column for small screens and the top-of-screen game HUD, and applies
 * three level-wide bonus effects to the lists of active players or agents. The GUI methods are
 * immediate-mode and run once per GUI event. Button clicks and key presses are handled on every
 * event, while textures and labels are drawn only on Repaint. ui_counter is shared between them:
 * while it is non-zero, UpperHUD only counts it up to 50 and then back to 0, and the closed unit
 * buttons skip their drawing. CheckKey lets the digit keys open or close the same unit slots that
 * the buttons do.
 */
using UnityEngine;
using System.Linq;

public partial class Level : Photon.MonoBehaviour
{
	/// <summary>
	/// Lays out one row per entry of units_Players for screens shorter than 640 pixels (see
	/// DoUnitHUDPlatform). The row whose index equals playerSpawnID is drawn as a wide open card
	/// with details, and every other row is drawn as a narrow button. It shares its fields and flow
	/// with DoUnitHUD and differs only in geometry.
	/// </summary>
	void DoUnitHUD_Android()
	{
		// While PlayerIconsGO sits at or left of x -60 nothing is drawn or clickable. Only x
		// follows the transform; y starts at whatever playerSelection holds on entry and then
		// grows per row.
		if (PlayerIconsGO.position.x > -60)
		{
			playerSelection.x = PlayerIconsGO.position.x;
			
			for (int i=0;i<units_Players.Length;i++)
			{
				// A slot is enabled only if its base cost plus its running increment fits the
				// local player's resources. For example, cost 20 plus increment 5 against 24
				// resources leaves the slot disabled.
				GUI.enabled = units_Players[i].m_cost + unitCostIncrementer[i] <= resources[GameManager.m_playerid];
				
				// In Defense with LimitedPlayers, eight or more units already in playerUpdates
				// disable every slot, even affordable ones. This matches the "/8" shown by
				// UpperHUD.
				if (GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_gameMode == GameModes.LimitedPlayers && playerUpdates.Count > 7)
				{
					GUI.enabled = false;
				}
				
				// These rectangles are rebuilt for each row from the current playerSelection, so
				// they always describe the row being processed.
				playerPositionRect64 = new Rect(playerSelection.x,playerSelection.y+7,64,58);
				playerPositionRect58 = new Rect(playerSelection.x,playerSelection.y+10,58,54);
				playerButtonRectClosed = new Rect(playerSelection.x,playerSelection.y,67,58);
				
				playerNameRect = new Rect(playerSelection.x+9,playerSelection.y+5,58,10);
				playerCostRect = new Rect(playerSelection.x,playerSelection.y+39,59,10);
				
				if (playerSpawnID == i)
				{
					GUI.color = new Color(1f,1f,1f,1.0f);
					
					// Clicking the wide card, or pressing this slot's digit again, closes it. It
					// also leaves spawn state and hides the placement brush. The key check is not
					// gated by GUI.enabled here, so an open slot can always be closed.
					if (GUI.Button(new Rect(playerSelection.x,playerSelection.y,210,58), string.Empty, "PlayerButtonWide") || CheckKey(i+1))
					{
						_SoundManager.inst.PlaySFX(SoundEffects.click,1.5f);
						SetPlayerSpawnID(99);
						lState = LevelState.None;
						brush.GetComponent<Renderer>().enabled =  false;
					}
					
					// Drawing is limited to Repaint so that each texture and label is emitted once
					// per frame rather than once per input or layout event.
					if (Event.current.type == EventType.Repaint)
					{
						GUI.color = GameManager.connectionDetails.pMenUIColour;
						
						// In Defense with JustRockets, every slot shows a rocket image, whatever
						// its index.
						if (GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_gameMode == GameModes.JustRockets)
						{
							GUI.DrawTexture(playerPositionRect64, imagesRocket[characterIndex[i]]);
						}
						else
						{
							// The slot index picks the image set, and characterIndex[i] picks the
							// variant within it. Slots past index 7 get no image.
							switch (i)
							{
								case 0:
								GUI.DrawTexture(playerPositionRect64, imagesGrunt[characterIndex[i]]);
								break;
								case 1:
								GUI.DrawTexture(playerPositionRect64, imagesFlamer[characterIndex[i]]);
								break;
								case 2:
								GUI.DrawTexture(playerPositionRect64, imagesMortar[characterIndex[i]]);
								break;
								case 3:
								GUI.DrawTexture(playerPositionRect64, imagesFreeze[characterIndex[i]]);
								break;
								case 4:
								GUI.DrawTexture(playerPositionRect64, imagesRocket[characterIndex[i]]);
								break;
								case 5:
								GUI.DrawTexture(playerPositionRect64, imagesLaser[characterIndex[i]]);
								break;
								case 6:
								GUI.DrawTexture(playerPositionRect64, imagesSniper[characterIndex[i]]);
								break;
								case 7:
								GUI.DrawTexture(playerPositionRect64, imagesMedic[characterIndex[i]]);
								break;
							}
						}
						GUI.color = new Color(1f,1f,1f,1f);
						GUI.Label(new Rect(playerSelection.x + 6,playerSelection.y+2,44,10), string.Format("{0} : {1}", units_Players[i].m_agentName, units_Players[i].m_agentWeapon), "UI_Left_6");
						GUI.Label(new Rect(playerSelection.x + 141,playerSelection.y+2,64,10), string.Format("{0} CUBES", units_Players[i].m_cost + unitCostIncrementer[i]), "UI_Right_6");
						
						GUI.color = new Color(1f,1f,1f,0.7f);
						// Shown HP is m_hits times ten, so 12 hits reads "120 HP".
						GUI.Label(new Rect(playerSelection.x + 6,playerSelection.y+43,64,10), string.Format("{0} HP", units_Players[i].m_hits *10), "UI_Left_6");
						GUI.color = new Color(1f,1f,1f,0.5f);
						
						GUI.Label(new Rect(playerSelection.x + 57,playerSelection.y+14,140,51), units_Players[i].m_agentDescription, "NE_Left_11");
					}
				}
				else
				{
					// Closed slots accept clicks and key presses only when enabled. Disabled slots
					// are only drawn greyed below.
					if (GUI.enabled)
					{
						GUI.color = new Color(1f,1f,1f,1.0f);
						
						// The tooltip carries the slot index as text. After the loop's draw pass
						// it comes back through GUI.tooltip and is parsed into characterTooltip.
						if (GUI.Button(playerButtonRectClosed, new GUIContent(string.Empty, (GUI.enabled ? i.ToString() : string.Empty) ), "PlayerButton") || CheckKey(i+1))
						{
							_SoundManager.inst.PlaySFX(SoundEffects.click,1.5f);
							playerSpawnID = i;
							lState = LevelState.Spawn;
							brush.GetComponent<Renderer>().enabled =  true;
						}
					}
					
					if (Event.current.type == EventType.Repaint)
					{
						// While ui_counter runs, closed slots are not drawn at all, though clicks
						// on them are still processed above.
						if (ui_counter == 0)
						{
							if (GUI.enabled)
							{
								GUI.color = GameManager.connectionDetails.pMenUIColour;
							}
							else
							{
								GUI.color = new Color(1f,1f,1f,0.3f);
								GUI.Label(playerButtonRectClosed, string.Empty, "playerButton");
							}
							
							if (GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_gameMode == GameModes.JustRockets)
							{
								GUI.DrawTexture(playerPositionRect58, imagesRocket[characterIndex[i]]);
							}
							else
							{
								switch (i)
								{
									case 0:
									GUI.DrawTexture(playerPositionRect58, imagesGrunt[characterIndex[i]]);
									break;
									case 1:
									GUI.DrawTexture(playerPositionRect58, imagesFlamer[characterIndex[i]]);
									break;
									case 2:
									GUI.DrawTexture(playerPositionRect58, imagesMortar[characterIndex[i]]);
									break;
									case 3:
									GUI.DrawTexture(playerPositionRect58, imagesFreeze[characterIndex[i]]);
									break;
									case 4:
									GUI.DrawTexture(playerPositionRect58, imagesRocket[characterIndex[i]]);
									break;
									case 5:
									GUI.DrawTexture(playerPositionRect58, imagesLaser[characterIndex[i]]);
									break;
									case 6:
									GUI.DrawTexture(playerPositionRect58, imagesSniper[characterIndex[i]]);
									break;
									case 7:
									GUI.DrawTexture(playerPositionRect58, imagesMedic[characterIndex[i]]);
									break;
								}
							}
							
							if (GUI.enabled)
							{
								GUI.color = new Color(1f,1f,1f,1f);
							}
							else
							{
								GUI.color = new Color(1f,1f,1f,0.3f);
							}
							
							GUI.Label(playerNameRect, units_Players[i].m_agentName, "UI_Left_6");
							GUI.Label(playerCostRect, string.Format("{0}", units_Players[i].m_cost + unitCostIncrementer[i]), "UI_Right_6");
							
							// GUI.tooltip holds the tooltip of the hovered control, here a slot
							// index string such as "3", which becomes characterTooltip 3. When it
							// is empty, 999 is stored instead.
							if (GUI.tooltip.Length > 0)
							{
								characterTooltip = System.Convert.ToInt32(GUI.tooltip);
							}
							else
							{
								characterTooltip = 999;
							}
						}
					}
				}
				
				// Rows are stacked 61 pixels apart, about the 58-pixel button height plus a small
				// gap.
				playerSelection.y += 61;
			}
		}
		// Restores GUI.enabled so that later GUI code is not left disabled by the last slot's
		// affordability.
		GUI.enabled = true;
	}
	
	/// <summary>
	/// Draws the top HUD on Repaint only: wave countdown dial and difficulty, the local player's
	/// score, resources, lives and wave, and opponent panels outside Defense. It also draws the
	/// mode label, hover popups for a selected enemy and the selected player, and the achievement
	/// and new-enemy banners.
	/// </summary>
	void UpperHUD()
	{
		if (Event.current.type == EventType.Repaint)
		{
			// A non-zero ui_counter suppresses the whole HUD. It counts one per Repaint, and on
			// reaching 50 it wraps to 0, which lets the HUD draw again from the next Repaint.
			if (ui_counter > 0)
			{
				ui_counter++;
				
				if (ui_counter == 50)
				{
					ui_counter = 0;
				}
			}
			else
			{
				GUI.color = colorFader;
				// The remaining countdown fraction is scaled by Length - 2 and clamped to a valid
				// index. For example, with 14 frames and half the countdown left, 0.5 * 12 rounds
				// to frame 6, and a full countdown gives frame 12.
				int wavecountTime = Mathf.Clamp(Mathf.RoundToInt((waves[waveNumber].waveCountdown/waveCountDownStart) * (waveCounterGraphic.Length - 2)),0,(waveCounterGraphic.Length - 1));
				GUI.DrawTexture(new Rect(8,8,waveCounterGraphic[0].width,waveCounterGraphic[0].height), waveCounterGraphic[wavecountTime]);
				GUI.DrawTexture(new Rect(8,79,waveDifficulty[0].width,waveDifficulty[0].height), waveDifficulty[waves[waveNumber].waveDifficulty]);
				
				// Frame 13 is laid over the dial with alpha equal to spawnCountdown /
				// waveSpawnTime, so it fades as spawnCountdown falls.
				GUI.color = new Color(1f,1f,1f,spawnCountdown/waves[waveNumber].waveSpawnTime);
				GUI.DrawTexture(new Rect(8,8,waveCounterGraphic[0].width,waveCounterGraphic[0].height), waveCounterGraphic[13]);
				
				Rect playerInfoRect;
				playerInfoRect = new Rect(100,9,200,20);
				
				
				// Defense stacks score, resources, lives and wave at 17-pixel steps from y 9. Each
				// value's alpha comes from its own flash value.
				if (GameManager.settings.opt_playMode == PlayModes.Defense)
				{
					GUI.color = GameManager.connectionDetails.pUIColour;
					GUI.DrawTexture(new Rect(80,9,14,65),UI_Icons);
					
					GUI.color = new Color(0.6f,0.6f,0.6f,flashScore[GameManager.m_playerid]);
					// "{0:000000}" pads to six digits, so a score of 1234 shows as 001234.
					GUI.Label(playerInfoRect, string.Format("{0:000000}", tempScore[GameManager.m_playerid]), "UI_Left_14");
					
					if (enemyScoreMulitplier > 1)
					{
						GUI.color = new Color(0.8f,0.6f,0.6f,flashScore[GameManager.m_playerid]);
						GUI.Label(new Rect(218,9,20,20), string.Format("+{0}",enemyScoreMulitplier), "UI_Left_14");
					}
					
					playerInfoRect.y += 17;
					GUI.color = new Color(0.9f,0.9f,0.9f,flashResources[GameManager.m_playerid]);
					GUI.Label(playerInfoRect, string.Format("{0:0000}", tempResources[GameManager.m_playerid]), "UI_Left_14");
					
					playerInfoRect.y += 17;
					GUI.color = new Color(0.6f,0.6f,0.6f,flashLives[GameManager.m_playerid]);
					GUI.Label(playerInfoRect, string.Format("{0:00}", lives[GameManager.m_playerid]), "UI_Left_14");
					
					playerInfoRect.y += 17;
					GUI.color = new Color(0.6f,0.6f,0.6f,flashWave);
					
					if (GameManager.settings.opt_gameMode == GameModes.Endless)
					{
						GUI.Label(playerInfoRect, string.Format("{0:000}", waveNumberEndless + 1), "UI_Left_14");
					}
					else
					{
						// Outside Endless, the wave shows as current/total, so the third of ten
						// waves reads 03/10.
						GUI.Label(playerInfoRect, string.Format("{0:00}/{1:00}", waveNumber + 1, waves.Count), "UI_Left_14");
					}
				}
				else
				{
					// In other play modes the local panel greys out once the local connection has
					// no lives left. The GUI.enabled state is reused per opponent below.
					GUI.enabled = lives[GameManager.connectionDetails.pIndex] > 0;
					
					GUI.color = GameManager.connectionDetails.pUIColour;
					GUI.DrawTexture(new Rect(80,9,14,65),UI_Icons);
					GUI.color = new Color(0.6f,0.6f,0.6f,0.4f);
					GUI.Label(playerInfoRect, "YOU", "UI_Left_14");
					playerInfoRect.y += 17;
					GUI.color = new Color(0.6f,0.6f,0.6f,flashScore[GameManager.m_playerid]);
					GUI.Label(playerInfoRect, string.Format("{0:000000}", tempScore[GameManager.m_playerid]), "UI_Left_14");
					
					if (enemyScoreMulitplier > 1)
					{
						GUI.color = new Color(0.8f,0.6f,0.6f,flashScore[GameManager.m_playerid]);
						GUI.Label(new Rect(218,26,20,20), string.Format("+{0}",enemyScoreMulitplier), "UI_Left_14");
					}
					
					playerInfoRect.y += 17;
					GUI.color = new Color(0.9f,0.9f,0.9f,flashResources[GameManager.m_playerid]);
					GUI.Label(playerInfoRect, string.Format("{0:0000}", tempResources[GameManager.m_playerid]), "UI_Left_14");
					
					playerInfoRect.y += 17;
					GUI.color = new Color(0.6f,0.6f,0.6f,flashLives[GameManager.m_playerid]);
					GUI.Label(playerInfoRect, string.Format("{0:00}", lives[GameManager.m_playerid]), "UI_Left_14");
					
					int tempHeight = 9;
					Rect playerCountRect;
					if (GameManager.settings.opt_showUIInfo)
					{
						// Only dictionary keys 0 to Count - 1 are visited. ContainsKey skips gaps,
						// and the local player is skipped by pIndex.
						for (int i = 0; i < GameManager.connectionList.Count ; i++)
						{
							if (GameManager.connectionList.ContainsKey(i) && GameManager.connectionList[i].pIndex != GameManager.m_playerid)
							{
								GUI.enabled = GameManager.connectionList[i].pLives > 0;
								
								// The target frame is drawn only around the current target and
								// only while that opponent still has lives. GUI.enabled has just
								// been set to that condition.
								if (GameManager.connectionList[i].pIndex == GameManager.connectionDetails.pCurrentTarget && GUI.enabled)
								{
									GUI.color = GameManager.connectionDetails.pUIColour;
									GUI.Label(new Rect(sWidth - 24, tempHeight - 7,22,79),string.Empty,"TeamTargetSelection");
								}
								
								playerCountRect = new Rect(sWidth - 128,tempHeight,100,20);
								GUI.color = GameManager.connectionList[i].pUIColour;
								GUI.DrawTexture(new Rect(sWidth - 22,tempHeight,14,65),UI_Icons);
								GUI.color = new Color(0.6f,0.6f,0.6f,0.4f);
								GUI.Label(playerCountRect, GameManager.connectionList[i].pName, "UI_Right_14");
								
								playerCountRect.y += 17;
								GUI.color = new Color(0.6f,0.6f,0.6f,flashScore[GameManager.connectionList[i].pIndex]);
								GUI.Label(playerCountRect, string.Format("{0:000000}",tempScore[GameManager.connectionList[i].pIndex]), "UI_Right_14");
								
								playerCountRect.y += 17;
								GUI.color = new Color(0.9f,0.9f,0.9f,flashResources[GameManager.connectionList[i].pIndex]);
								GUI.Label(playerCountRect, string.Format("{0:0000}", tempResources[GameManager.connectionList[i].pIndex]), "UI_Right_14");
								
								playerCountRect.y += 17;
								GUI.color = new Color(0.6f,0.6f,0.6f,flashLives[GameManager.connectionList[i].pIndex]);
								GUI.Label(playerCountRect, string.Format("{0:00}",lives[GameManager.connectionList[i].pIndex]), "UI_Right_14");
								
								// Full panels stack 80 pixels apart and compact panels 43 apart,
								// starting at y 9 down the right edge.
								tempHeight += 80;
							}
						}
					}
					else
					{
						for (int i = 0; i < GameManager.connectionList.Count ; i++)
						{
							if (GameManager.connectionList.ContainsKey(i) && GameManager.connectionList[i].pIndex != GameManager.m_playerid)
							{
								GUI.enabled = GameManager.connectionList[i].pLives > 0;
								
								if (GameManager.connectionList[i].pIndex == GameManager.connectionDetails.pCurrentTarget && GUI.enabled)
								{
									GUI.color = GameManager.connectionDetails.pUIColour;
									GUI.Label(new Rect(sWidth - 24, tempHeight - 4,22,45),string.Empty,"TeamTargetSelectionSmall");
								}
								
								playerCountRect = new Rect(sWidth - 128,tempHeight,100,20);
								GUI.color = GameManager.connectionList[i].pUIColour;
								GUI.DrawTexture(new Rect(sWidth - 22,tempHeight + 3,14,31),UI_Icons_Small);
								GUI.color = new Color(0.6f,0.6f,0.6f,0.4f);
								GUI.Label(playerCountRect, GameManager.connectionList[i].pName, "UI_Right_10");
								
								playerCountRect.y += 17;
								GUI.color = new Color(0.6f,0.6f,0.6f,flashLives[GameManager.connectionList[i].pIndex]);
								GUI.Label(playerCountRect, string.Format("{0:00}",lives[GameManager.connectionList[i].pIndex]), "UI_Right_10");
								
								tempHeight += 43;
							}
						}
					}
					
					GUI.color = GameManager.connectionDetails.pUIColour;
					GUI.DrawTexture(new Rect(sWidth/2 - 30,9,14,14),UI_Icon_Wave);
					GUI.color = new Color(0.6f,0.6f,0.6f,flashWave);
					// A wave total of 999 or more is shown as UNLIMITED instead of a number.
					if (selectedNumberOfWaves < 999)
					{
						GUI.Label(new Rect(sWidth/2 - 10,9,100,20), string.Format("{0:00}/{1:00}", waveNumberEndless + 1, selectedNumberOfWaves), "UI_Left_14");
					}
					else
					{
						GUI.Label(new Rect(sWidth/2 - 10,9,100,20), string.Format("{0:0}/{1}", waveNumberEndless + 1, "UNLIMITED"), "UI_Left_14");
					}
					
					if (GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams)
					{
						GUI.color = Color.white;
						GUI.DrawTexture(new Rect(sWidth/2 - 82,27,200,20), teamBalanceBack);
						// The indicator's x is offset from screen centre by teamBalance, so the
						// balance value moves it left or right across the bar.
						GUI.DrawTexture(new Rect(sWidth/2 + teamBalance + 12,32,10,10), teamBalanceIndicator); 
					}
					
					if(networkMessage.Length > 0)
					{
						GUI.color = new Color(1f,1f,1f,networkMessageFader);
						GUI.Label(new Rect(sWidth/2 -200,40,440,20), networkMessage, "UI_Center_10");
					}
				}
				
				if (GameManager.settings.opt_playMode == PlayModes.Defense)
				{
					GUI.color = new Color(0.6f,0.6f,0.6f,0.2f);
					
					if (GameManager.settings.opt_gameMode == GameModes.LimitedPlayers)
					{
						GUI.Label(new Rect(sWidth - 208,8,200,20), "LIMITED PLAYERS :: " + playerUpdates.Count + "/8", "UI_Right_14");
					}
					else if (GameManager.settings.opt_gameMode == GameModes.LimitedCubes)
					{
						GUI.Label(new Rect(sWidth - 208,8,200,20), "LIMITED CUBES", "UI_Right_14");
					}
					else if (GameManager.settings.opt_gameMode == GameModes.JustRockets)
					{
						GUI.Label(new Rect(sWidth - 208,8,200,20), "JUST ROCKETS", "UI_Right_14");
					}
					else if (GameManager.settings.opt_gameMode == GameModes.Endless)
					{
						GUI.Label(new Rect(sWidth - 208,8,200,20), "ENDLESS WAVES", "UI_Right_14");
					}
					else if (GameManager.settings.opt_gameMode == GameModes.SuddenDeath)
					{
						GUI.Label(new Rect(sWidth - 208,8,200,20), "SUDDEN DEATH", "UI_Right_14");
					}
				}
				
				GUI.color = Color.white;
				
				// The detail popup for a selected enemy is placed from its stored screen position.
				if (selectedAlternate != null)
				{
					bx = selectedAlternatePos.x;
					by = selectedAlternatePos.y;
					
					// Popups right of centre are pulled left by up to 130 pixels. For example,
					// with sWidth 1024, bx 700 gives 700 - min(188, 130) = 570, while bx 400 stays
					// 400.
					bx = bx - Mathf.Clamp(bx - (sWidth/2) , 0 ,130);
					
					// A position in the lowest quarter of the screen is raised by 130 so the popup
					// sits above it.
					if (by < ((int)(sHeight / 4.0f)))
					{
						by += 130;
					}
					
					// On Retina iPads the position is halved to match the GUI's coordinates.
					if (GameManager.isIpadRetina)
					{
						bx /= 2;
						by /= 2;
					}
					
					// by is measured from the bottom of the screen, so sHeight - by converts it to
					// GUI's top-down y.
					GUI.BeginGroup(new Rect(bx, sHeight - by, 150, 36));
					
					// The popup is tinted with the owning side's menu colour when that side is in
					// connectionList. Otherwise it keeps the white set above.
					if (GameManager.connectionList.ContainsKey((int)selectedAlternate.m_side))
					{
						GUI.color = GameManager.connectionList[(int)selectedAlternate.m_side].pMenUIColour;
					}
					
					GUI.DrawTexture(new Rect(0,0,150,36), altDetailsBack);
					
					GUI.color = new Color(1,1,1,0.6f);
					
					GUI.Label(new Rect(8, 8, 134, 10), selectedAlternate.m_agentName, "UI_Left_6");
					
					if (selectedAlternate.m_agentWeapon != "NONE")
					{
						GUI.Label(new Rect(8, 8, 134, 10), selectedAlternate.m_agentWeapon, "UI_Right_6");
					}
					
					// The health bar is drawn only for a unit that still has hits. GetHealthBar
					// supplies the texture index.
					if (selectedAlternate.m_hits > 0 )
					{
						GUI.DrawTexture(new Rect(18,26,114,6),playerHealthBar[selectedAlternate.GetHealthBar()]);
					}
					
					GUI.EndGroup();
				}
				
				// The selected player's popup is not shown in the POV camera.
				if (throwCamera != CamType.POV && selectedPlayer != null)
				{
					bx = selectedPlayerPos.x;
					by = selectedPlayerPos.y;
					
					bx = bx - Mathf.Clamp(bx - (sWidth/2) , 0 ,130);
					
					if (by < ((int)(sHeight / 4.0f)))
					{
						by += 130;
					}
					
					if (GameManager.isIpadRetina)
					{
						bx /= 2;
						by /= 2;
					}
					
					GUI.BeginGroup(new Rect(bx, sHeight - by, 150, 36));
					GUI.color = GameManager.connectionDetails.pMenUIColour;
					GUI.DrawTexture(new Rect(0,0,150,36), altDetailsBack);
					
					GUI.color = new Color(1,1,1,0.6f);
					
					GUI.Label(new Rect(8, 8, 134, 10), selectedPlayer.m_agentName, "UI_Left_6");
					GUI.Label(new Rect(8, 8, 134, 10), selectedPlayer.m_agentWeapon, "UI_Right_6");
					
					if (selectedPlayer.m_hits > 0 )
					{
						GUI.DrawTexture(new Rect(18,26,114,6),playerHealthBar[selectedPlayer.GetHealthBar()]);
					}
					
					GUI.EndGroup();
					
					insideUI = false;
				}
				
				// Re-enables the GUI after the per-player greying above, so the banners always
				// draw at full state.
				GUI.enabled = true;
				
				// Only the first queued achievement is shown, at the y that achievementGO
				// currently has.
				if (achievementText.Count > 0)
				{
					GUI.BeginGroup(new Rect(sWidth/2 - 170,achievementGO.position.y,340,60));
					GUI.DrawTexture(new Rect(0,0,340,60),achievementBack);
					GUI.Label(new Rect(60,20,275,40), achievementText[0], "UI_Center_14");
					GUI.EndGroup();
				}
				
				// The new-enemy card appears only in Defense, while showingNewEnemy is set and
				// firstEnemyIndex points at an entry of units_Agents.
				if (showingNewEnemy && GameManager.firstEnemyIndex > -1 && GameManager.settings.opt_playMode == PlayModes.Defense)
				{
					GUI.BeginGroup(new Rect(sWidth  - 310,newEnemyGO.position.y,300,115));
					GUI.DrawTexture(new Rect(0,0,300,115),newEnemyBack);
					
					GUI.color = new Color(1,1,1,0.5f);
					GUI.Label(new Rect(72,24,55,20), "NAME", "NE_Right_15");
					GUI.Label(new Rect(72,37,55,20), "WEAPON", "NE_Right_15");
					GUI.Label(new Rect(72,50,55,20), "HP", "NE_Right_15");
					
					GUI.color = new Color(1,1,1,0.8f);
					GUI.Label(new Rect(142,24,148,20), units_Agents[GameManager.firstEnemyIndex].m_agentName, "NE_Left_15");
					GUI.Label(new Rect(142,37,148,20), units_Agents[GameManager.firstEnemyIndex].m_agentWeapon, "NE_Left_15");
					GUI.Label(new Rect(142,50,148,20), units_Agents[GameManager.firstEnemyIndex].m_hits.ToString(), "NE_Left_15");
					
					GUI.Label(new Rect(72,67,220,68), units_Agents[GameManager.firstEnemyIndex].m_agentDescription, "NE_Left_14");
					GUI.EndGroup();
				}
			}
		}
	}
	
	/// <summary>
	/// Reports whether the current GUI event is a key press typing the given number. It is called
	/// from the unit HUDs with slot index + 1, so slot 0 answers to '1'.
	/// </summary>
	bool CheckKey(int key)
	{
		Event e = Event.current;
		
		// Only the first character of the number's text is compared, so the check is meaningful
		// for 1 to 9.
		if (e.isKey && e.type == EventType.KeyDown && e.character == key.ToString()[0])
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Calls HealMyself on every non-null entry of playerUpdates.
	/// </summary>
	public void BonusHealPlayers()
	{
		if (playerUpdates.Count == 0)
		{
			return;
		}
		
		for (int c = 0; c < playerUpdates.Count; c++)
		{
			if(playerUpdates[c] != null)
			{
				playerUpdates[c].HealMyself();
			}
		}
	}
	
	/// <summary>
	/// Shakes the active Normal or Ortho camera, then calls TakeDamageFromBonus on every non-null
	/// agent. With no agents it returns before the shake.
	/// </summary>
	public void BonusDamageAgents()
	{
		if (agentUpdates.Count == 0)
		{
			return;
		}
		
		// dontMultiply is true only while the damage loop runs, so anything reading it during
		// these TakeDamageFromBonus calls sees true. It is cleared afterwards.
		dontMultiply = true;
		
		// The POV camera gets no shake. Both shakes use the same duration and strength.
		if (throwCamera == CamType.Normal)
		{
			cameraT.shake(0.3f, new Vector3(0.2f,0.2f,0), ShakeType.Eulers, 1, true);
		}
		else
		if (throwCamera == CamType.Ortho)
		{
			cameraOrthT.shake(0.3f, new Vector3(0.2f,0.2f,0), ShakeType.Eulers, 1, true);
		}
		
		for (int c = 0; c < agentUpdates.Count; c++)
		{
			if(agentUpdates[c] != null)
			{
				agentUpdates[c].TakeDamageFromBonus();
			}
		}
		
		dontMultiply = false;
	}
	
	/// <summary>
	/// Calls TempSlowDown on every non-null agent with hits left, so agents at zero hits are not
	/// slowed.
	/// </summary>
	public void BonusFreezeAgents()
	{
		if (agentUpdates.Count == 0)
		{
			return;
		}
		
		for (int c = 0; c < agentUpdates.Count; c++)
		{
			if(agentUpdates[c] != null && agentUpdates[c].m_hits > 0)
			{
				agentUpdates[c].TempSlowDown();
			}
		}
	}
}
