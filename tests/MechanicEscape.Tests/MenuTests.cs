/*
 * MenuSceneTest builds scene parts (sprites with a material, linear curves, fades, texts) and taps
 * keys or arrow directions as one-frame presses. MenuTests uses these to build the boot scenes, or
 * loads MenuScene, then walks through the menus by taps. It checks which menu components are
 * enabled, which scene is loaded and, after ForgetLoadedSave, what SavesLoader.data holds. Some
 * steps change the menu at once, while others need EngineHost.Run to let a transition or fade
 * finish.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// Scene parts as the scenes hold them: blank sprites, linear curves, fades of 0.4 s (as MenuScene's).
public abstract class MenuSceneTest : EngineTest
{
	/// <summary>
	/// Calls make once per item, so each of the n entries is its own object.
	/// </summary>
	protected static T[] Many<T>(int n, Func<T> make) { return Enumerable.Range(0, n).Select(i => make()).ToArray(); }
	protected static AnimationCurve Curve() { return AnimationCurve.Linear(0, 0, 1, 1); }
	protected static Transform T() { return new GameObject("point").transform; }
	protected static Camera MainCamera() { Camera c = Add<Camera>("Main Camera"); c.tag = "MainCamera"; return c; }

	protected static SpriteRenderer Sr()
	{
		SpriteRenderer r = Add<SpriteRenderer>("sprite");
		r.material = new Material(Shader.Find("Sprites/Default"));
		return r;
	}

	/// <summary>
	/// The 10 blank sprites let ChangeSprite take any sprite index from 0 to 9.
	/// </summary>
	protected static ChangeSprite Cs()
	{
		ChangeSprite c = Sr().gameObject.AddComponent<ChangeSprite>();
		c.spriteRenderer = c.GetComponent<SpriteRenderer>();
		c.spriteTab = Many(10, () => new Sprite());
		return c;
	}

	protected static TextMesh Text() { TextMesh t = Add<TextMesh>("text"); t.gameObject.AddComponent<MeshRenderer>(); return t; }

	/// <summary>
	/// Both overlay speeds get the same value, so fading in and fading out run alike.
	/// </summary>
	protected static FadeInOutEffect Fade()
	{
		FadeInOutEffect f = Add<FadeInOutEffect>("fade");
		f.blackScreen = Sr();
		f.overlayFadeInSpeed = f.overlayFadeOutSpeed = 250;
		return f;
	}

	// Taps keys by KeyCode name, or the arrows by "Up", "Down", "Left", "Right" on the keyboard axes.
	protected static void Taps(params string[] inputs)
	{
		foreach (string input in inputs)
		{
			// Up and Down map to the vertical axis, and Left and Right to the horizontal one. Any
			// other name goes to Enum.Parse as a KeyCode name, which throws for a name KeyCode
			// lacks.
			string axis = input == "Up" || input == "Down" ? "Keyboard Vertical" : input == "Left" || input == "Right" ? "Keyboard Horizontal" : null;
			if (axis == null) { Tap((KeyCode)Enum.Parse(typeof(KeyCode), input)); continue; }
			// Up and Right are +1, and Down and Left are -1. As in MenuInputTests, the axis is
			// held for one frame and released for one, so each arrow counts as one press.
			EngineHost.SetAxis(axis, input == "Up" || input == "Right" ? 1 : -1);
			EngineHost.Step();
			EngineHost.SetAxis(axis, 0);
			EngineHost.Step();
		}
	}
}

// M2 to M7: the boot scenes, and the start program's main menu scene (MenuScene).
public class MenuTests : MenuSceneTest
{
	static T M<T>() where T : Object { return Object.FindObjectOfType<T>(); }

	/// <summary>
	/// The single Step lets the menu components start before the first tap.
	/// </summary>
	static void LoadMenu()
	{
		EngineHost.AddScene("Menu", MenuScene.Build);
		EngineHost.LoadScene("Menu");
		EngineHost.Step();
	}

	/// <summary>
	/// "Pub" and "Logo" build their own screens, and any other name builds the movie. All three get
	/// the same fade and the scene they must load next.
	/// </summary>
	static void Intro(string scene, string next)
	{
		FadeInOutEffect fade = Fade();
		if (scene == "Pub")
		{
			pubScreenMenu pub = Add<pubScreenMenu>("pub");
			pub.nextScene = next; pub.fadeEffect = fade; pub.mech = Add<MechAnimTorsalixLogo>("mech");
			pub.mech.eyes = new[] { new GameObject("eye") }; pub.mech.mechSprite = pub.mech.gameObject.AddComponent<Animator>(); pub.mech.speed = 1;
		}
		else if (scene == "Logo")
		{
			LogoDrarivan logo = Add<LogoDrarivan>("logo");
			logo.nextScene = next; logo.fadeEffect = fade;
		}
		else
		{
			MovieScript movie = Add<MovieScript>("movie");
			movie.gameObject.AddComponent<AudioSource>(); movie.gameObject.AddComponent<AudioListener>();
			// The movie lasts 4 seconds, which sits inside the 3 to 6 second window the non-skip
			// cases expect.
			movie.movie = new MovieTexture { duration = 4 }; movie.nextScene = next; movie.fadeEffect = fade;
		}
	}

	[Theory]
	[InlineData("Pub", "Logo", false)]
	[InlineData("Pub", "Logo", true)]
	[InlineData("Logo", "IntroMovieScene", false)]
	[InlineData("Logo", "IntroMovieScene", true)]
	[InlineData("IntroMovieScene", "Menu", false)]
	[InlineData("IntroMovieScene", "Menu", true)]
	public void M2_SplashLogoAndMovieActivateTheirNextSceneAtTheEndOrOnASkipKey(string scene, string next, bool skip)
	{
		// showed is static and outlives scene loads, so it is reset to make every case start
		// alike.
		pubScreenMenu.showed = false;
		EngineHost.AddScene(scene, () => Intro(scene, next));
		EngineHost.AddScene(next, () => { });
		EngineHost.LoadScene(scene);
		if (skip) Taps("Return");
		int frames = 0;
		// The 500-frame cap stops the loop if the next scene never loads.
		while (Application.loadedLevelName != next && frames < 500) { EngineHost.Step(); frames++; }

		// Elapsed time is frames times fixedDeltaTime. A skip must land between 0.2 and 1 second,
		// and a natural end between 3 and 6 seconds.
		Assert.InRange(frames * Time.fixedDeltaTime, skip ? 0.2f : 3, skip ? 1 : 6);
		ForgetLoadedSave();
		// firstLaunch is expected to stay true through the pub and logo screens and to be false
		// once the intro movie has moved on.
		Assert.Equal(scene != "IntroMovieScene", SavesLoader.data.firstLaunch);
	}

	[Fact]
	public void M3_MainMenuSelectionWrapsKonamiSavesOutfit4AndPlayLoadsTheWorldMapAfterTheFade()
	{
		LoadMenu();
		EngineHost.AddScene("MenuLevels", () => { });
		MainMenuManager main = M<MainMenuManager>();
		// Two Up taps from the start position wrap the selection. This is read from which
		// selectionPos transform is the parent of the third selection sprite.
		Taps("Up", "Up");
		Assert.Equal(main.selectionPos[1], main.selectionsSprites[2].transform.parent);

		// Down, Down completes the up-up-down-down opening (the two Up taps above are its start),
		// then Left, Right, Left, Right and Return choose play.
		Taps("Down", "Down", "Left", "Right", "Left", "Right", "Return");
		// The scene has not changed yet, because the load waits for the fade. One second of Run is
		// enough for it to finish.
		Assert.Equal("Menu", Application.loadedLevelName);
		EngineHost.Run(1);
		Assert.Equal("MenuLevels", Application.loadedLevelName);
		ForgetLoadedSave();
		// The completed sequence saves outfit 4.
		Assert.Equal(4, SavesLoader.data.outfit);
	}

	[Fact]
	public void M4_BackOpensTheQuitConfirmWhereNoReturnsToTheMainMenuAndYesQuits()
	{
		LoadMenu();
		Taps("Escape");
		Assert.True(M<QuitConfirmMenu>().enabled && !M<MainMenuManager>().enabled);

		// Right moves to "no", and the return to the main menu needs the second of Run. The quit
		// flag must stay unset.
		Taps("Right", "Return");
		EngineHost.Run(1);
		Assert.True(M<MainMenuManager>().enabled && !M<QuitConfirmMenu>().enabled);
		Assert.False(EngineHost.quitRequested);

		// Escape reopens the confirm with "yes" selected, and Return quits at once, with no Run
		// needed.
		Taps("Escape", "Return");
		Assert.True(EngineHost.quitRequested);
	}

	[Fact]
	public void M5_OptionsOpenSettingsControlsAndCreditsWithTheirMusicAndComeBack()
	{
		LoadMenu();
		Taps("Down", "Return");
		EngineHost.Run(1);
		Assert.True(M<OptionMenuManager>().enabled && !M<MainMenuManager>().enabled);

		// Return on the options menu's first item opens settings, and Return there opens controls.
		// Each switch happens within the tap's own frames.
		Taps("Return");
		Assert.True(M<SettingsMenuManager>().enabled && !M<OptionMenuManager>().enabled);
		Taps("Return");
		Assert.True(M<ControlsMenuManager>().enabled && !M<SettingsMenuManager>().enabled);
		// The first Escape leaves controls and the second leaves settings, so the options menu is
		// enabled again.
		Taps("Escape", "Escape");
		Assert.True(M<OptionMenuManager>().enabled && !M<SettingsMenuManager>().enabled && !M<ControlsMenuManager>().enabled);

		// Credits is the third options item. Opening it switches the music to music_W4, and
		// leaving it switches back to main_menu.
		Taps("Down", "Down", "Return");
		Assert.True(M<CreditsMenuManager>().enabled && !M<OptionMenuManager>().enabled);
		Assert.Equal(MechMusicManager.mechMusic.music_W4, MechMusicManager.Instance.currentMusic);
		Taps("Escape");
		Assert.True(M<OptionMenuManager>().enabled && !M<CreditsMenuManager>().enabled);
		Assert.Equal(MechMusicManager.mechMusic.main_menu, MechMusicManager.Instance.currentMusic);

		// Leaving options for the main menu needs two seconds of Run.
		Taps("Escape");
		EngineHost.Run(2);
		Assert.True(M<MainMenuManager>().enabled && !M<OptionMenuManager>().enabled);
	}

	// A bar asked to extand while its parent is hidden moves once the parent is shown, to its very end.
	[Fact]
	public void ExtandBarUnderAHiddenParentMovesOnceShown()
	{
		// The bar starts 20 units right of its parent and moves along a linear curve. After one
		// second of Run with the parent shown, it must sit exactly at local zero.
		Transform parent = null;
		ExtandBar bar = null;
		EngineHost.BuildScene(() =>
		{
			parent = T();
			bar = Add<ExtandBar>("bar");
			bar.transform.parent = parent;
			bar.transform.localPosition = new Vector3(20, 0, 0);
			bar.moveCurve = Curve();
		});
		parent.gameObject.SetActive(false);
		bar.DoExtand();
		parent.gameObject.SetActive(true);
		EngineHost.Run(1);
		Assert.Equal(Vector3.zero, bar.transform.localPosition);
	}

	[Fact]
	public void M6_AudioBarsChangeAndSaveTheVolumesBetweenNoneAndAllBars()
	{
		LoadMenu();
		// Down and Return open the options menu. Return then opens settings, and its second item
		// opens the audio menu.
		Taps("Down", "Return");
		EngineHost.Run(1);
		Taps("Return", "Down", "Return");
		AudioMenuManager audio = M<AudioMenuManager>();
		Assert.True(audio.enabled);

		// Five steps each way pin both bars at their ends. All music bars light up and save as 8,
		// while no sound bars light up and save as 0.
		Taps("Right", "Right", "Right", "Right", "Right", "Down", "Left", "Left", "Left", "Left", "Left");
		Assert.All(audio.audioBarTab[0].bars, bar => Assert.True(bar.enabled));
		Assert.All(audio.audioBarTab[1].bars, bar => Assert.False(bar.enabled));
		ForgetLoadedSave();
		Assert.Equal(8, SavesLoader.data.musicVolume);
		Assert.Equal(0, SavesLoader.data.soundsVolume);
	}

	[Theory]
	[InlineData(0, 1)]
	[InlineData(50, 2)]
	[InlineData(150, 4)]
	public void M7_BigTVsUnlockOutfitsAndTheChosenOneDressesTheMech(int bigTVs, int unlocked)
	{
		// Gives bigTVs/5 levels five big TVs each, with world i/20 and level i%20. For example,
		// 150 gives 30 levels: all of world 0 and the first 10 of world 1. That case expects 4
		// unlocked outfits, 50 expects 2 and 0 expects 1.
		for (int i = 0; i < bigTVs / 5; i++) SavesLoader.data.worldArray[i / 20].levelArray[i % 20].bigTVSaved = 5;
		LoadMenu();
		Taps("Down", "Return");
		EngineHost.Run(1);
		// The outfit menu is the options menu's second item.
		Taps("Down", "Return");
		OutfitMenu outfits = M<OutfitMenu>();
		Assert.Equal(unlocked, outfits.outfitMechSkin.Count(skin => skin.enabled));

		// After three Right taps and Return, the asserts expect the last unlocked outfit, index
		// unlocked - 1, whether three steps reach that outfit or go past it.
		Taps("Right", "Right", "Right", "Return");
		EngineHost.Run(1);
		Assert.True(M<OptionMenuManager>().enabled && !outfits.enabled);
		ForgetLoadedSave();
		Assert.Equal(unlocked, SavesLoader.data.outfitUnlocked);
		Assert.Equal(unlocked - 1, SavesLoader.data.outfit);

		// A fresh scene with SetOufit reads the saved outfit and must give the mech the animator
		// controller at that index.
		RuntimeAnimatorController[] dresses = Many(5, () => new RuntimeAnimatorController());
		Animator mech = null;
		EngineHost.BuildScene(() =>
		{
			SetOufit set = Add<SetOufit>("mech");
			set.outfits = dresses;
			set.mechAnimator = mech = set.gameObject.AddComponent<Animator>();
		});
		EngineHost.Step();
		Assert.Same(dresses[unlocked - 1], mech.runtimeAnimatorController);
	}
}
