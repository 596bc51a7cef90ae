/*
 * Draws the end-of-game result tables and the unit purchase column for screens at least 640 pixels
 * tall. DoUnitHUDPlatform chooses between that column and the small-screen one by screen height.
 * EndGameLadderUI_Teams shows two fixed rows, for firstPlaceTeam and secondPlaceTeam, read from
 * the per-team arrays. EndGameLadderUI_Network shows one row per finalLadder entry, in list order.
 * DoUnitHUD follows the same click, key and Repaint flow as DoUnitHUD_Android, with taller rows.
 */
using System;
using UnityEngine;

public partial class Level : Photon.MonoBehaviour
{
	/// <summary>
	/// Draws a header band at startPosY, then two 34-pixel rows. Each row gives the team's colour
	/// swatch, NPC kills, unit kills, units lost, lives left and score, indexed by firstPlaceTeam
	/// and secondPlaceTeam.
	/// </summary>
	private void EndGameLadderUI_Teams(int startPosY)
	{
		int yy = startPosY;
		
		// table start
		int xx = sWidth / 2 - 260;
		// The 520-pixel table starts 260 left of screen centre, so it is centred horizontally.
		int width = 520;
		
		// table top
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		GUI.Label (new Rect (xx, yy - 2, width, 32), string.Empty, "red");
		
		GUI.color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
		GUI.Label (new Rect (xx + 200, yy + 5, 40, 32), "NPC", "UI_Center_8_Mid");
		GUI.Label (new Rect (xx + 200, yy + 15, 40, 32), "KILLS", "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 260, yy + 5, 40, 32), "UNIT", "UI_Center_8_Mid");
		GUI.Label (new Rect (xx + 260, yy + 15, 40, 32), "KILLS", "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 320, yy + 5, 40, 32), "UNITS", "UI_Center_8_Mid");
		GUI.Label (new Rect (xx + 320, yy + 15, 40, 32), "LOST", "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 380, yy + 5, 40, 32), "LIVES", "UI_Center_8_Mid");
		GUI.Label (new Rect (xx + 380, yy + 15, 40, 32), "LEFT", "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 410, yy + 10, 90, 32), "SCORE", "UI_Right_8");
		
		
		// 1st place
		yy += 34;
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		GUI.Label (new Rect (xx, yy - 2, width, 32), string.Empty, "black");
		GUI.Label (new Rect (xx, yy - 2, width, 32), string.Empty, "black");
		
		// A teamsDrawn of 1 or more labels both rows DRAW instead of winning and losing.
		if(teamsDrawn < 1){
			GUI.Label (new Rect (xx + 15, yy + 10, 80, 32), "WINNING TEAM", "UI_Left_8");
		}else{
			GUI.Label (new Rect (xx + 15, yy + 10, 80, 32), "DRAW", "UI_Left_8");
		}

		// The white swatch is tinted with the team's colour from unitColorSwatches.
		GUI.color = _NetworkManager.inst.unitColorSwatches[firstPlaceTeam];
		GUI.DrawTexture (new Rect (xx + 140, yy + 6, 40, 16), _NetworkManager.inst.whiteSwatch);
		
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		GUI.Label (new Rect (xx + 200, yy + 10, 40, 32), tempTeamAgentKills[firstPlaceTeam].ToString(), "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 260, yy + 10, 40, 32), tempTeamKills[firstPlaceTeam].ToString(), "UI_Center_8_Mid");
		GUI.Label (new Rect (xx + 320, yy + 10, 40, 32), tempTeamLost[firstPlaceTeam].ToString(), "UI_Center_8_Mid");
		
		
		GUI.Label (new Rect (xx + 380, yy + 10, 40, 32), tempTeamLives[firstPlaceTeam].ToString(), "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 410, yy, 90, 32), tempTeamScore[firstPlaceTeam].ToString(), "Score_Right_10");
		
		// 2nd place
		yy += 34;
		
		GUI.Label (new Rect (xx, yy - 2, width, 32), string.Empty, "black");
		GUI.Label (new Rect (xx, yy - 2, width, 32), string.Empty, "black");
		
		if(teamsDrawn < 1){
			GUI.Label (new Rect (xx + 15, yy + 10, 80, 32), "LOSING TEAM", "UI_Left_8");
		}else{
			GUI.Label (new Rect (xx + 15, yy + 10, 80, 32), "DRAW", "UI_Left_8");
		}

		GUI.color = _NetworkManager.inst.unitColorSwatches[secondPlaceTeam];
		GUI.DrawTexture (new Rect (xx + 140, yy + 6, 40, 16), _NetworkManager.inst.whiteSwatch);
		
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		GUI.Label (new Rect (xx + 200, yy + 10, 40, 32), tempTeamAgentKills[secondPlaceTeam].ToString(), "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 260, yy + 10, 40, 32), tempTeamKills[secondPlaceTeam].ToString(), "UI_Center_8_Mid");
		GUI.Label (new Rect (xx + 320, yy + 10, 40, 32), tempTeamLost[secondPlaceTeam].ToString(), "UI_Center_8_Mid");
		
		
		GUI.Label (new Rect (xx + 380, yy + 10, 40, 32), tempTeamLives[secondPlaceTeam].ToString(), "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 410, yy, 90, 32), tempTeamScore[secondPlaceTeam].ToString(), "Score_Right_10");
		
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		
	}
	
	/// <summary>
	/// Draws a header band and then one row per finalLadder entry. Each row shows rank, name, flag,
	/// platform icon, colour, style, kill and loss counts, lives and score. Rows come out in list
	/// order, so any ranking must already be in finalLadder.
	/// </summary>
	private void EndGameLadderUI_Network(int startPosY)
	{
		int yy = startPosY;
		
		// table start
		int xx = sWidth / 2 - 380;
		// 760 pixels wide, starting 380 left of centre, so the table is centred.
		int width = 760;
		
		// table top
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		GUI.Label (new Rect (xx, yy - 2, width, 32), string.Empty, "red");
		
		GUI.color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
		GUI.Label (new Rect (xx, yy + 10, 30, 32), "#", "UI_Center_8_Mid");
		GUI.Label (new Rect (xx + 50, yy + 10, 200, 32), "NAME", "UI_Left_8");
		GUI.Label (new Rect (xx + 170, yy + 10, 50, 28), "GEO", "UI_Center_8_Mid");
		GUI.Label (new Rect (xx + 220, yy + 10, 50, 32), "PLAT", "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 280, yy + 10, 40, 32), "COLOR", "UI_Left_8");
		GUI.Label (new Rect (xx + 340, yy + 10, 90, 32), "STYLE", "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 440, yy + 5, 40, 32), "NPC", "UI_Center_8_Mid");
		GUI.Label (new Rect (xx + 440, yy + 15, 40, 32), "KILLS", "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 500, yy + 5, 40, 32), "UNIT", "UI_Center_8_Mid");
		GUI.Label (new Rect (xx + 500, yy + 15, 40, 32), "KILLS", "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 560, yy + 5, 40, 32), "UNITS", "UI_Center_8_Mid");
		GUI.Label (new Rect (xx + 560, yy + 15, 40, 32), "LOST", "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 620, yy + 5, 40, 32), "LIVES", "UI_Center_8_Mid");
		GUI.Label (new Rect (xx + 620, yy + 15, 40, 32), "LEFT", "UI_Center_8_Mid");
		
		GUI.Label (new Rect (xx + 650, yy + 10, 80, 32), "SCORE", "UI_Right_8");
		
		yy += 34;
		int count = 0;
		bool lineDrawn = false;
		for(int i = 0; i < finalLadder.Count; i++){
		
			GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			
			// A red divider goes before the first entry with zero lives and shifts later rows down
			// by 6. lineDrawn keeps it to one. For example, with lives 2, 0, 0, rows start at
			// startPosY + 34, + 74 and + 108, with the divider at + 66.
			if(finalLadder[i].pLives == 0 && !lineDrawn)
			{
				lineDrawn = true;
				GUI.Label (new Rect (xx, yy - 2, width, 4), string.Empty, "red");
				GUI.Label (new Rect (xx, yy - 2, width, 4), string.Empty, "red");
				yy += 6;
			}
			GUI.Label (new Rect (xx, yy - 2, width, 32), string.Empty, "black");
			GUI.Label (new Rect (xx, yy - 2, width, 32), string.Empty, "black");
			GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			// The pre-increment numbers rows from 1, and the divider does not affect the count.
			GUI.Label (new Rect (xx, yy + 10, 30, 32), (string.Format("{0}.", ++count)), "UI_Center_8_Mid");
			GUI.Label (new Rect (xx + 50, yy + 10, 250, 32), string.Format("{0}",  finalLadder[i].pName.ToUpper()), "UI_Left_8");
			GUI.DrawTexture (new Rect (xx + 181, yy, 28, 28), finalLadder[i].pFlag);
			GUI.DrawTexture (new Rect (xx + 229, yy - 2, 32, 32), finalLadder[i].pPlatform);
			
			// pColorIndex picks the tint for the white swatch. The colour is reset straight after
			// so the following labels stay white.
			GUI.color = _NetworkManager.inst.unitColorSwatches[finalLadder[i].pColorIndex];
			GUI.DrawTexture (new Rect (xx + 290, yy + 6, 40, 16), _NetworkManager.inst.whiteSwatch);
			GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			
			// pStyle indexes the visualStyles names.
			GUI.Label (new Rect (xx + 340, yy + 10, 90, 32), _NetworkManager.inst.visualStyles[finalLadder[i].pStyle], "UI_Center_8_Mid");
			GUI.Label (new Rect (xx + 440, yy + 10, 40, 32), finalLadder[i].pAgentsKilled.ToString(), "UI_Center_8_Mid");
			GUI.Label (new Rect (xx + 500, yy + 10, 40, 32), finalLadder[i].pEnemiesKilled.ToString(), "UI_Center_8_Mid");
			GUI.Label (new Rect (xx + 560, yy + 10, 40, 32), finalLadder[i].pPlayersLost.ToString(), "UI_Center_8_Mid");
			GUI.Label (new Rect (xx + 620, yy + 10, 40, 32), finalLadder[i].pLives.ToString(), "UI_Center_8_Mid");
			GUI.Label (new Rect (xx + 650, yy, 80, 32), finalLadder[i].pScore.ToString(), "Score_Right_10");

			yy += 34;
		}
		
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	}

	/// <summary>
	/// Screens under 640 pixels tall use the compact layout, with 58-pixel buttons and 61-pixel
	/// steps. Taller screens use DoUnitHUD.
	/// </summary>
	private void DoUnitHUDPlatform()
	{
		if(Screen.height < 640)
		{
			DoUnitHUD_Android();
		}
		else
		{
			DoUnitHUD();
		}
	}
	
	/// <summary>
	/// Works like DoUnitHUD_Android but with 64x64 and 58x58 portraits, playerUnitButtonHeight-tall
	/// buttons and a 67-pixel row step.
	/// </summary>
	private void DoUnitHUD()
	{
		// Hidden and inert while PlayerIconsGO is at or left of x -60. y continues from its value
		// on entry.
		if(PlayerIconsGO.position.x > -60.0f)
		{
			playerSelection.x = PlayerIconsGO.position.x;
			
			for (int i = 0; i < units_Players.Length; i++)
			{
				// IF player can afford group
				GUI.enabled = units_Players[i].m_cost + unitCostIncrementer[i] <= resources[GameManager.m_playerid];

				// offline pvp limits how many units can be on the field
				if(GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_gameMode == GameModes.LimitedPlayers
				   && playerUpdates.Count > 7)
				{
					GUI.enabled = false;
				}
				
				playerPositionRect64 = new Rect (playerSelection.x, playerSelection.y + 7, 64, 64);
				playerPositionRect58 = new Rect (playerSelection.x, playerSelection.y + 10, 58, 58);
				
				playerButtonRectClosed = new Rect (playerSelection.x, playerSelection.y, 67, playerUnitButtonHeight);
				playerNameRect = new Rect (playerSelection.x + 10, playerSelection.y + 7, 58, 10);
				playerCostRect = new Rect (playerSelection.x, playerSelection.y + 44, 58, 10);
				
				// Current button open
				if(playerSpawnID == i)
				{
					GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
					// Clicking the open card, or pressing the slot's digit again, closes it,
					// leaves spawn state and hides the brush.
					if((GUI.Button(new Rect(playerSelection.x, playerSelection.y, 210, playerUnitButtonHeight), string.Empty, "PlayerButtonWide"))
					   || CheckKey((i + 1)))
					{
						_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
						SetPlayerSpawnID(99);
						lState = LevelState.None;
						this.brush.GetComponent<Renderer>().enabled = false;
					}
					if(Event.current.type == EventType.Repaint)
					{
						GUI.color = GameManager.connectionDetails.pMenUIColour;
						
						// rocket soccer hack!!
						if(GameManager.settings.opt_playMode == PlayModes.Defense &&
						   GameManager.settings.opt_gameMode == GameModes.JustRockets)
						{
							GUI.DrawTexture (playerPositionRect64, this.imagesRocket[this.characterIndex[i]]);
						}
						else
						{
							// end rocket hack
							switch(i)
							{
								// show selected agent in box
							case 0: GUI.DrawTexture (playerPositionRect64, this.imagesGrunt[this.characterIndex[i]]); break;
							case 1: GUI.DrawTexture (playerPositionRect64, this.imagesFlamer[this.characterIndex[i]]); break;
							case 2: GUI.DrawTexture (playerPositionRect64, this.imagesMortar[this.characterIndex[i]]); break;
							case 3: GUI.DrawTexture (playerPositionRect64, this.imagesFreeze[this.characterIndex[i]]); break;
							case 4: GUI.DrawTexture (playerPositionRect64, this.imagesRocket[this.characterIndex[i]]); break;
							case 5: GUI.DrawTexture (playerPositionRect64, this.imagesLaser[this.characterIndex[i]]); break;
							case 6: GUI.DrawTexture (playerPositionRect64, this.imagesSniper[this.characterIndex[i]]); break;
							case 7: GUI.DrawTexture (playerPositionRect64, this.imagesMedic[this.characterIndex[i]]); break;
							}
						}
						
						GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
						GUI.Label (new Rect (playerSelection.x + 7, playerSelection.y + 3, 44, 10), string.Format("{0} : {1}", this.units_Players[i].m_agentName, this.units_Players[i].m_agentWeapon), "UI_Left_6");
						
						GUI.Label (new Rect (playerSelection.x + 140, playerSelection.y + 3, 64, 10), string.Format("{0} CUBES", this.units_Players[i].m_cost + unitCostIncrementer[i]), "UI_Right_6");
				
						GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.7f);
						// Shown HP is m_hits * 10, so 8 hits reads "80 HP".
						GUI.Label (new Rect (playerSelection.x + 7, playerSelection.y + 48, 64, 10), string.Format("{0} HP", this.units_Players[i].m_hits * 10), "UI_Left_6");
						GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
						GUI.Label (new Rect (playerSelection.x + 57, playerSelection.y + 17, 140, 51), this.units_Players[i].m_agentDescription, "NE_Left_11");
					}
				}
				else
				{
					if(GUI.enabled)
					{
						GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
						// Only affordable, unblocked slots can be opened, by click or digit key.
						// Opening sets playerSpawnID so that this row draws as the wide card on
						// the next pass.
						if((GUI.Button(playerButtonRectClosed, new GUIContent(string.Empty, GUI.enabled ? i.ToString() : string.Empty), "PlayerButton"))
						   || CheckKey((i + 1)))
						{
							_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
							this.playerSpawnID = i;
							this.lState = LevelState.Spawn;
							this.brush.GetComponent<Renderer>().enabled = true;
						}
					}
					
					// Closed slots draw only on Repaint and only while ui_counter is 0, the same
					// gate UpperHUD uses for its pause.
					if(Event.current.type == EventType.Repaint && this.ui_counter == 0)
					{
						if(GUI.enabled)
						{
							GUI.color = GameManager.connectionDetails.pMenUIColour;
						}
						else
						{
							GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
							GUI.Label(playerButtonRectClosed, string.Empty, "playerButton");
						}
						
						// rocket soccer hack!!
						if(GameManager.settings.opt_playMode == PlayModes.Defense &&
						   GameManager.settings.opt_gameMode == GameModes.JustRockets)
						{
							GUI.DrawTexture (playerPositionRect58, this.imagesRocket[this.characterIndex[i]]);
						}
						else
						{
							// end rocket hack
							
							switch(i)
							{
								// show selected agent in box
							case 0: GUI.DrawTexture (playerPositionRect58, this.imagesGrunt[this.characterIndex[i]]); break;
							case 1: GUI.DrawTexture (playerPositionRect58, this.imagesFlamer[this.characterIndex[i]]); break;
							case 2: GUI.DrawTexture (playerPositionRect58, this.imagesMortar[this.characterIndex[i]]); break;
							case 3: GUI.DrawTexture (playerPositionRect58, this.imagesFreeze[this.characterIndex[i]]); break;
							case 4: GUI.DrawTexture (playerPositionRect58, this.imagesRocket[this.characterIndex[i]]); break;
							case 5: GUI.DrawTexture (playerPositionRect58, this.imagesLaser[this.characterIndex[i]]); break;
							case 6: GUI.DrawTexture (playerPositionRect58, this.imagesSniper[this.characterIndex[i]]); break;
							case 7: GUI.DrawTexture (playerPositionRect58, this.imagesMedic[this.characterIndex[i]]); break;
							}
						}
						if(GUI.enabled)
						{
							GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
						}
						else
						{
							GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
						}
						GUI.Label (playerNameRect, this.units_Players[i].m_agentName, "UI_Left_6");
						GUI.Label (playerCostRect, string.Format("{0}", this.units_Players[i].m_cost + unitCostIncrementer[i]), "UI_Right_6");
						
						
						// The hovered button's tooltip is its index text, which is parsed into
						// characterTooltip. 999 is stored when nothing is hovered.
						if(GUI.tooltip.Length > 0) {
							this.characterTooltip = Convert.ToInt32(GUI.tooltip);
						} else {
							this.characterTooltip = 999;
						}
					}
				}
				// The step is a fixed 67 pixels, whatever playerUnitButtonHeight is.
				playerSelection.y += 67;
			}
		}
		// Leaves GUI.enabled on for later GUI code, whatever the last slot's state was.
		GUI.enabled = true;
	}
}
