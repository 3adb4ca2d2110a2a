using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Sounds = MechSoundsManager.mechSounds;
using Music = MechMusicManager.mechMusic;

// A1 sound effects, A2 music, A3 Steam.
public class AudioTests : EngineTest
{
	// A1: a sound takes its config's range and volume * soundsVolume / 12; pause, unpause and the volume setting reach it.
	[Fact]
	public void SoundPlaysAtConfigVolumeAndFollowsPauseAndSavedVolume()
	{
		Transform mech = new GameObject("mech").transform;
		MechSoundsManager.Sound jump = MechSoundsManager.Instance.AddSoundAt(Sounds.mech_jump, mech);
		AudioSource source = jump.audioSource;
		Assert.Equal("mech_jump_Source_1", source.name);
		Assert.Same(mech, source.transform.parent);
		Assert.Equal(35, source.maxDistance);

		jump.Play();
		Assert.True(source.isPlaying);
		// SetSoundVolume(6) gives 0.5 below, so the config volume is 1 (1 * 6 / 12), and 4/12
		// means the saved soundsVolume starts at 4.
		Assert.Equal(4 / 12f, source.volume, 5);
		MechSoundsManager.Instance.PauseAllSounds();
		Assert.False(source.isPlaying);
		MechSoundsManager.Instance.UnPauseAllSounds();
		Assert.True(source.isPlaying);

		MechSoundsManager.Instance.SetSoundVolume(6);
		Assert.Equal(0.5f, source.volume, 5);
		// After the loaded save is dropped, the 6 read back has to come from the saved data, not
		// from the value held in memory.
		ForgetLoadedSave();
		Assert.Equal(6, SavesLoader.data.soundsVolume);
	}

	// A sound played during the pause waits for the unpause, a stopped one stays stopped; StopFade fades, then stops.
	[Fact]
	public void PlayDuringPauseWaitsAndStopFadeFadesThenStops()
	{
		MechSoundsManager sounds = MechSoundsManager.Instance;
		MechSoundsManager.Sound canon = sounds.AddSoundAt(Sounds.canon_shot, Vector3.zero);
		MechSoundsManager.Sound idle = sounds.AddSoundAt(Sounds.start_idle, Vector3.zero);
		sounds.PauseAllSounds();
		canon.Play();
		Assert.False(canon.audioSource.isPlaying);
		sounds.UnPauseAllSounds();
		Assert.True(canon.audioSource.isPlaying);
		// Idle was never played, so the unpause must not start it.
		Assert.False(idle.audioSource.isPlaying);

		canon.StopFade(0.1f);
		// Two frames into the 0.1 s fade the sound is quieter but still playing; four frames later
		// it has stopped.
		EngineHost.Step(2);
		Assert.InRange(canon.audioSource.volume, 0.05f, 0.3f);
		Assert.True(canon.audioSource.isPlaying);
		EngineHost.Step(4);
		Assert.False(canon.audioSource.isPlaying);
	}

	// A2: the first track fades in to musicVolume / 8 * its volume, the next cross-fades; low pass; world music; going
	// back to the first track takes up its source again; the volume setting reaches the track and is saved.
	[Fact]
	public void MusicFadesCrossFadesFiltersAndSavesItsVolume()
	{
		MechMusicManager music = MechMusicManager.Instance;
		music.Transition(Music.main_menu, 0.5f);
		AudioSource menu = music.currentAudioSource.source;
		EngineHost.Step(30);
		Assert.True(menu.isPlaying);
		Assert.Equal("main_menu", menu.clip.name);
		// SetMusicVolume(8) gives 1 below, so the track volume is 1, and 0.5 here means
		// musicVolume starts at 4 (4 / 8 * 1).
		Assert.Equal(0.5f, menu.volume, 4);

		music.Transition(Music.selection_menu, 0.5f);
		AudioSource selection = music.currentAudioSource.source;
		EngineHost.Step(30);
		// The old track is faded to silence by the cross-fade.
		Assert.Equal(0, menu.volume);
		Assert.Equal(0.5f, selection.volume, 4);

		music.LowPass(true);
		EngineHost.Step(30);
		AudioLowPassFilter filter = selection.GetComponent<AudioLowPassFilter>();
		Assert.True(filter.enabled);
		Assert.Equal(1000, filter.cutoffFrequency, 0);
		music.LowPass(false);
		EngineHost.Step(30);
		Assert.False(filter.enabled);

		music.PlayInGameMusic(1);
		EngineHost.Step(30);
		// Index 1 gives music_W2.
		Assert.Equal(Music.music_W2, music.currentMusic);
		Assert.Equal("music_W2", music.currentAudioSource.source.clip.name);
		Assert.Equal(0, selection.volume);
		music.Transition(Music.main_menu, 0.5f);
		// The same AudioSource is taken up again; no new one is made for main_menu.
		Assert.Same(menu, music.currentAudioSource.source);

		music.SetMusicVolume(8);
		Assert.Equal(1, music.currentAudioSource.source.volume);
		ForgetLoadedSave();
		Assert.Equal(8, SavesLoader.data.musicVolume);
	}

