/*
 * Draws the end-of-game screens for Defense, Skirmish and Mayhem with Unity's immediate-mode GUI,
 * built from the shared ratings, medals, achievements and ladder helpers. Every button routes
 * through ExitGame to pick the target scene and menu state. After a network game, a rematch starts
 * directly on the master client or through the ReMatch RPC. The Defense screen shows each score
 * row once its temp counter rises above -1. The networkDisconnected flag swaps the network buttons
 * for a disconnected notice.
 */
using UnityEngine;
using System;

public partial class Level : Photon.MonoBehaviour
{    
	/// <summary>
	/// Draws a 160x90 star panel at (sWidth/2 - posX, sHeight/2 + posY); pX is the strip's left
	/// edge in screen units, 6 in from the panel edge.
	/// </summary>
	void RatingsUI( int posX, int posY ){
		//GUI Code
		int pX = sWidth/2-(posX - 6);
		GUI.BeginGroup(new Rect(sWidth/2 - posX,sHeight/2 + posY,160,90));
		GUI.DrawTexture(new Rect(0,0,160,90), ratingsBack);
	
		int rateX = 0;
		Vector2 mPos = Input.mousePosition;
		if(GameManager.isIpadRetina) mPos *= 0.5f;
		else mPos = new Vector2(mPos.x / GUI.matrix.m00, sHeight - (Screen.height - mPos.y) / GUI.matrix.m11);	// into the units the level GUI is drawn in
	
	    // Input.mousePosition counts up from the bottom, so the strip's y is flipped to match. The
	    // strip is split into five 30-unit bands: a mouse 95 units right of pX gives 4 stars, and
	    // outside the strip rateX stays 0, which shows the saved rating instead.
	    if (new Rect(pX, (sHeight - (sHeight / 2 + posY + 61)), 148, 38).Contains(mPos)) {
			if(mPos.x > pX+120)			rateX = 5;
			else if(mPos.x > pX+90)		rateX = 4;
			else if(mPos.x > pX+60)		rateX = 3;
			else if(mPos.x > pX+30)		rateX = 2;
			else rateX = 1;
		}
	
		if(rateX == 0 && savedRate > 0)
			GUI.DrawTexture(new Rect(6,23,148,38), ratings[savedRate]);
		else GUI.DrawTexture(new Rect(6,23,148,38), ratings[rateX]);
	
	    // A click saves the hovered value against the selected user level if there is one,
	    // otherwise against LevelName, and remembers it in savedRate.
	    if (GUI.Button(new Rect(6,23,148,38),string.Empty, "empty")) {
			D.Log("Rate "+rateX+" stars");
			if(UserLevels.selectedUserLevel != null){
				RatingManager.SaveRatingUserLevel(rateX, UserLevels.selectedUserLevel.id, UserLevels.selectedUserLevel.name);
			}
			else RatingManager.SaveRating(rateX, LevelName);
			savedRate = rateX;
		}
	
		GUI.color = Color.gray;
		if(savedRate == 0) GUI.Label(new Rect(0,4,160,20),"CLICK TO", "UI_Center_10");
		else GUI.Label(new Rect(0,4,160,20),"YOUR RATING", "UI_Center_10");
		if(rateX > 0) GUI.Label(new Rect(0,62,160,20),"RATE "+rateX+" STARS", "UI_Center_10");
		else GUI.Label(new Rect(0,62,160,20), savedRate == 0 ? "RATE LEVEL" : "CHANGE?", "UI_Center_10");
	
		GUI.EndGroup();	
	}
	
