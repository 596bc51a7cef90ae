/*
 * Plays background music gaplessly on two AudioSources: the next randomly chosen clip is scheduled
 * on the idle source just before the playing one ends, then the two swap roles. Start first calls
 * SwitchTitle, whose coroutine loads the title theme's clips, sets ready and fades in, and only
 * then enters the swap loop. PlayTheme and SwitchTheme swap the active clip array, fade out and
 * fade back in. The shared switchingTheme flag pauses the swap loop and blocks new switches until
 * mainVolumeUp clears it after the fade-in (or a switch without a fade ends).
 */
using UnityEngine;
using System.Collections;

public class _MusicManager : MonoBehaviour {
	
	/// <summary>
	/// Set by Awake, so the last instance to wake is the one other code reaches.
	/// </summary>
	public static _MusicManager				inst;
	
	/// <summary>
	/// The array the swap loop draws from; the theme coroutines point it at one of the six arrays
	/// below by theme index 0–5, in the order A, B, C, E, I, Old.
	/// </summary>
	public AudioClip[]						musicLoops;			// our full clips to loop (long version)
	public AudioClip[]						musicLoopsA;		// our full clips to loop (long version)
	public AudioClip[]						musicLoopsB;		// our full clips to loop (long version)
	public AudioClip[]						musicLoopsC;		// our full clips to loop (long version)
	public AudioClip[]						musicLoopsE;		// our full clips to loop (long version)
	public AudioClip[]						musicLoopsI;		// our full clips to loop (long version)
	public AudioClip[]						musicLoopsOld;		// our full clips to loop (long version)
	
	public string[]							themeNames;
	
	/// <summary>
	/// Only indices 0 and 1 are used; the two sources alternate between playing and queued.
	/// </summary>
	public AudioSource[]					levelMusicTrack;	// the audio source controlling our background music
	/// <summary>
	/// Subtracted from the scheduling delay so the queued clip starts this many seconds before the
	/// old one ends; Awake overwrites any inspector value with 0.035.
	/// </summary>
	public float							offset = 0.05f; 	// the offset between clips.  Its basically an offset for our delay switching value.
	public float							lookaheadTime = 1f;	// how many seconds before the end of the track we start looking to switch
	public bool								allowDupes = true;
	/// <summary>
	/// Awake sets it to -1, meaning no theme is loaded yet.
	/// </summary>
	public int								currentTheme;		// note the current theme we are using.  Just so we know whats playing
	
	private int								currentLoopChannel;	// which channel playing
	private int								oldLoopChannel;		// which channel was playing
	private AudioClip						oldClip;			// old clip that was playing
	/// <summary>
	/// Recomputed each frame while waiting; theme switches set it to -1 so a pending wait in Start
	/// ends at its next check.
	/// </summary>
	public float							waitTimer;			// time left before the next switch step
	public bool								escelate;
	
	private bool							canLoop = true;
	/// <summary>
	/// Set at the start of every switch coroutine and cleared by mainVolumeUp, or at once by a
	/// switch that does not fade.
	/// </summary>
	public bool								switchingTheme;
	/// <summary>
	/// Set by SwitchTitleNow once clips are loaded; Start blocks on it.
	/// </summary>
	private bool							ready;
	
	private void Awake () {
		// Keeps the music object and its coroutines alive across scene loads.
		DontDestroyOnLoad( this );
		inst = this;
		currentTheme = -1;
		offset = 0.035f;
	}
	