	// A2 as scenes join it: StartMusic plays its track and its silent ones, AmbiantSound its sound; the next scene's
	// StartMusic stops the first track (which Transition must have listed).
	[Fact]
	public void StartMusicAndAmbiantSoundStartTheirsAndNextSceneStopsTheOldTrack()
	{
		EngineHost.AddScene("Menu", () =>
		{
			StartMusic start = Add<StartMusic>("music");
			start.musicToPlay = "main_menu";
			start.silentList = new[] { "selection_menu" };
			Add<AmbiantSound>("sphere").sound = "sphere_idle";
		});
		EngineHost.AddScene("Level", () =>
		{
			StartMusic start = Add<StartMusic>("music");
			start.musicToPlay = "music_W1";
			start.toStopList = new[] { "main_menu" };
		});
		EngineHost.LoadScene("Menu");
		EngineHost.Step(60);
		MechMusicManager music = MechMusicManager.Instance;
		AudioSource menu = music.currentAudioSource.source;
		Assert.Equal("main_menu", menu.clip.name);
		Assert.Equal(0.5f, menu.volume, 4);
		// A silent track plays at volume 0, so a later transition to it can fade it in.
		AudioSource silent = music.sources.Single(s => s.music == Music.selection_menu).source;
		Assert.True(silent.isPlaying);
		Assert.Equal(0, silent.volume);
		AudioSource ambiant = GameObject.Find("sphere").GetComponentInChildren<AudioSource>();
		Assert.True(ambiant.isPlaying);
		Assert.Equal("sphere_idle", ambiant.clip.name);

		Application.LoadLevel("Level");
		EngineHost.Step(60);
		// The old track's source is gone once the next scene's StartMusic has stopped it.
		Assert.True(menu == null);
		Assert.DoesNotContain(music.sources, s => s.music == Music.main_menu);
		Assert.Equal(Music.music_W1, music.currentMusic);
	}

	// A3: without Steam, SteamManager logs the failure and asks to quit; it shuts Steam down as the game quits.
	[Fact]
	public void SteamRefusesAndQuitsThenShutsDown()
	{
		EngineHost.BuildScene(() => Add<SteamManager>("STEAM"));
		EngineHost.Step();
		Assert.Contains("SteamAPI Init failed", EngineHost.log);
		Assert.True(EngineHost.quitRequested);
		Assert.False(SteamManager.Instance.Initialized);
		EngineHost.Shutdown();
		Assert.Contains("OnApplicationQuit: STEAM SHUTDOWN", EngineHost.log);
	}

	// A steam_appid.txt beside the game (a run outside Steam) quits before Steam is even asked.
	[Fact]
	public void SteamAppIdFileQuitsBeforeInit()
	{
		// The file is written in the working directory, and finally deletes it so that no other
		// test sees it.
		File.WriteAllText("steam_appid.txt", "268240");
		try
		{
			// Fetching Instance is enough to run the check and quit.
			SteamManager steam = SteamManager.Instance;
			Assert.Contains("STEAM NOT FOUND", EngineHost.log);
			Assert.DoesNotContain("SteamAPI Init failed", EngineHost.log);
			Assert.True(EngineHost.quitRequested);
		}
		finally { File.Delete("steam_appid.txt"); }
	}
}