	void MedalsUI(){
		// awardedMedal above 0 serves both as the icon number and, cast to Medals, as the label.
		// Otherwise a dimmed notice is shown, plus the previous medal when one exists.
		if(awardedMedal > 0){
			GUI.BeginGroup(new Rect(sWidth/2 - 150,sHeight/2-260, 300, 60));
			GUI.DrawTexture(new Rect(0, 0, 300, 60), medalBack);
			GUI.DrawTexture(new Rect(0, 0, 60,60), ScoreManager.GetIconByNum(awardedMedal));
			GUI.Label(new Rect(60, 26, 238 ,28),((Medals)awardedMedal).ToString().ToUpper(), "UI_Center_14");
			GUI.EndGroup();
		}
		else {
			GUI.color = new Color(1,1,1,0.5f);
			GUI.Label(new Rect(sWidth/2-250,sHeight/2-245,500,30),"NO NEW MEDAL AWARDED THIS SESSION", "UI_Center_10");
			if(previousMedal != Medals.None){
				GUI.color = new Color(1,1,1,0.8f);
				GUI.Label(new Rect(sWidth/2-250,sHeight/2-225,500,30),string.Format("YOUR CURRENT MEDAL: {0}",previousMedal.ToString().ToUpper()), "UI_Center_10");
			}
		}
	}
	
	void AchievementsUI(int startPosY){
	    GUI.color = Color.white;
	    if(achievementsThisSession.Count > 0){
	        GUI.color = new Color(1,1,1,0.5f);
	        GUI.Label(new Rect(sWidth/2-250,startPosY,500,30),string.Format("{0} ACHIEVEMENTS EARNED THIS SESSION",achievementsThisSession.Count), "UI_Center_10");
	        GUI.color = Color.white;
	        // Cards sit side by side, card width plus 10 apart, in a view capped at 640 wide. With
	        // 300-wide cards, 3 achievements give min(930, 640) = 640 and the content scrolls. A
	        // single card gives 310, and the +5 shift centres it without its trailing gap.
	        int width = Mathf.Min((achievementBackWin.width+10) * achievementsThisSession.Count,(40*16));
	        if(width < ( 40*16 )){
	            scrollPos = GUI.BeginScrollView(new Rect(sWidth/2 - width/2 + 5,startPosY + 35, width, achievementBackWin.height+20), 
	                scrollPos, new Rect(0, 0, (achievementBackWin.width+10) * achievementsThisSession.Count - 10, achievementBackWin.height));
	        }else
	            scrollPos = GUI.BeginScrollView(new Rect(sWidth/2 - width/2 ,startPosY + 35, width, achievementBackWin.height+20), 
	                scrollPos, new Rect(0, 0, (achievementBackWin.width+10) * achievementsThisSession.Count - 10, achievementBackWin.height));

	        for(int i = 0; i < achievementsThisSession.Count; i++){
	            GUI.BeginGroup(new Rect(i * (achievementBackWin.width + 10), 0, achievementBackWin.width, achievementBackWin.height));
	            GUI.DrawTexture(new Rect(0, 0, achievementBackWin.width, achievementBackWin.height), achievementBackWin);
	            GUI.Label(new Rect(60,5,236,20), AchievementManager.GetName(achievementsThisSession[i]),"UI_Center_8");
	            GUI.Label(new Rect(70,21,216,40), AchievementManager.GetDesc(achievementsThisSession[i]),"Score_Center_8");
	            GUI.EndGroup();
	        }		
	        GUI.EndScrollView();
	    }
		else {
			GUI.color = new Color(1,1,1,0.5f);
			GUI.Label(new Rect(sWidth/2-250,startPosY,500,30),"NO NEW ACHIEVEMENTS EARNED THIS SESSION", "UI_Center_10");
		}
	}
	
