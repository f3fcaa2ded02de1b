/*
 * Plays the game's audio from one object that persists across scenes. One-shot effects go to a
 * ring of 25 pooled sources, and background music, the vehicle engine and weather each get a
 * dedicated looping source. Awake builds every source as a child of this object and then restores
 * saved volumes from PlayerPrefs. The setters write a new volume back to PlayerPrefs and push it
 * out: music volume reaches only the music source, while effect volume reaches the pool, the
 * engine and the weather.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{

	//Singleton
	public static SoundManager Instance { get; private set; }
	
	public AudioClip m_sFXBtn;
	public AudioClip m_sFXError;
	public AudioClip m_sFXWarning;
	public AudioClip m_sFXSuccess;
	public AudioClip m_sFXTrackPlace;
	public AudioClip m_sFXRemove;
	public AudioClip m_sFXPick;
	public AudioClip m_sFXUnlock;
	public AudioClip m_sFXExplode;
	public AudioClip m_sFXWeatherStorm;
	public AudioClip m_sFXWeatherLightning;
	public AudioClip m_sFXWeatherRain;
	public AudioClip m_sFXWeatherNight;
	public AudioClip m_sFXWeatherDay;
	public AudioClip m_sFXObjectSnap;
	
	public AudioClip m_inGameBuildingMusic;
	public AudioClip m_inGameDrivingMusic;
	public AudioClip m_mainMenuMusic;
	
	/// <summary>
	/// Ring of one-shot sources; m_globalSoundIndex is the next slot to use and stays within 0 to
	/// m_globalSoundsPoolSize - 1 because PlayClipAtPoint wraps it with a modulo.
	/// </summary>
	private AudioSource[] m_globalSoundsPool;
	private int m_globalSoundIndex;
	private AudioSource m_vehicleEngineSource;
	private AudioSource m_weatherSource;
	private AudioSource m_backgroundMusicSource;
	
	private float m_musicVolume = 1;
	private float m_soundFXVolume = 1;

	public float GetMusicVolume() { return m_musicVolume; }
	public float GetSoundFXVolume() { return m_soundFXVolume; }
	
	/// <summary>
	/// Sizes the pool in Awake, and StopAllSoundsFX and the index wrap use the same count, so it
	/// must match the array length.
	/// </summary>
	private int m_globalSoundsPoolSize = 25;

	public AudioSource GetVehicleEngineSource(){ return m_vehicleEngineSource; }
	
	/// <summary>
	/// A second instance destroys its whole game object and returns before building anything.
	/// Instance is set before PrepareAudioSource runs because that method ignores calls when
	/// Instance is not this.
	/// </summary>
	private void Awake()
	{
		if(Instance != null)
        {
            Destroy(gameObject);
            return;
        }

		Instance = this;
		
		//Save across scenes
		DontDestroyOnLoad(gameObject);
		
		//Pooling sounds
		m_globalSoundsPool = new AudioSource[m_globalSoundsPoolSize];
		
		for(int i = 0; i < m_globalSoundsPoolSize; i++)
		{
			GameObject source = new GameObject("GlobalSounds");
			AudioSource audioSource = source.AddComponent<AudioSource>();
			m_globalSoundsPool[i] = audioSource;
			
			PrepareAudioSource(ref audioSource);

			//Give default priority
			m_globalSoundsPool[i].priority = 128;
			m_globalSoundsPool[i].transform.parent = transform;
		}
		
		//Preparing sound sources
		GameObject sourceBg = new GameObject("BackgroundMusic");
		m_backgroundMusicSource = sourceBg.AddComponent<AudioSource>();
		
		//To make sure this audio source is not paused along with the game
		m_backgroundMusicSource.ignoreListenerPause = true;
		
		m_backgroundMusicSource.loop = true;
		m_backgroundMusicSource.clip = null;
		// Priority 156 ranks below the pool's 128, since lower numbers win in Unity.
		m_backgroundMusicSource.priority = 156;
		
		PrepareAudioSource(ref m_backgroundMusicSource);
		m_backgroundMusicSource.transform.parent = transform;
		
		
		GameObject sourceVehicle = new GameObject("VehicleEngineSound");
		m_vehicleEngineSource = sourceVehicle.AddComponent<AudioSource>();
		
		//To make sure this audio source is not paused along with the game
		m_vehicleEngineSource.ignoreListenerPause = true;
		
		m_vehicleEngineSource.loop = true;
		m_vehicleEngineSource.clip = null;
		m_vehicleEngineSource.priority = 156;
		
		PrepareAudioSource(ref m_vehicleEngineSource);
		m_vehicleEngineSource.transform.parent = transform;
		
		GameObject sourceWeather = new GameObject("WeatherSourceSound");
		m_weatherSource = sourceWeather.AddComponent<AudioSource>();
		
		//To make sure this audio source is not paused along with the game
		m_weatherSource.ignoreListenerPause = true;
		
		m_weatherSource.loop = true;
		m_weatherSource.clip = null;
		m_weatherSource.priority = 156;
		
		PrepareAudioSource(ref m_weatherSource);
		m_weatherSource.transform.parent = transform;
		
		// The coroutine runs synchronously up to its first yield, so saved volumes are loaded and
		// applied before Awake returns. The default of 1 stays when nothing has been saved.
		StartCoroutine(ProcessStart());
	}
	
	IEnumerator ProcessStart()
	{
		GetMusicValue();
		GetSoundFXValue();
		
		UpdateMusicVolume();
		UpdateSoundFXVolume();
		
		yield return null;
	}
	
	public void SetMusicValue(float a_value)
	{
		m_musicVolume = a_value;
		PlayerPrefs.SetFloat("music_volume", m_musicVolume);
		UpdateMusicVolume();
	}

	public void SetSoundFXValue(float a_value)
	{
		m_soundFXVolume = a_value;
		PlayerPrefs.SetFloat("soundfx_volume", m_soundFXVolume);
		UpdateSoundFXVolume();
	}

	void GetMusicValue()
	{
		m_musicVolume = PlayerPrefs.GetFloat("music_volume", m_musicVolume);
	}

	void GetSoundFXValue()
	{
		m_soundFXVolume = PlayerPrefs.GetFloat("soundfx_volume", m_soundFXVolume);
	}
	
	
	public void UpdateMusicVolume()
	{
		m_backgroundMusicSource.volume = m_musicVolume;
	}
	
	/// <summary>
	/// The pool has no null check, so this relies on Awake having built it.
	/// </summary>
	public void UpdateSoundFXVolume()
	{
		foreach(AudioSource a in m_globalSoundsPool)
		{
			a.volume = m_soundFXVolume;
		}
		
		if(m_vehicleEngineSource)
		{
			m_vehicleEngineSource.volume = m_soundFXVolume;
		}
		
		if(m_weatherSource)
		{
			m_weatherSource.volume = m_soundFXVolume;
		}
	}
	
	/// <summary>
	/// Background music is not touched here and keeps playing.
	/// </summary>
	public void StopAllSoundsFX()
	{
		if(m_vehicleEngineSource)
		{
			m_vehicleEngineSource.Stop();
		}
		
		if(m_weatherSource)
		{
			m_weatherSource.Stop();
		}
		
		for(int i = 0; i < m_globalSoundsPoolSize; i++)
		{
			m_globalSoundsPool[i].Stop();
		}
	}
	
	private void Start()
	{
		if(Instance != this)
			return;
	}
	
	//Play in a random pitch
	public void PlayClipAtPoint(AudioClip clip, Vector3 position = new Vector3(), float a_minPitch = 1, float a_maxPitch = 1, int a_numToLoop = 1)
	{
		if(Instance != this)
			return;
		
		// Each pass takes the next slot and gives it its own random pitch, so a_numToLoop copies
		// start together on consecutive sources. For example, with the index at 24 and a_numToLoop
		// 3, slots 24, 0 and 1 play and the index ends at 2. A slot that is still playing is
		// reused, and zero or fewer loops play nothing.
		if(clip != null)
		{
			//Check numLoops
			for(int i = 0; i < a_numToLoop; i++)
			{	
				m_globalSoundsPool[m_globalSoundIndex].pitch = Random.Range(a_minPitch, a_maxPitch);
				m_globalSoundsPool[m_globalSoundIndex].transform.position = position;
				m_globalSoundsPool[m_globalSoundIndex].clip = clip;
				m_globalSoundsPool[m_globalSoundIndex].Play();
				
				m_globalSoundIndex = (m_globalSoundIndex + 1) % m_globalSoundsPoolSize;
			}
		}
	}
	
	public void PlayButtonSound()
	{
		PlayClipAtPoint(m_sFXBtn, Vector3.zero, 0.8f, 1.2f);
	}
	
	public void PlayVehicleEngine(AudioClip clip)
	{
		if(Instance != this)
			return;
		
		if(clip != null)
		{
			if(m_vehicleEngineSource)
			{
			
				// A new clip restarts the source, while the same clip only restarts when it has
				// stopped, so repeated calls keep one continuous loop.
				if(clip != m_vehicleEngineSource.clip)
				{
					m_vehicleEngineSource.clip = clip;
					m_vehicleEngineSource.Play();
				}
				else if(!m_vehicleEngineSource.isPlaying)
				{
					m_vehicleEngineSource.Play();
				}
			}
		}
	}
	
	public void PlayWeather(AudioClip clip)
	{
		if(Instance != this)
			return;
		
		if(clip != null)
		{
			if(m_weatherSource)
			{
			
				// Same rule as the engine source.
				if(clip != m_weatherSource.clip)
				{
					m_weatherSource.clip = clip;
					m_weatherSource.Play();
				}
				else if(!m_weatherSource.isPlaying)
				{
					m_weatherSource.Play();
				}
			}
		}
	}
	
	public void StopWeather()
	{
		if(Instance != this)
			return;
		
		if(m_weatherSource)
		{
			m_weatherSource.Stop();
		}
	}

	public void PlayBackgroundMusic(AudioClip clip, bool a_loop)
	{
		if(Instance != this)
			return;

		if(clip == null)
			return;
		if(!m_backgroundMusicSource)
			return;

		m_backgroundMusicSource.volume = m_musicVolume;

		
		// Volume is reapplied on every call. A clip equal to the current one is played again only
		// when it was stopped.
		if(clip != m_backgroundMusicSource.clip)
		{
			m_backgroundMusicSource.clip = clip;
			// A different clip is always assigned, but Play and a_loop take effect only if the
			// source reports it is not playing.
			if(!m_backgroundMusicSource.isPlaying)
			{
				m_backgroundMusicSource.loop = a_loop;
				m_backgroundMusicSource.Play();	
			}
		}
		else if(!m_backgroundMusicSource.isPlaying)
		{
			m_backgroundMusicSource.loop = a_loop;
			m_backgroundMusicSource.Play();
		}
	
	}
	
	public void StopBackgroundMusic()
	{
		if(Instance != this)
			return;
		
		if(m_backgroundMusicSource && m_backgroundMusicSource.isPlaying)
		{
			m_backgroundMusicSource.Stop();
		}
	}

	
	public void PrepareAudioSource(ref AudioSource source)
	{	
		if(Instance != this)
			return;
		
		// Logarithmic rolloff keeps full volume within 15 units and stops attenuating past 75.
		// With playOnAwake off, sources stay silent until Play is called.
		source.rolloffMode = AudioRolloffMode.Logarithmic;
		source.minDistance = 15;
		source.maxDistance = 75;
		source.playOnAwake = false;
	}
	
	/// <summary>
	/// Pause keeps the playback position for UnPause, unlike StopBackgroundMusic.
	/// </summary>
	public void PauseMusic(bool a_pause)
	{
		if(a_pause)
			m_backgroundMusicSource.Pause();
		else
			m_backgroundMusicSource.UnPause();
	}	

//Utility Methods
	//Get Least Recently Used
	public AudioClip GetLRU(List<AudioClip> clips)
	{
		// Picks at random from the front half and moves the pick to the back, so recently used
		// clips leave the candidates. With 5 clips the bound is (int)2.5 = 2, giving index 0 or 1,
		// and Mathf.Max keeps a one-clip list at index 0. The list is reordered in place and must
		// not be empty.
		AudioClip bumpSound = clips[Random.Range(0, Mathf.Max(1, (int)(clips.Count * 0.5f)))];
		clips.Remove(bumpSound);
		clips.Add(bumpSound);
		
		return bumpSound;
	}
	
	//Return null if none left
	public AudioClip GetNIL(List<AudioClip> clips)
	{
		//Get the first one
		if(clips.Count > 0)
		{
			// Rotating in place makes successive calls cycle through every clip in order.
			AudioClip selectedclip = clips[0];
			clips.Remove(selectedclip);
			//Place in the back
			clips.Add(selectedclip);
			
			return selectedclip;
		}
		
		return null;
	}
}
