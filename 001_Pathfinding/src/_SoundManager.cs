/*
 * Plays effects on eight AudioSources added at startup, taking the first idle one; when all eight
 * are busy the sound is dropped. Named events use their own sources, and the laser is
 * reference-counted. Every play checks GameManager.canSFX and uses opt_volumeSFX.
 */
using UnityEngine;

public class _SoundManager : MonoBehaviour {

	public static _SoundManager							inst;
	
	public AudioClip[]									sfxClips;
	
	public AudioSource									achievement;
	public AudioSource									lifelost;
	public AudioSource									towerExplode;
	public AudioSource									newwave;
	public AudioSource									laser;
	
	public AudioSource[]								sfxChannels = new AudioSource[8];
	public int											laserPlay;
	
	void Awake () {
		inst											= this;
		DontDestroyOnLoad( this );
		
		// The eight channels are added to this GameObject, which DontDestroyOnLoad keeps across
		// scenes.
		for (int s=0;s<8;s++) {
			sfxChannels[s]								= gameObject.AddComponent< AudioSource >();
		}
	}
	
	/// <summary>
	/// The shorter overloads default to volume 1 and fixed pitch.
	/// </summary>
	public void PlaySFX ( int clip ) {
		PlaySFX( clip, 1f, false );
	}
	
	public void PlaySFX ( int clip, bool pitch ) {
		PlaySFX( clip, 1f, pitch );
	}

	public void PlaySFX ( int clip, float vol ) {
		PlaySFX( clip, vol, false );
	}

	public void PlaySFX ( int clip, float vol, bool pitch ) {
		if ( !GameManager.canSFX() ) {
			return;
		}
		
		if ( clip >= sfxClips.Length ) {
			D.Log("SFX Clip out of range");
			return;
		}

		AudioSource sfx;
		for (int s=0;s<sfxChannels.Length;s++) {
			sfx											= sfxChannels[ s ];
			if ( !sfx.isPlaying ) {
				sfx.clip								= sfxClips[ clip ];
				// The requested volume is capped by the setting: vol 1 with a setting of 0.6 plays
				// at 0.6, while vol 0.3 plays at 0.3.
				sfx.volume								= Mathf.Min( vol, GameManager.settings.opt_volumeSFX );
				if ( pitch ) {
					// Random pitch between 0.75 and 1.25.
					sfx.pitch							= Random.Range( 0.75f, 1.25f );
				} else {
					sfx.pitch							= 1;
				}
				sfx.Play();
				break;
			}
		}
	}
	public void PlayAchievement () {
		if ( !GameManager.canSFX() ) {
			return;
		}
		achievement.volume								= GameManager.settings.opt_volumeSFX;
		achievement.Play();
	}
	public void PlayLostLife () {
		if ( !GameManager.canSFX() ) {
			return;
		}
		lifelost.volume									= GameManager.settings.opt_volumeSFX;
		lifelost.Play();
	}
	public void TowerExplode () {
		if ( !GameManager.canSFX() ) {
			return;
		}
		towerExplode.volume								= GameManager.settings.opt_volumeSFX;
		towerExplode.Play();
	}
	public void PlayNewWave () {
		if ( !GameManager.canSFX() ) {
			return;
		}
		newwave.volume									= GameManager.settings.opt_volumeSFX;
		newwave.Play();
	}
	
	public void PlayLaser ( bool play ) {
		// Turning the laser off skips the canSFX check, so the count can still drop.
		if ( play && !GameManager.canSFX() ) {
			return;
		}
		if ( play ) {
			// Counts active requests: two on gives 2, one off leaves 1 and the laser keeps
			// playing, the second off reaches 0 and stops it. Each on restarts the clip, and
			// negative counts are reset to 0.
			laserPlay++;
		} else {
			laserPlay--;
		}
		
		if ( laserPlay > 0 && play ) {
			laser.volume								= GameManager.settings.opt_volumeSFX;
			laser.Play();
		} else if ( laserPlay <= 0 ) {
			laser.Stop();
			laserPlay								= 0;
		}
		
	}
}