    void GameOverUI_Defense()
    {
		GUI.Label(new Rect(sWidth/2-360, sHeight/2-280, 720, 560), string.Empty, "black");
		GUI.Label(new Rect(sWidth/2-360, sHeight/2-280, 720, 560), string.Empty, "black");
				
		RatingsUI(-100,10);
		
		GUI.enabled = true;
        GUI.color = Color.white;
		
		MedalsUI();
		AchievementsUI(sHeight/2 - 190);
		
		GUI.color = flashColor;
		// forcedEnd overrides the result text with the out-of-cubes message; otherwise lives[0]
		// above 0 counts as a win.
		if(!forcedEnd){
            if(lives[0] > 0)
                GUI.Label(new Rect(sWidth/2-250,sHeight/2- 70,500,30),"C O N G R A T U L A T I O N S !", "message_c");
            else GUI.Label(new Rect(sWidth/2-250,sHeight/2- 70,500,30),"Y O U   L O S E   ! !", "message_c");
		}else {
			GUI.Label(new Rect(sWidth/2-250,sHeight/2- 70,500,30), "Y O U ' R E   O U T   O F   C U B E S  ! !", "message_c");
		}
		
		GUI.BeginGroup(new Rect(sWidth/2 - 300 ,sHeight/2-20,570,170));
		GUI.color = new Color(1f,1f,1f,0.5f);
		
		GUI.Label(new Rect(0,0,200,20), "CUBES EARNED", "UI_RIGHT_10");
		GUI.Label(new Rect(0,18,200,20), "UNITS BOUGHT", "UI_RIGHT_10");
		GUI.Label(new Rect(0,36,200,20), "UNITS SOLD", "UI_RIGHT_10");
		
		GUI.Label(new Rect(0,60,200,20), "ENEMIES KILLED", "UI_RIGHT_10");
		GUI.Label(new Rect(0,78,200,20), "LIVES LEFT", "UI_RIGHT_10");
		GUI.Label(new Rect(0,96,200,20), "CUBES LEFT", "UI_RIGHT_10");
		GUI.Label(new Rect(0,114,200,20), "UNITS LOST", "UI_RIGHT_10");
		
		GUI.color = new Color(1f,1f,1f,0.8f);
		GUI.Label(new Rect(0,140,200,20), "FINAL SCORE", "UI_RIGHT_10");
		
		
		//Value
		if(tempCubesEarned > -1){
			// Each row appears once its temp counter is no longer -1. Points shown are 200 per
			// life, 10 per cube and -10 per unit lost, so 3 lives left show 600.
			GUI.Label(new Rect(200,0,70,20), tempCubesEarned.ToString(), "UI_RIGHT_10");
			GUI.Label(new Rect(250,0,120,20), "-", "UI_RIGHT_10");
		}
		if(tempPlayersBought > -1){
			GUI.Label(new Rect(200,18,70,20), tempPlayersBought.ToString(), "UI_RIGHT_10");
			GUI.Label(new Rect(250,18,120,20), "-", "UI_RIGHT_10");
		}
		if(tempPlayersSold > -1){
			GUI.Label(new Rect(200,36,70,20), tempPlayersSold.ToString(), "UI_RIGHT_10");
			GUI.Label(new Rect(250,36,120,20), "-", "UI_RIGHT_10");
		}
		
		if(tempAgentsKilled > -1){
			GUI.Label(new Rect(200,60,70,20), tempAgentsKilled.ToString(), "UI_RIGHT_10");
			GUI.Label(new Rect(250,60,120,20), tempAgentsKilledScore.ToString(), "UI_RIGHT_10");
		}
		if(tempLivesLeft > -1){
			GUI.Label(new Rect(200,78,70,20), tempLivesLeft.ToString(), "UI_RIGHT_10");
			GUI.Label(new Rect(250,78,120,20), (tempLivesLeft*200).ToString(), "UI_RIGHT_10");
		}
		if(tempResourcesLeft > -1){
			GUI.Label(new Rect(200,96,70,20), tempResourcesLeft.ToString(), "UI_RIGHT_10");
			GUI.Label(new Rect(250,96,120,20), (tempResourcesLeft*10).ToString(), "UI_RIGHT_10");
		}
		if(tempPlayersKilled > -1){
			GUI.Label(new Rect(200,114,70,20), tempPlayersKilled.ToString(), "UI_RIGHT_10");
			GUI.Label(new Rect(250,114,120,20), (tempPlayersKilled*-10).ToString(), "UI_RIGHT_10");
		}
		GUI.color = Color.white;
		if(tempFinalScore > -1){
			GUI.Label(new Rect(200,140,170,20), tempFinalScore.ToString(), "UI_RIGHT_10");
			if(beatScore){
				GUI.color = flashColor;
				GUI.Label(new Rect(390,140,180,20),"NEW BEST SCORE!", "UI_LEFT_10");
			}
		}
		
		GUI.EndGroup();
		GUI.color = Color.white;
		
		GUI.enabled = true;
		// Buttons appear only once tempFinalScore is set. Replay reloads the current scene, and
		// Pick New Level returns to favourites when a user level was played, otherwise to game
		// selection.
		if(tempFinalScore > -1){
			int buttonX = sWidth/2-280;
			if(GUI.Button(new Rect(buttonX,sHeight/2 + 220, 180, 40),"EXIT TO MENU")){
				_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
                StartCoroutine(ExitGame("__Menu",State.Menu));
			}
			
			buttonX += 190;
			if(GUI.Button(new Rect(buttonX,sHeight/2 + 220, 180, 40),"REPLAY LEVEL")){
				_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
                StartCoroutine(ExitGame(Application.loadedLevelName, State.Menu));
			}
			
			buttonX += 190;
			if(GUI.Button(new Rect(buttonX,sHeight/2 + 220, 180, 40),"PICK NEW LEVEL")){
				_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
                if(UserLevels.selectedUserLevel != null)
                    StartCoroutine(ExitGame("__Menu", State.LevelFavourites));
                else StartCoroutine(ExitGame("__Menu", State.GameSelection));
			}
		}
    }
    
