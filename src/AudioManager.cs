/*
 * Plays sound effects through a fixed pool of AudioSources and drives one ambience source,
 * following the Sound and Music game preferences. Each effect request runs a coroutine. The
 * coroutine claims the first disabled source in sourceSFXList, or, if none is free, takes over the
 * enabled source with the lowest priority number when the new priority is numerically greater. It
 * then plays the clip and resets and disables the source once it stops. Ambience is assigned
 * through SetAmbienceSource or SetAmbienceSourceClip, then played, paused, resumed or faded.
 * Initialize must run before use: it registers the instance, disables every pooled source and
 * subscribes to preference changes, which OnDestroy removes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class AudioManager : Singleton<AudioManager> {

    public AudioSource sourceAmbient = null;
    public List<AudioSource> sourceSFXList;

    /// <summary>
    /// Half-width of the random pitch offset used by the shorter PlaySFXClip overloads; for example
    /// 0.1 gives a pitch between 0.9 and 1.1.
    /// </summary>
    public float defaultPitchRange;

    // Default Volumes
    public float globalSFXVolume;
    /// <summary>
    /// Volume the ambience source is set to on assignment, the target of FadeInAmbience, and the
    /// level restored after FadeOutAmbience.
    /// </summary>
    public float globalMusicVolume;
    public float defaultAmbienceVolume;

    /// <summary>
    /// Set by PauseAmbience and cleared by PlayAmbience and UnpauseAmbience; UnpauseAmbience
    /// resumes only while it is true.
    /// </summary>
    public bool isAudioPaused = false;

    // Fade Timers
    public bool isAmbienceFading = false;


	#region Audio Clip Management
	public bool IsAmbiencePlaying {
		get {
			// Reads sourceAmbient without a null check, so a source must be assigned before this
			// is queried.
			return sourceAmbient.isPlaying;
		}
	}




	public float RemainingAmbienceTime {
		get {
			if ( sourceAmbient != null && sourceAmbient.clip != null ) {
				// Seconds left in the clip; a 30 s clip at 12 s returns 18.
				return sourceAmbient.clip.length - sourceAmbient.time;
			}

			return 0;
		}
	}


	#endregion
	
	#region Setup

	public void Initialize() {
		_instance = this;
		DontDestroyOnLoad(this);

		isAmbienceFading = false;

		// Disabling every pooled source marks them all as free for __PlaySFXClip.
		for (int i = 0; i < sourceSFXList.Count; ++i) {
			DeactivateAudioSource( sourceSFXList[i] );
		}



		// OnDestroy removes this handler again, so the event does not keep calling a destroyed
		// manager.
		GamePreferences.OnPreferencesChange += UpdateSoundToPreferencesChanges;
	}

	public void OnDestroy() {
		GamePreferences.OnPreferencesChange -= UpdateSoundToPreferencesChanges;
	}
	#endregion

		#region AudioSource Management
	/// <summary>
	/// Puts a source back to 2D, centered, non-looping playback at priority 128 and
	/// globalSFXVolume, so settings from an earlier clip do not carry over.
	/// </summary>
	public void ResetAudioSourceData(AudioSource pSource) {

		pSource.clip = null;
		pSource.pitch = 1.0f;
		pSource.volume = globalSFXVolume;
		pSource.priority = 128;
		pSource.panStereo = 0;
		pSource.spread = 0;
		pSource.minDistance = 1.0f;
		pSource.maxDistance = 10000.0f;
		pSource.rolloffMode = AudioRolloffMode.Custom;
		pSource.loop = false;
		pSource.spatialBlend = 0;
		pSource.playOnAwake = false;
	}

	public void DeactivateAudioSource(AudioSource pSource) {
		ResetAudioSourceData( pSource );
		// A disabled source is what __PlaySFXClip treats as free to claim.
		pSource.enabled = false;
	}

	#endregion
	
	#region Play Audio

	public AudioClip CreateAudioClip(string pClipName, int pLengthSamples, int pChannels, int pFrequency, bool pIs3DSound, bool pIsStreaming) {
		AudioClip tempClip = AudioClip.Create( pClipName, pLengthSamples, pChannels, pFrequency, pIs3DSound, pIsStreaming );

		return tempClip;
	}

	public void PlayRandomSFXClip(AudioClip[] pAudioClips, AudioPriority pPriority, float pPitchRange, bool pIsLooping ) {

		int tempRandIndex = Random.Range(0, pAudioClips.Length );

		AudioClip tempClip = pAudioClips[ tempRandIndex ];
		PlaySFXClip(tempClip, pPriority, pPitchRange, pIsLooping);
	}


	public void PlaySFXClip( AudioClip pAudioClip ) {
		// Uses defaultPitchRange, no looping and full per-clip volume.
		PlaySFXClip(pAudioClip, AudioPriority.Player);
	}

	public void PlaySFXClip( AudioClip pAudioClip, AudioPriority pPriority ) {
		PlaySFXClip(pAudioClip, pPriority, defaultPitchRange, false);
	}
	

	public void PlaySFXClip( AudioClip pAudioClip, AudioPriority pPriority, float pPitchRange, bool pIsLooping = false ) {
		PlaySFXClip(pAudioClip, pPriority, pPitchRange, pIsLooping, 1.0f);
	}
	
	
	public void PlaySFXClip( AudioClip pAudioClip, AudioPriority pPriority, float pPitchRange, bool pIsLooping, float pVolume) {
		// No delay, centered pan and random pitch.
		PlaySFXClip(pAudioClip, pPriority, pPitchRange, pIsLooping, pVolume, false, 0 , 0 );
	}

		/// <param name="pPanValue">Stereo Panning - a value of -1 is left, 0 is center, and 1 is right.</param>

	public void PlaySFXClip( AudioClip pAudioClip, AudioPriority pPriority, float pPitchRange, bool pIsLooping, float pVolume, bool pManuallySetPitch, float pDelay, float pPanValue ) {
		// Runs as a coroutine so the claimed source can be watched until it stops and then
		// released.
		StartCoroutine( __PlaySFXClip(pAudioClip, pPriority, pPitchRange, pIsLooping, pVolume, pManuallySetPitch, pDelay, pPanValue ) );
	}

	public IEnumerator __PlaySFXClip( AudioClip pAudioClip, AudioPriority pPriority, float pPitchRange, bool pIsLooping, float pVolume, bool pManuallySetPitch, float pDelay, float pPanValue ) {

		// Nothing plays if the Sound preference is off or the clip is null; both cases log the
		// warning.
		if ( GamePreferences.IsPreferanceEnabled( GamePreference.Sound ) && pAudioClip ) {

			// The scan stops at the first disabled source and enables it to claim it, while
			// tempLowIndex tracks the lowest priority number among the enabled sources passed. For
			// example, enabled priorities 64, 32 and 200 leave tempLowIndex at 1.
			int tempLowIndex = 0, tempFreeIndex = -1;
			for (int i = 0; i < sourceSFXList.Count; ++i) {
				if ( sourceSFXList[i].enabled == false ) {
					sourceSFXList[i].enabled = true;
					tempFreeIndex = i;
					break;
				} else if ( sourceSFXList[i].priority < sourceSFXList[tempLowIndex].priority ) {
					tempLowIndex = i;
				}
			}

			if (tempFreeIndex > -1) {
				ResetAudioSourceData( sourceSFXList[tempFreeIndex] );

				sourceSFXList[tempFreeIndex].loop = pIsLooping;
				sourceSFXList[tempFreeIndex].priority = (int)pPriority;
				sourceSFXList[tempFreeIndex].clip = pAudioClip;
				// A manual pitch means exactly 1; otherwise a random offset within pPitchRange is
				// added.
				sourceSFXList[tempFreeIndex].pitch = (pManuallySetPitch == true) ? 1.0f : 1.0f + Random.Range( -pPitchRange, pPitchRange );
				sourceSFXList[tempFreeIndex].volume = globalSFXVolume * pVolume;
				sourceSFXList[tempFreeIndex].panStereo = pPanValue;
				// The delay is given in samples at 44100 per second, so pDelay 0.5 becomes 22050.
				sourceSFXList[tempFreeIndex].Play((ulong)(pDelay*44100));

				// A looping clip keeps its source claimed until StopSFXClip or StopAllSFXClips
				// stops it.
				while ( sourceSFXList[tempFreeIndex].isPlaying ) {
					yield return new WaitForEndOfFrame();
				}
				DeactivateAudioSource( sourceSFXList[tempFreeIndex] );
			} else if ( (int)pPriority > sourceSFXList[tempLowIndex].priority ) {
				ResetAudioSourceData( sourceSFXList[tempLowIndex] );

				sourceSFXList[tempLowIndex].loop = pIsLooping;
				sourceSFXList[tempLowIndex].priority = (int)pPriority;
				sourceSFXList[tempLowIndex].clip = pAudioClip;
				sourceSFXList[tempLowIndex].pitch = (pManuallySetPitch == true) ? 1.0f : 1 + Random.Range( -pPitchRange, pPitchRange );
				sourceSFXList[tempLowIndex].volume = globalSFXVolume * pVolume;
				sourceSFXList[tempLowIndex].panStereo = pPanValue;
				sourceSFXList[tempLowIndex].Play();
				while ( sourceSFXList[tempLowIndex].isPlaying ) {
					yield return new WaitForEndOfFrame();
				}
				DeactivateAudioSource( sourceSFXList[tempLowIndex] );
			}
		} else {
			Debug.LogWarning("AUDIO CLIP NULL");
		}

		yield return new WaitForSeconds(0.0f);
	}

	public void StopSFXClip( AudioClip pAudioClip ) {

		// Matches by clip reference, so every source currently holding that clip is stopped.
		List<AudioSource> tempFindList = sourceSFXList.FindAll(element => element.clip == pAudioClip);

		for (int i = 0; i < tempFindList.Count; ++i) {
			tempFindList[i].Stop();
			DeactivateAudioSource( tempFindList[i] );
		}
	}

	public void StopAllSFXClips() {
		for (int i = 0; i < sourceSFXList.Count; ++i) {
			sourceSFXList[i].Stop();
			DeactivateAudioSource( sourceSFXList[i] );
		}
	}
	
	public void FadeOutAllSFXClips() {
		StartCoroutine( __FadeOutAllSFXClips() );
	}
	
	private IEnumerator __FadeOutAllSFXClips() {
		// Volume falls by one unit per second of frame time, so starting at 0.8 the fade lasts
		// about 0.8 s. Every source gets the same value, whatever its own volume was.
		float curVol = globalSFXVolume;
		
		while (curVol > 0) {
			curVol -= Time.deltaTime;
			
			for (int i = 0; i < sourceSFXList.Count; ++i) {
				sourceSFXList[i].volume = curVol;	
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		StopAllSFXClips();
	}


	 public void FadeInAmbience(float pFadeLength) {
		// The volume starts from silence and HOTween raises it to globalMusicVolume over
		// pFadeLength seconds. PlayAmbience does nothing if the Music preference is off.
		sourceAmbient.volume = 0.0f;

		PlayAmbience();

		Holoville.HOTween.HOTween.To( sourceAmbient, pFadeLength, new Holoville.HOTween.TweenParms().Prop( "volume", globalMusicVolume ));
		
	}
	
	public void FadeOutAmbience( float pFadeLength ) {
        StartCoroutine(__FadeOutAmbience(pFadeLength));
	}
	
	private IEnumerator __FadeOutAmbience( float pFadeLength ) {		

		// SetUpdate(true) runs the tween on unscaled time, so it still completes while
		// Time.timeScale is 0; the coroutine waits for it to finish.
		yield return DOTween.To(() => sourceAmbient.volume, x => sourceAmbient.volume = x, 0.0f, pFadeLength)
				.SetUpdate(true)
				.WaitForCompletion();


		PauseAmbience();

		// Restoring the volume after pausing means a later resume plays at normal music level.
		sourceAmbient.volume = globalMusicVolume;
	}
	

	
	public void StopAllVoiceClips() {		
		for (int i = 0; i < sourceSFXList.Count; ++i) {
			// Voice clips are recognised only by their priority equalling AudioPriority.Voice.
			if ( sourceSFXList[i].priority == (int)AudioPriority.Voice ) {
				sourceSFXList[i].Stop();
				DeactivateAudioSource( sourceSFXList[i] );
			}
		}
	}
	#endregion
	
	#region Source Management
	
	public void PlaySFXAudioSource(AudioSource pSource) {
		if (GamePreferences.IsPreferanceEnabled(GamePreference.Sound)) {	
			pSource.volume = globalSFXVolume;
		
			// Stopping first makes the source restart from the beginning.
			pSource.Stop();
			pSource.Play();
		}
	}
	
	public void SetAmbienceSourceClip(AudioClip pClip) {
		SetAmbienceSourceClip(pClip, true);
	}
	
	public void SetAmbienceSourceClip(AudioClip pClip, bool pIsLooping) {		
		// The reset applies SFX defaults; music volume and looping are then set over them, and the
		// source is left stopped until played.
		ResetAudioSourceData( sourceAmbient );
		
		sourceAmbient.clip = pClip;
		sourceAmbient.volume = globalMusicVolume;
		sourceAmbient.loop = pIsLooping;
		sourceAmbient.Stop();
	}
	
	public void SetAmbienceSource(AudioSource pAudioSource) {
		sourceAmbient = pAudioSource;
		
		sourceAmbient.volume = globalMusicVolume;
		sourceAmbient.loop = true;
		sourceAmbient.Stop();
	}
	#endregion
	
	#region Ambience
	
	public void PlayAmbience() {
		
		// The isPlaying check avoids restarting a clip that is already running.
		if ( !sourceAmbient.isPlaying && GamePreferences.IsPreferanceEnabled(GamePreference.Music)) {
			sourceAmbient.Play();
			isAudioPaused = false;
		}
	}
	
	public void PauseAmbience() {
		if ( sourceAmbient != null && sourceAmbient.isPlaying ) {
			isAudioPaused = true;
			sourceAmbient.Pause();
		}
	}
	
	public void UnpauseAmbience() {
		if ( sourceAmbient != null && isAudioPaused == true ) {
			isAudioPaused = false;
			sourceAmbient.Play();
		}
	}
	
	public void StopAmbience() {
		if ( sourceAmbient != null ) {
			sourceAmbient.Stop();
		}
	}
	
	public float GetAmbienceLength() {
		if ( sourceAmbient && sourceAmbient.clip ) {
			return sourceAmbient.clip.length;
		}

		return 0;
	}
	
	
	#endregion

	#region GamePreferences Events
	public void UpdateSoundToPreferencesChanges() {

		// The Music preference starts or stops the ambience to match.
		if ( GamePreferences.IsPreferanceEnabled( GamePreference.Music ) ) {
			// turn music on
			
			if ( sourceAmbient != null && sourceAmbient.isPlaying == false ) {
				sourceAmbient.Play();
			}

		} else {
			// turn music off

			if ( sourceAmbient != null ) {
				sourceAmbient.Stop();
			}
		}

		if ( GamePreferences.IsPreferanceEnabled( GamePreference.Sound ) ) {
		}
	}
	#endregion
	
}