	private IEnumerator Start () {
		
		// Must run first, because SwitchTitleNow fills musicLoops and the channels and then sets
		// ready.
		SwitchTitle();
		
		while ( !ready ) {
			yield return null;
		}
				
		// Channel 0 starts silent; the fade started by SwitchTitleNow raises it, and has already set
		// channel 1 to the music volume.
		levelMusicTrack[0].volume = 0;
				
		if ( musicLoops.Length > 0 ) {
			levelMusicTrack[0].Play();	// start the first track looping ASAP, then setup the next track
		}
		
		while ( canLoop ) {
			if ( !switchingTheme ) {
				oldLoopChannel = currentLoopChannel;
				oldClip = levelMusicTrack[ currentLoopChannel ].clip;				
				
				// Toggles between 0 and 1, so the idle channel gets the next clip.
				if ( ++currentLoopChannel > 1 )
					currentLoopChannel = 0;
				
				// Range with int bounds excludes the max, so every index can come up; the two
				// checks below re-roll up to twice more if the pick is a null entry.
				levelMusicTrack[ currentLoopChannel ].clip = musicLoops[ Random.Range( 0, musicLoops.Length )];	// load a clip to the channel not playing
				if ( !levelMusicTrack[ currentLoopChannel ].clip ) {
					levelMusicTrack[ currentLoopChannel ].clip = musicLoops[ Random.Range( 0, musicLoops.Length )];	// load a clip to the channel not playing
				}
				
				if ( !levelMusicTrack[ currentLoopChannel ].clip ) {
					levelMusicTrack[ currentLoopChannel ].clip = musicLoops[ Random.Range( 0, musicLoops.Length )];	// load a clip to the channel not playing
				}
				
				
				// If neither channel is playing, as after a theme switch, this retries starting
				// the old channel each frame until audio runs.
				while ( !levelMusicTrack[ oldLoopChannel ].isPlaying && !levelMusicTrack[ currentLoopChannel ].isPlaying ) {
					yield return null;
					levelMusicTrack[ oldLoopChannel ].Play();
				}
			
				while ( levelMusicTrack[ oldLoopChannel ].isPlaying ) {
					
					// Example: a 60 s clip with lookaheadTime 1 at time 40 gives waitTimer 19, so
					// the coroutine waits until time reaches 59 before scheduling.
					if ( levelMusicTrack[ oldLoopChannel ].time < levelMusicTrack[ oldLoopChannel ].clip.length - lookaheadTime ) {	// before the lookahead window
						
						waitTimer = levelMusicTrack[ oldLoopChannel ].clip.length - lookaheadTime - levelMusicTrack[ oldLoopChannel ].time;	// how long till the lookahead window starts
						while ( waitTimer > 0 ) {
							
							waitTimer = levelMusicTrack[ oldLoopChannel ].clip.length - lookaheadTime - levelMusicTrack[ oldLoopChannel ].time;
							yield return null;
						}
						
					} else {
						
						if ( levelMusicTrack[ currentLoopChannel ].clip ) {
							
							// Example: length 60, time 59.2 and offset 0.035 give playDelay 0.765,
							// so the new clip starts 0.035 s before the old one would end.
							float playDelay = levelMusicTrack[ oldLoopChannel ].clip.length - levelMusicTrack[ oldLoopChannel ].time - offset;
							
							levelMusicTrack[ currentLoopChannel ].PlayDelayed( playDelay );	// start up the other track soon
						}
						
						// Waits out the old clip; a stopped channel also ends the wait.
						waitTimer = levelMusicTrack[ oldLoopChannel ].clip.length - levelMusicTrack[ oldLoopChannel ].time;	// how long till track is up
						
						while ( waitTimer > 0 && levelMusicTrack[ oldLoopChannel ].isPlaying ) {
							waitTimer = levelMusicTrack[ oldLoopChannel ].clip.length - levelMusicTrack[ oldLoopChannel ].time;	// update the time
							yield return null;
						}	// so finish it, exit
						
						// Once the old channel stops, the inner loop exits and the next pass makes
						// the newly playing channel the old one.
						levelMusicTrack[ oldLoopChannel ].Stop();
					}	// move on!
				}
				
			} else {
				// While a switch runs, channel 0 is held on the theme's first clip instead of
				// swapping.
				levelMusicTrack[ 0 ].clip = musicLoops[0];
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// With dir 0 and force the index stays the same but the channels still fade out and reload;
	/// unlike SwitchTheme it does not check the flag.
	/// </summary>
	public void PlayTheme ( int theme ) {
		currentTheme = theme;
		StartCoroutine( SwitchThemeNow(0, true) );
	}
	
	public void SwitchTheme ( int dir ) {
		if ( switchingTheme )
			return;
		
		StartCoroutine( SwitchThemeNow( dir, false ) );
	}
	
	private IEnumerator SwitchThemeNow ( int dir, bool force ) {
			
		switchingTheme = true;
		
		// Wraps within 0–5: 5 + 1 gives 0 and 0 - 1 gives 5.
		currentTheme += dir;
		if ( currentTheme > 5 ) {
			currentTheme = 0;
		} else if ( currentTheme < 0 ) {
			currentTheme = 5;
		}
		
		switch(currentTheme) {
			case 0:
				musicLoops = musicLoopsA;
				break;
			case 1:
				musicLoops = musicLoopsB;
				break;
			case 2:
				musicLoops = musicLoopsC;
				break;
			case 3:
				musicLoops = musicLoopsE;
				break;
			case 4:
				musicLoops = musicLoopsI;
				break;
			case 5:
				musicLoops = musicLoopsOld;
				break;
		}
		
		// With dir 0 and no force only musicLoops changes, and the channels keep playing.
		if ( dir != 0 || force ) {
			// Lowers both channels by one volume unit per second, so a channel at full volume
			// reaches zero in about a second.
			while ( levelMusicTrack[0].volume > 0 || levelMusicTrack[1].volume > 0 ) {
				levelMusicTrack[0].volume -= ( Time.deltaTime * 1); 
				levelMusicTrack[1].volume -= ( Time.deltaTime * 1); 
				yield return null;
			}
			
			// Channel 0 restarts on the theme's first clip and channel 1 gets a random one;
			// currentLoopChannel 0 matches that.
			levelMusicTrack[0].clip = musicLoops[0];
			levelMusicTrack[1].clip = musicLoops[Random.Range( 0, musicLoops.Length )];
			
			levelMusicTrack[0].volume = 0;
			levelMusicTrack[1].volume = 0;
			
			currentLoopChannel = 0;
			waitTimer = -1;
			
			StartCoroutine ( mainVolumeUp () );
		} else {
			// Nothing fades, so the switch ends here.
			switchingTheme = false;
		}
	}
	
	/// <summary>
	/// Returns the theme or sub-theme of music that is currently playing
	/// </summary>
	/// <returns>
	/// The theme.
	/// </returns>
	public string GetTheme () {
		return themeNames[currentTheme].ToUpper();
	}
	
	/// <summary>
	/// Returns the name of the clip currently playing...
	/// </summary>
	/// <returns>
	/// The clip playing.
	/// </returns>
	public string GetClipPlaying () {
		// If both channels report playing, channel 0's clip wins.
		if ( levelMusicTrack[0].isPlaying  && levelMusicTrack[0].clip != null ) {
			return levelMusicTrack[0].clip.name.ToUpper();
		} else if ( levelMusicTrack[1].isPlaying && levelMusicTrack[1].clip != null ) {
			return levelMusicTrack[1].clip.name.ToUpper();
		}
		return "NONE";
	}
	
	/// <summary>
	/// Returns the name of the track in the audio source queue ( not playing )
	/// </summary>
	/// <returns>
	/// The clip queued.
	/// </returns>
	public string GetClipQueued () {
		if ( !levelMusicTrack[0].isPlaying  && levelMusicTrack[0].clip != null ) {
			return levelMusicTrack[0].clip.name.ToUpper();
		} else if ( !levelMusicTrack[1].isPlaying && levelMusicTrack[1].clip != null ) {
			return levelMusicTrack[1].clip.name.ToUpper();
		}
		return "NONE";
	}
	
	public void SwitchTitle () {
		
		// Returns early when a switch is running or the title theme is already current, so
		// repeated calls do not restart the fade.
		if ( switchingTheme || currentTheme == GameManager.settings.opt_defaultMusicTitle ) {
			return;
		}
		
		Debug.LogError("Music Switch Title");
		
		StartCoroutine( SwitchTitleNow() );
		
	}
	
	private IEnumerator SwitchTitleNow () {
		
		switchingTheme = true;
		
		currentTheme = GameManager.settings.opt_defaultMusicTitle;
		
		// Values outside 0–5 match no case and leave musicLoops unchanged.
		switch(currentTheme) {
			case 0:
				musicLoops = musicLoopsA;
				break;
			case 1:
				musicLoops = musicLoopsB;
				break;
			case 2:
				musicLoops = musicLoopsC;
				break;
			case 3:
				musicLoops = musicLoopsE;
				break;
			case 4:
				musicLoops = musicLoopsI;
				break;
			case 5:
				musicLoops = musicLoopsOld;
				break;
		}
		levelMusicTrack[0].clip = musicLoops[0];
		
		currentLoopChannel = 0;
		
		while ( levelMusicTrack[0].volume > 0 || levelMusicTrack[1].volume > 0 ) {
			levelMusicTrack[0].volume -= ( Time.deltaTime * 1); 
			levelMusicTrack[1].volume -= ( Time.deltaTime * 1); 
			yield return null;
		}
		
		levelMusicTrack[0].clip = musicLoops[0];
		levelMusicTrack[1].clip = musicLoops[Random.Range( 0, musicLoops.Length )];
		
		waitTimer = -1;
		
		// Releases Start, which is waiting on this flag.
		ready = true;
		
		StartCoroutine ( mainVolumeUp () );
	}
	
	public IEnumerator mainVolumeUp ( ) {
		// Channel 1 jumps straight to the target volume while channel 0 rises at 0.5 per second;
		// for a target of 0.8 that takes 1.6 seconds.
		levelMusicTrack[0].volume = 0;
		levelMusicTrack[1].volume = GameManager.settings.opt_volumeMusic;
		while ( levelMusicTrack[0].volume < GameManager.settings.opt_volumeMusic ) {
			levelMusicTrack[0].volume += ( Time.deltaTime * 0.5f ); 
			yield return null;
		}
		// Snaps to the exact target, since the last step can overshoot.
		levelMusicTrack[0].volume = GameManager.settings.opt_volumeMusic;
		
		if ( switchingTheme ) {
			// Ends the switch, so the swap loop and new switch requests resume.
			switchingTheme = false;
		}
	}
	
	public IEnumerator mainVolumeDown ( ) {
		while ( levelMusicTrack[0].volume > 0 || levelMusicTrack[1].volume > 0 ) {
			levelMusicTrack[0].volume -= ( Time.deltaTime * 1 ); 
			levelMusicTrack[1].volume -= ( Time.deltaTime * 1 ); 
			yield return null;
		}
		levelMusicTrack[0].volume = levelMusicTrack[1].volume = 0;
	}
	
	public void AdjustVolume ( float vol ) {
		levelMusicTrack[0].volume = levelMusicTrack[1].volume = vol;
		// Storing the value in settings makes later fade-ins aim at this level.
		GameManager.settings.opt_volumeMusic = vol;
	}
	
	private void OnApplicationQuit() {
		// Ends the loop in Start at its next check.
		canLoop = false;
		
		foreach ( AudioSource channel in levelMusicTrack ) {
			channel.Stop();
		}
	}
}