    /// <summary>
    /// The headline comes from the local player's pWinState, so GameManager.connectionDetails must
    /// be set. wasNetworkGame selects the network button row, where Re-Match reloads on the master
    /// or asks the master by RPC with opt_levelnameMP.
    /// </summary>
    void GameOverUI_Skirmish()
    {
        GUI.color = Color.white;
        
		GUI.Label(new Rect(sWidth/2-400, sHeight/2-280, 800, 560), string.Empty, "black");
		RatingsUI(80,105);
        
		AchievementsUI(sHeight / 2 - 260);

        GUI.color = flashColor;
        if(GameManager.connectionDetails.pWinState == WinState.Win) {
            GUI.Label(new Rect(sWidth / 2 - 250, sHeight / 2 - 80, 500, 30), "C O N G R A T U L A T I O N S !", "message_c");
		} else if(GameManager.connectionDetails.pWinState == WinState.Draw) {
            GUI.Label(new Rect(sWidth / 2 - 250, sHeight / 2 - 80, 500, 30), "I T ' S   A   D R A W  ! !", "message_c");
		} else {
            GUI.Label(new Rect(sWidth / 2 - 250, sHeight / 2 - 80, 500, 30), "Y O U   L O S E   ! !", "message_c");
		}
        
        GUI.enabled = true;
        GUI.color = Color.white;
        if(wasNetworkGame) {
            EndGameLadderUI_Network(sHeight/2 - 40);
            if(!networkDisconnected) {
                if(GUI.Button(new Rect(sWidth/2-280, sHeight/2 + 220, 180, 40),"EXIT TO MENU")){
                    _SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
                    StartCoroutine(ExitGame("__Menu",State.Menu));
                }
                
                if(GUI.Button(new Rect(sWidth/2-90, sHeight/2 + 220, 180, 40),"RE-MATCH")){
                    _SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
                    if(PhotonNetwork.isMasterClient)
                        _NetworkManager.inst.LoadNetworkLevel(Application.loadedLevelName, true);
                    else photonView.RPC("ReMatch", PhotonTargets.MasterClient, GameManager.settings.opt_levelnameMP);
                }
                
                if(GUI.Button(new Rect(sWidth/2+100, sHeight/2 + 220, 180, 40),"PICK NEW LEVEL")){
                    _SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
                    if(UserLevels.selectedUserLevel != null)
                        StartCoroutine(ExitGame("__Menu", State.LevelFavourites));
                    else StartCoroutine( ExitGame("__Menu", State.GameSelection) );
                }
            }
            else {
                GUI.Label(new Rect(sWidth/2 - 200, sHeight/2 + 190,400,20),"NETWORK GAME DISCONNECTED", "message_c");
                if(GUI.Button(new Rect(sWidth/2-185, sHeight/2 + 220, 180, 40),"EXIT TO MENU")){
                    _SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
                    StartCoroutine(ExitGame("__Menu",State.Menu));
                }
                
                if(GUI.Button(new Rect(sWidth/2+5, sHeight/2 + 220, 180, 40),"PICK NEW LEVEL")){
                    _SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
                    if(UserLevels.selectedUserLevel != null)
                        StartCoroutine(ExitGame("__Menu", State.LevelFavourites));
                    else StartCoroutine( ExitGame("__Menu", State.GameSelection) );
                }
            }
        }
	    else {
            EndGameLadderUI_Network( sHeight/2 -40 );
		    if(GUI.Button(new Rect(sWidth/2-280, sHeight/2 + 220, 180, 40),"EXIT TO MENU")){
			    _SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
                StartCoroutine(ExitGame("__Menu",State.Menu));
		    }
    		
		    if(GUI.Button(new Rect(sWidth/2-90, sHeight/2 + 220, 180, 40),"REPLAY LEVEL")){
			    _SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
			    StartCoroutine(ExitGame(Application.loadedLevelName, State.Menu));
		    }
    		
		    if(GUI.Button(new Rect(sWidth/2+100, sHeight/2 + 220, 180, 40),"PICK NEW LEVEL")){
			    _SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
                if(UserLevels.selectedUserLevel != null)
                    StartCoroutine(ExitGame("__Menu", State.LevelFavourites));
                else StartCoroutine(ExitGame("__Menu", State.GameSelection));
		    }
        }
    }
    
