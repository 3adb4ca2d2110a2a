/*
 * Keeps one persistent sound manager that turns entries of a SoundConfigHolder asset into
 * AudioSource objects and tracks them for group control. A caller asks for a sound by mechSounds
 * value, which indexes the config list. CreateAudioSource builds a linearly attenuated source, and
 * the result is wrapped in a Sound and added to soundsList. Volumes are the saved soundsVolume
 * divided by the config's soundsVolumeFactor, times a per-sound base. Pause, unpause, stop and
 * volume changes walk every tracked Sound, and fade-outs run as coroutines guarded by
 * fadingSoundList so they can be cancelled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MechSoundsManager : MonoBehaviour {
	[SerializeField]
	private SoundConfigHolder soundConfig;

	/// <summary>
	/// Wraps one AudioSource with its config entry and remembers whether it was playing when
	/// paused, so unpausing resumes only sounds that were audible.
	/// </summary>
	[Serializable]
	public class Sound{
		public AudioSource audioSource;
		public SoundConfig soundConfig;

		private bool _pause;
		private bool _soundPaused;

		private MechSoundsManager manager;

		/// <summary>
		/// Per-sound volume before the global setting is applied; the constructor copies it from
		/// the config entry.
		/// </summary>
		public float volumeBase = 0.5f;

		public Sound(AudioSource _audioSource, SoundConfig config, MechSoundsManager _manager){
			audioSource = _audioSource;
			volumeBase = config.volume;
			soundConfig = config;
			manager = _manager;
		}

		/// <summary>
		/// Pausing records whether the source was playing, and unpausing plays it again only in
		/// that case. Setting the current value again does nothing, so repeated pause calls keep
		/// the remembered state.
		/// </summary>
		public bool pause
		{
			set{
				if(_pause != value){
					if(audioSource != null){
						if(value){
							if(audioSource.isPlaying){
								_soundPaused = true;
							}
							audioSource.Pause();
						} else {
							if(_soundPaused){
								audioSource.Play();
								_soundPaused = false;
							}
						}
					}
					_pause = value;
				}
			}
			get{
				return _pause;
			}
		}

		/// <summary>
		/// Starts the source only when it is idle, unless forceRestart is set, and recomputes the
		/// volume first: volumeBase 1, saved volume 6 and factor 12 give 0.5. While paused, a
		/// normal Play only marks the sound pending so that unpausing starts it. forceRestart plays
		/// even when paused.
		/// </summary>
		public void Play(bool forceRestart = false){
			if(audioSource != null){
				if(!audioSource.isPlaying || forceRestart){

					audioSource.volume = volumeBase * (SavesLoader.data.soundsVolume/manager.soundConfig.soundsVolumeFactor);

					if(pause && !forceRestart){
						_soundPaused = true;
					} else {
						audioSource.Play();
					}
				}
			}
		}

		/// <summary>
		/// Scales vol by the global setting without storing it in volumeBase, so a later Play or
		/// SetSoundVolume goes back to the config volume.
		/// </summary>
		public void SetVolume(float vol){
			audioSource.volume = vol * (SavesLoader.data.soundsVolume/manager.volumeFactor);
		}

		public void Stop(){
			if(audioSource != null){
				if(audioSource.isPlaying){
					audioSource.Stop();
				}
			}
		}

		/// <summary>
		/// Hands the fade to the singleton manager's coroutine. Sounds that are not playing are
		/// left alone.
		/// </summary>
		public void StopFade(float fadeTime){
			if(audioSource != null){
				if(audioSource.isPlaying){
					MechSoundsManager.Instance.StopFadeSound(this, fadeTime);
				}
			}
		}
	}

	private static MechSoundsManager m_instance;

	/// <summary>
	/// Returns the scene's manager. If there is none, it creates one on a new persistent object and
	/// loads its config from Resources.
	/// </summary>
	public static MechSoundsManager Instance{
		get{
			if(m_instance == null){
				m_instance = FindObjectOfType(typeof(MechSoundsManager)) as MechSoundsManager;
				if(m_instance == null){
					GameObject soundManagerObject = new GameObject("SoundManager");
					m_instance = soundManagerObject.AddComponent<MechSoundsManager>();
					m_instance.InitAllSounds();
					DontDestroyOnLoad(soundManagerObject);
				}
			}
			return m_instance;
		}
	}
	
	/// <summary>
	/// Keeps only the first registered manager; any later copy destroys its own GameObject.
	/// </summary>
	void Awake(){
		if (m_instance != null && m_instance != this) {
			Destroy(gameObject);
			return ;
		} else {
			m_instance = this;
			DontDestroyOnLoad(gameObject);
		}

		if(soundConfig == null){
			Debug.Log("sound Config Missing !");
		}
	}

	/// <summary>
	/// Repeats the singleton check after each level load.
	/// </summary>
	void OnLevelWasLoaded(){
		if (m_instance != null && m_instance != this) {
			Destroy(gameObject);
			return ;
		} else {
			m_instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}

	/// <summary>
	/// Every Sound created through this manager; the group pause, stop and volume calls walk this
	/// list.
	/// </summary>
	[SerializeField]
	private List<Sound> soundsList = new List<Sound>();
	/// <summary>
	/// Sounds currently fading; taking a sound out of this list cancels or ends its fade.
	/// </summary>
	private List<Sound> fadingSoundList = new List<Sound>();
	
	/// <summary>
	/// Parents the source to the main camera so it moves with the view.
	/// </summary>
	public Sound AddSound(mechSounds sound, bool loop = false){
		return AddSoundAt(sound, Camera.main.transform, loop);
	}
	
	/// <summary>
	/// With a null parent the source sits at the world origin. The enum value indexes
	/// soundConfig.Items, so that list must follow the mechSounds order.
	/// </summary>
	public Sound AddSoundAt(mechSounds sound, Transform parent = null, bool loop = false){
		AudioSource  _source = CreateAudioSource(sound, loop);
		_source.transform.parent = parent;
		_source.transform.localPosition = Vector3.zero;
		Sound _sound = new Sound(_source, soundConfig.Items[(int)sound], this);
		soundsList.Add(_sound);
		return _sound;
	}
	
	/// <summary>
	/// Places the source at a fixed world position, with no parent.
	/// </summary>
	public Sound AddSoundAt(mechSounds sound, Vector3 pos, bool loop = false){
		AudioSource  _source = CreateAudioSource(sound, loop);
		_source.transform.position = pos;
		Sound _sound = new Sound(_source, soundConfig.Items[(int)sound], this);
		soundsList.Add(_sound);
		return _sound;
	}

	public void StopFadeSound(Sound sound, float fadeTime){
		fadingSoundList.Add(sound);
		StartCoroutine(fadeOutSound(sound, fadeTime));
	}

	/// <summary>
	/// The fade loop exits on its next check, leaving the volume where it was and the source still
	/// playing.
	/// </summary>
	public void CancelFadingSound(Sound sound){
		fadingSoundList.Remove(sound);
	}

	/// <summary>
	/// Lerps from the starting volume to zero over fadeTime: 0.8 over 2 s is 0.4 after 1 s. It ends
	/// early if the sound leaves fadingSoundList, and stops the source only if it removed the entry
	/// itself. A fadeTime of 0 skips the loop and stops at once.
	/// </summary>
	IEnumerator fadeOutSound(Sound sound, float fadeTime){
		float currentTime = 0;
		float baseVolume = sound.audioSource.volume;

		while(currentTime < fadeTime && fadingSoundList.Contains(sound)){

			sound.audioSource.volume = Mathf.Lerp(baseVolume, 0f, currentTime/fadeTime);

			yield return null;
			currentTime += Time.deltaTime;
		}

		if(fadingSoundList.Remove(sound))
			sound.Stop();
	}

	/// <summary>
	/// Loads the config from Resources/Sounds/SoundsConfig, replacing any assigned one. With debug
	/// on, it logs the enum name of each slot that has no clip.
	/// </summary>
	public void InitAllSounds(bool debug = false){
		soundConfig = Resources.Load("Sounds/SoundsConfig", typeof(SoundConfigHolder)) as SoundConfigHolder;

		for (int i = 0; i < soundConfig.Items.Count; i++)
		{
			if(soundConfig.Items[i].clip == null && debug){
				Debug.Log(Enum.GetName(typeof(mechSounds),i)+" is Missing !");
			}
		}
	}

	public static string[] audioFilesExtensions = new string[] {"wav", "mp3", "ogg"};

	/// <summary>
	/// Lets Sound.SetVolume read the config divisor.
	/// </summary>
	public float volumeFactor{
		get{
			return soundConfig.soundsVolumeFactor;
		}
	}

	/// <summary>
	/// Each member's number is its index in soundConfig.Items, so adding or reordering members must
	/// be mirrored in the asset.
	/// </summary>
	public enum mechSounds {
		menu_change,                // 0
		menu_back,                  // 1
		menu_selection,             // 2
		menu_pause,                 // 3
		mech_walk,                  // 4
		mech_jump,                  // 5
		mech_double_jump,           // 6
		mech_slide,                 // 7
		mech_slide_wall,            // 8
		mech_slide_bar,             // 9
		mech_wall_jump,             // 10
		mech_death,                 // 11
		mech_fall,                  // 12
		miniTV_free,                // 13
		bigTV_idle,                 // 14
		bigTV_free1,                // 15
		bigTV_free2,                // 16
		bigTV_free3,                // 17
		bigTV_free4,                // 18
		bigTV_free5,                // 19
		boss_warning_pop,           // 20
		boss_warning,               // 21
		boss1_walk,                 // 22
		boss1_fade_in,              // 23
		boss1_fade_out,             // 24
		boss1_preboost_speed,       // 25
		boss1_boost_speed,          // 26
		boss1_pre_shock,            // 27
		boss1_shock,                // 28
		boss2_walk,                 // 29
		boss2_fade_in,              // 30
		boss2_fade_out,             // 31
		boss2_missile_shot,         // 32
		boss2_missile_idle,         // 33
		boss2_missile_explosion,    // 34
		boss3_walk,                 // 35
		boss3_fade_in,              // 36
		boss3_fade_out,             // 37
		boss3_laser_launch,         // 38
		boss3_laser_shot,           // 39
		sphere_idle,                // 40
		light_chain_alt_source,     // 41
		light_chain,                // 42
		magnet_flux_in,             // 43
		magnet_flux_out,            // 44
		canon_idle,                 // 45
		canon_active,               // 46
		canon_shot,                 // 47
		circuit_in,                 // 48
		circuit_out,                // 49
		circuit_while,              // 50
		tuto_open,                  // 51
		tuto_close,                 // 52
		tuto_change,                // 53
		portal_boss_idle,           // 54
		portal_boss_active,         // 55
		end_level_score_show,       // 56
		end_level_big_count,        // 57
		end_level_mini_count,       // 58
		start_idle,                 // 59
		endlevel_star_impact,       // 60
		welcome_world_impact,       // 61
		banner_start_in,			// 62
		banner_start_out,			// 63
	}
	
	public void PauseAllSounds(){
		soundsList.ForEach(delegate(Sound s) {
			s.pause = true;
		});
	}
	
	public void UnPauseAllSounds(){
		soundsList.ForEach(delegate(Sound s) {
			s.pause = false;
		});
	}
	
	public void StopAllsounds(){
		soundsList.ForEach(delegate(Sound s) {
			s.Stop();
		});
	}

	/// <summary>
	/// Saves the new setting, then reapplies it to each tracked sound from its volumeBase, which
	/// keeps the balance between sounds. Sounds whose source is gone are skipped.
	/// </summary>
	public void SetSoundVolume(int volume){
		SavesLoader.data.soundsVolume = volume;
		SavesLoader.Save();
		soundsList.ForEach(delegate(Sound s) {
			if(s.audioSource != null)
				s.audioSource.volume = s.volumeBase * (SavesLoader.data.soundsVolume/soundConfig.soundsVolumeFactor);
		});
	}
	
	/// <summary>
	/// Returns null when no config is loaded. The object is named after the clip, or the enum name
	/// plus _MISSING, with a running number. Range becomes maxDistance under linear rolloff, so the
	/// sound drops to silence at that distance.
	/// </summary>
	private AudioSource CreateAudioSource(mechSounds sound, bool loop){
		if(soundConfig == null){
			Debug.Log("sound Config Missing !");
			return null;
		}

		GameObject newSoundSource = new GameObject((soundConfig.Items[(int)sound].clip != null? soundConfig.Items[(int)sound].clip.name : Enum.GetName(typeof(mechSounds), sound)+"_MISSING")+"_Source_"+(soundsList.Count+1));

		AudioSource newASource = newSoundSource.AddComponent<AudioSource>();
		newASource.clip = soundConfig.Items[(int)sound].clip;
		newASource.loop = loop;

		newASource.maxDistance = soundConfig.Items[(int)sound].range;
		newASource.volume = soundConfig.Items[(int)sound].volume * (SavesLoader.data.soundsVolume/soundConfig.soundsVolumeFactor);

		newASource.rolloffMode = AudioRolloffMode.Linear;

		return newASource;
	}

}
