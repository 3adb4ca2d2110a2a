/*
 * Persistent singleton that plays looping music tracks, each on its own child AudioSource tracked
 * in sources, and crossfades between them. Transition reuses or creates the next track's source,
 * silences every other source, fades the current one out and the next one in over the given
 * duration, then reapplies the low-pass state to the new current track. A track's target volume is
 * the saved music volume divided by musicVolumeFactor, times that track's entry in
 * musicConfig.Items, which is indexed by the enum's integer value. Fades and low-pass sweeps are
 * coroutines that advance by Time.deltaTime each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;


public class MechMusicManager : MonoBehaviour
{
    #region Singleton
    /// <summary>
    /// Set when the live instance is destroyed, so that afterwards Instance returns null instead of
    /// searching the scene or spawning a new manager.
    /// </summary>
    private static bool hasQuit;
    public static MechMusicManager Instance
    {
        get
        {

            // Lookup order is the cached instance, then any manager already in the scene, then a
            // new object. Only the newly created manager gets its config loaded from Resources
            // here; a manager found in the scene keeps whatever config it already holds.
            if (_instance == null && !hasQuit)
            {
                _instance = FindObjectOfType(typeof(MechMusicManager)) as MechMusicManager;

                if (_instance == null)
                {
                    GameObject parent = new GameObject("MusicManager");
                    _instance = parent.AddComponent<MechMusicManager>();
                    _instance.musicConfig = Resources.Load("Sounds/MusicConfig", typeof(MusicConfigHolder)) as MusicConfigHolder;
                }
            }

            return _instance;
        }
    }

    private static MechMusicManager _instance = null;


    private static AudioSource _bossAudioSource;

    /// <summary>
    /// Created on first access as a looping source parented to the manager at its local origin.
    /// </summary>
    private static AudioSource bossAudioSource
    {
        get
        {
            if (_bossAudioSource == null)
            {
                _bossAudioSource = new GameObject("fadeAudioSource").AddComponent<AudioSource>();
                _bossAudioSource.transform.parent = Instance.transform;
                _bossAudioSource.transform.localPosition = Vector3.zero;
                _bossAudioSource.loop = true;
            }

            return _bossAudioSource;
        }
    }
    #endregion

    private AudioLowPassFilter m_lowPassFilter;

    public List<musicPlayed> sources = new List<musicPlayed>();
    public MusicConfigHolder musicConfig;
    public bool bossMusic;
    public musicPlayed currentAudioSource;
    public mechMusic currentMusic;
    public bool lowPass;

    /// <summary>
    /// Filter on the manager's own object, found or added on first access; a newly added one starts
    /// disabled with its cutoff at 22000, the top of the sweep used by LowPassOff.
    /// </summary>
    private AudioLowPassFilter lowPassFilter
    {
        get
        {
            if (m_lowPassFilter == null)
            {
                if (!(m_lowPassFilter = GetComponent<AudioLowPassFilter>()))
                {
                    m_lowPassFilter = gameObject.AddComponent<AudioLowPassFilter>();
                    m_lowPassFilter.cutoffFrequency = 22000;
                    m_lowPassFilter.enabled = false;
                }
            }

            return m_lowPassFilter;
        }
    }


    private float bossTransition = 3;

    #region Mono
    /// <summary>
    /// The first manager to wake claims the singleton, and any later duplicate destroys its own
    /// object, so only one manager survives scene loads.
    /// </summary>
    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;

        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Repeats the duplicate check after every scene load, so a manager placed in the new scene
    /// gives way to the one that persisted.
    /// </summary>
    void OnLevelWasLoaded()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            _instance = this;
        }
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        // Only the live instance marks quit, so a duplicate that destroys itself does not switch
        // Instance off.
        if (_instance == this)
        {
            hasQuit = true;
        }
    }
    #endregion

    /// <summary>
    /// Returns the existing entry for this track without restarting it. Otherwise it starts a new
    /// looping source at volume 0, so the track is already playing and can be faded in later. The
    /// clip is read by enum value: for example, music_W2 = 4 reads Items[4].
    /// </summary>
    public musicPlayed PlayMusicSilent(mechMusic music)
    {
        musicPlayed s1 = sources.FirstOrDefault(s => s.music == music);
        if (s1 != null)
        {
            return s1;
        }

        GameObject soundObj = new GameObject(music + " source");
        AudioSource sourceComp = soundObj.AddComponent<AudioSource>();
        s1 = new musicPlayed(sourceComp, music);
        soundObj.transform.parent = transform;
        sourceComp.clip = musicConfig.Items[(int)music].clip;
        sourceComp.volume = 0;
        sourceComp.loop = true;
        sourceComp.Play();
        RefreshMusicPlayed();
        sources.Add(s1);
        return s1;
    }

    /// <summary>
    /// On the first call there is no current source. A new one is created and faded in from
    /// silence, nothing is faded out, and the method returns before the low-pass step. When the
    /// requested track is already current, the call does nothing.
    /// </summary>
    public void Transition(MechMusicManager.mechMusic nextMusic, float duration)
    {
        if (currentAudioSource == null)
        {
            GameObject soundObj = new GameObject(nextMusic + " source");
            currentAudioSource = new musicPlayed(soundObj.AddComponent<AudioSource>(), nextMusic);
            soundObj.transform.parent = transform;
            currentAudioSource.source.clip = musicConfig.Items[(int)nextMusic].clip;
            currentAudioSource.source.volume = 0;
            currentAudioSource.source.loop = true;
            currentAudioSource.source.Play();
            currentMusic = nextMusic;
            sources.Add(currentAudioSource);
            // Target volume is the saved volume over the config factor, times the track's own
            // volume from the config.
            StartCoroutine(fadeInMusic(currentAudioSource.source, SavesLoader.data.musicVolume / musicConfig.musicVolumeFactor * musicConfig.Items[(int)nextMusic].volume, duration));
            return;
        }

        if (currentMusic == nextMusic)
        {
            return;
        }

        musicPlayed nextAudioSource = sources.FirstOrDefault(s => s.music == nextMusic);
        if (nextAudioSource == null)
        {
            nextAudioSource = PlayMusicSilent(nextMusic);
        }

        StopCoroutine("fadeOutMusic");
        StopCoroutine("fadeInMusic");
        // Cancels every fade and low-pass sweep that is still running, so an interrupted
        // transition cannot keep writing volumes. This is also why the low-pass coroutine is
        // restarted at the end.
        StopAllCoroutines();
        // Zeroes every source except the current one, so that a track left half faded in by an
        // interrupted transition goes silent. The current source keeps its volume, which becomes
        // the starting point of its fade-out.
        sources.ForEach(s =>
        {
            if (s != currentAudioSource)
            {
                s.source.volume = 0;
            }
        });
        // Both fades run at the same time over the same duration, giving a crossfade.
        StartCoroutine(fadeOutMusic(currentAudioSource.source, duration));
        StartCoroutine(fadeInMusic(nextAudioSource.source, SavesLoader.data.musicVolume / musicConfig.musicVolumeFactor * musicConfig.Items[(int)nextMusic].volume, duration));
        currentMusic = nextMusic;
        // The current track is switched before the low-pass coroutine starts, so the sweep acts on
        // the new source's filter.
        currentAudioSource = nextAudioSource;
        if (lowPass)
            StartCoroutine("LowPassOn");
        else
            StartCoroutine("LowPassOff");
    }

    /// <summary>
    /// Acts only when the state changes. Coroutines are started by name so that StopCoroutine by
    /// name can cancel the opposite sweep before the new one begins.
    /// </summary>
    public void LowPass(bool enabled)
    {
        if (lowPass != enabled)
        {
            lowPass = enabled;

            StopCoroutine("LowPassOn");
            StopCoroutine("LowPassOff");
            if (lowPass)
            {
                StartCoroutine("LowPassOn");
            }
            else
            {
                StartCoroutine("LowPassOff");
            }
        }
    }

    /// <summary>
    /// Enables the current track's filter and lerps its cutoff from its present value down to 1000
    /// over 0.5 s. For example, starting from 22000, the cutoff is 11500 at 0.25 s. The final line
    /// snaps it to the target after the last frame.
    /// </summary>
    private IEnumerator LowPassOn()
    {
        if (!currentAudioSource.lowPassFilter.enabled)
            currentAudioSource.lowPassFilter.enabled = true;

        float currentTime = 0;
        float beginFreq = currentAudioSource.lowPassFilter.cutoffFrequency;
        float targetFreq = 1000;
        while (currentTime < 0.5f)
        {
            currentAudioSource.lowPassFilter.cutoffFrequency = Mathf.Lerp(beginFreq, targetFreq, currentTime / 0.5f);
            yield return null;
            currentTime += Time.deltaTime;
        }
        currentAudioSource.lowPassFilter.cutoffFrequency = targetFreq;
    }

    /// <summary>
    /// Sweeps the cutoff back up to 22000 over 0.5 s and only then disables the filter, so the
    /// filter stays in the chain until it is fully open.
    /// </summary>
    private IEnumerator LowPassOff()
    {
        float currentTime = 0;
        float beginFreq = currentAudioSource.lowPassFilter.cutoffFrequency;
        float targetFreq = 22000;
        while (currentTime < 0.5f)
        {
            currentAudioSource.lowPassFilter.cutoffFrequency = Mathf.Lerp(beginFreq, targetFreq, currentTime / 0.5f);
            yield return null;
            currentTime += Time.deltaTime;
        }

        currentAudioSource.lowPassFilter.enabled = false;
    }

    /// <summary>
    /// Checks only the AudioSource components on the manager's own object, not those on the child
    /// track objects. For any of them with no clip, it destroys the object that holds it.
    /// </summary>
    private void RefreshMusicPlayed()
    {
        AudioSource[] sounds = GetComponents<AudioSource>();
        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i].clip == null)
                Destroy(sounds[i].gameObject);
        }
    }

    /// <summary>
    /// Removes every entry for this track and destroys its object. The i-- keeps the index on the
    /// element that shifted into the removed slot. currentAudioSource and currentMusic are left
    /// unchanged.
    /// </summary>
    public void StopMusic(mechMusic music)
    {
        for (int i = 0; i < sources.Count; i++)
        {
            if (sources[i].music == music)
            {
                Destroy(sources[i].source.gameObject);
                sources.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Fades the current source to zero but keeps both the source and its entry in sources.
    /// Requires a current source to exist.
    /// </summary>
    public void StopMusicFade(float fadeDuration)
    {
        StartCoroutine(fadeOutMusic(currentAudioSource.source, fadeDuration));
    }

    #region mainMusic
    /// <summary>
    /// Worlds 0 to 3 map to the W1 to W4 tracks with a 0.5 s crossfade; any other value does
    /// nothing.
    /// </summary>
    public void PlayInGameMusic(int world)
    {
        switch (world)
        {
            case 0:
                if (currentMusic != mechMusic.music_W1)
                    Transition(mechMusic.music_W1, 0.5f);
                break;
            case 1:
                if (currentMusic != mechMusic.music_W2)
                    Transition(mechMusic.music_W2, 0.5f);
                break;
            case 2:
                if (currentMusic != mechMusic.music_W3)
                    Transition(mechMusic.music_W3, 0.5f);
                break;
            case 3:
                if (currentMusic != mechMusic.music_W4)
                    Transition(mechMusic.music_W4, 0.5f);
                break;
        }
    }
    #endregion

    #region Config Singleton
    #region APIs

    /********* Init functions ******/
    public void InitAllMusics(bool debug)
    {
        // Reloads the config from Resources, replacing any assigned config. With debug on, it logs
        // each item whose clip is null, using the item's index as the track enum value.
        musicConfig = Resources.Load("Sounds/MusicConfig", typeof(MusicConfigHolder)) as MusicConfigHolder;

        for (int i = 0; i < musicConfig.Items.Count; i++)
        {
            if (musicConfig.Items[i].clip == null && debug)
            {
                Debug.Log(Enum.GetName(typeof(mechMusic), (mechMusic)i) + " is Missing !");
            }
        }
    }

    /********* Config functions ******/
    public void EnableMusic()
    {
        // Only the saved flag changes here; no source in this class is started or stopped by it.
        SavesLoader.data.musicEnabled = true;
        SavesLoader.Save();
    }

    public void DisableMusic()
    {
        SavesLoader.data.musicEnabled = false;
        SavesLoader.Save();
    }

    public void SetMusicVolume(int volume)
    {
        // The new value is saved and then applied directly to the current source only. A fade-in
        // that is still running keeps writing its own earlier target until it ends.
        SavesLoader.data.musicVolume = volume;
        SavesLoader.Save();
        if (currentAudioSource != null)
            currentAudioSource.source.volume = SavesLoader.data.musicVolume / musicConfig.musicVolumeFactor * musicConfig.Items[(int)currentAudioSource.music].volume;
    }
    #endregion

    /// <summary>
    /// Linear fade from the volume at start down to 0. For example, starting at 0.6 over 0.5 s, the
    /// volume is 0.3 at 0.25 s. The null checks each frame let the fade end quietly if StopMusic
    /// destroys the source in the middle of it.
    /// </summary>
    private IEnumerator fadeOutMusic(AudioSource source, float duration)
    {
        float currentTime = 0;
        if (source == null)
            yield break;
        float volumeBase = source.volume;
        while (currentTime < duration)
        {
            if (source == null)
                yield break;
            source.volume = volumeBase - (volumeBase * (currentTime / duration));
            yield return null;
            currentTime += Time.deltaTime;
        }

        if (source == null)
            yield break;
        source.volume = 0;
    }

    /// <summary>
    /// Always ramps up from 0 rather than from the source's current volume. For example, with a
    /// target of 0.4 over 0.5 s, the volume is 0.1 at 0.125 s; it is set to exactly the target
    /// after the loop.
    /// </summary>
    private IEnumerator fadeInMusic(AudioSource source, float targetVolume, float duration)
    {
        float currentTime = 0;
        while (currentTime < duration)
        {
            if (source == null)
                yield break;
            source.volume = targetVolume * (currentTime / duration);
            yield return null;
            currentTime += Time.deltaTime;
        }
        if (source != null)
            source.volume = targetVolume;
    }

    #endregion

    /// <summary>
    /// Pairs one track's AudioSource with its enum value. The filter on that source's object is
    /// found or added lazily, and a new one starts disabled at 22000, which matches the state
    /// LowPassOff leaves behind.
    /// </summary>
    public class musicPlayed
    {
        public AudioSource source;
        public mechMusic music;
        private AudioLowPassFilter m_lowPassFilter;

        public musicPlayed(AudioSource s, mechMusic m)
        {
            source = s;
            music = m;
        }

        public AudioLowPassFilter lowPassFilter
        {
            get
            {
                if (m_lowPassFilter == null)
                {
                    if (!(m_lowPassFilter = source.gameObject.GetComponent<AudioLowPassFilter>()))
                    {
                        m_lowPassFilter = source.gameObject.AddComponent<AudioLowPassFilter>();
                        m_lowPassFilter.cutoffFrequency = 22000;
                        m_lowPassFilter.enabled = false;
                    }
                }

                return m_lowPassFilter;
            }
        }
    }

    /// <summary>
    /// The integer values index musicConfig.Items, so the config list must follow this order.
    /// </summary>
    public enum mechMusic
    {
        main_menu = 0,
        selection_menu = 1,
        music_W1 = 2,
        music_W1_boss = 3,
        music_W2 = 4,
        music_W2_boss = 5,
        music_W3 = 6,
        music_W3_boss = 7,
        music_W4 = 8,
        music_W4_boss = 9,
    }
}