    void GameOverUI_Mayhem()
    {
        GUI.color = Color.white;
        
		GUI.Label(new Rect(sWidth/2-400, sHeight/2-280, 800, 560), string.Empty, "black");
		
		RatingsUI(80,117);

        GUI.enabled = true;
        // With teams on, both ladders are drawn only in Repaint events, so they do no layout or
        // input handling. Without teams, achievements and the network ladder are drawn in every
        // event.
        if(Event.current.type == EventType.Repaint || !GameManager.settings.opt_teams) {
            if(GameManager.settings.opt_teams) EndGameLadderUI_Teams(sHeight/2 - 260);
            else AchievementsUI(sHeight / 2 - 260);
            EndGameLadderUI_Network(sHeight/2 - 120);
        }

		if(!networkDisconnected){
			if(GUI.Button(new Rect(sWidth/2-280, sHeight/2 + 220, 180, 40),"EXIT TO MENU")){
				_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
                StartCoroutine(ExitGame("__Menu",State.Menu));
			}
			
			// Non-master clients send opt_levelnameMH here, and Pick New Level on this screen
			// always goes to game selection.
			if(GUI.Button(new Rect(sWidth/2-90, sHeight/2 + 220, 180, 40),"RE-MATCH")){
				_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
				if(PhotonNetwork.isMasterClient)
					_NetworkManager.inst.LoadNetworkLevel(Application.loadedLevelName, true);
				else photonView.RPC("ReMatch", PhotonTargets.MasterClient, GameManager.settings.opt_levelnameMH);
			}
			
			if(GUI.Button(new Rect(sWidth/2+100, sHeight/2 + 220, 180, 40),"PICK NEW LEVEL")){
				_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
				StartCoroutine(ExitGame("__Menu", State.GameSelection));
			}
		}
		else {
			GUI.Label(new Rect(sWidth/2 - 200, sHeight/2 + 190,400,20),"NETWORK GAME DISCONNECTED", "message_c");
 			if(GUI.Button(new Rect(sWidth/2-185, sHeight/2 + 220, 180, 40),"EXIT TO MENU")){
				_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
				StartCoroutine(ExitGame("__Menu",State.Menu));
			}
			
			if(GUI.Button(new Rect(sWidth/2+5, sHeight/2 + 220, 180, 40),"PICK NEW LEVEL")){
				_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
				StartCoroutine(ExitGame("__Menu", State.GameSelection));
			}
		}
    }
}
