/*
 * Builds a build list of three kinds of scene: the "MenuLevels" world map, 26 level scenes from
 * LevelScene.Build, and empty scenes for the main menu and the two world welcomes. The map tests
 * tap inputs with 40 frames after each and return the scene that ends up loaded. The other tests
 * play levels through Play, end them, and check the save, the welcome and banner sequence, the
 * end-level mini TV counters and the music's low-pass filter.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// M8, M9: the world map and the world welcome; the world/level rules they rest on, and the ways back to the map.
public class WorldMapTests : MenuSceneTest
{
	// Build list: 0 "MenuLevels", 1.. the levels (LevelScene) named as the map names them, then the other scenes.
	static string LevelName(int i) { return "level_0" + ((i - 1) / 20 + 1) + "_" + ((i - 1) % 20 + 1).ToString("00") + "_build"; }

	static void BuildList(Action<LevelScene> extra = null)
	{
		EngineHost.SetLayerName(LevelScene.Terrain, "Terrain");
		EngineHost.SetLayerName(LevelScene.Deathly, "Deathly");
		EngineHost.AddScene("MenuLevels", WorldMap);
		// The 26 levels cover world 1 and the first six levels of world 2. extra runs after each
		// build, so a test can add parts to LevelScene.current.
		for (int i = 1; i <= 26; i++) EngineHost.AddScene(LevelName(i), () => { LevelScene.current = LevelScene.Build(); if (extra != null) extra(LevelScene.current); });
		foreach (string scene in new[] { "Menu", "WelcomeW1", "WelcomeW2" }) EngineHost.AddScene(scene, () => { });
	}

	/// <summary>
	/// The 10 steps let the level start before ShowMech is called on the mech.
	/// </summary>
	static LevelScene Play(int level)
	{
		EngineHost.LoadScene(LevelName(level));
		EngineHost.Step(10);
		LevelScene.current.mech.startEffect.ShowMech();
		return LevelScene.current;
	}

	// The "MenuLevels" scene: four worlds of 20 levels (2 apart, the ball's way between them) on a body that WorldNavMenu moves.
	static void WorldMap()
	{
		MainCamera();
		MenuNavInput input = Add<MenuNavInput>("input");
		Transform body = T();
		WorldMenu[] worlds = new WorldMenu[4];
		for (int w = 0; w < 4; w++)
		{
			Transform world = T(), levels = T();
			world.parent = body; world.localPosition = new Vector3(60 * w, 0, 0);
			levels.name = "Levels"; levels.parent = world;
			// Each world's 20 items are named "01" to "20" and sit 2 units apart on x.
			GameObject[] items = Enumerable.Range(1, 20).Select(i => { Transform t = T(); t.name = i.ToString("00"); t.parent = levels; t.localPosition = new Vector3(2 * i, 0, 0); return t.gameObject; }).ToArray();
			world.gameObject.AddComponent<AssignLevelsToWorldMenu>();
			WorldMenu m = worlds[w] = world.gameObject.AddComponent<WorldMenu>();
			m.world = w; m.inputManager = input; m.mechSprite = Sr(); m.mechAnimator = Add<Animator>("mech"); m.ElectrickBall = Sr();
			m.mechAvatar = Many(5, () => new RuntimeAnimatorController()); m.levelSprites = Many(20, Cs); m.levelStars = Many(20, Cs); m.levelTexts = Many(20, Sr);
			// Each level's way leads to the next item. Math.Min makes level 20's way end on
			// itself.
			m.navWayPoints = items.Select((item, i) => new WorldMenu.LevelNavWayPoints { waypoints = new[] { item, items[Math.Min(i + 1, 19)] } }).ToArray();
			m.bestTimePosition = T(); m.bestTimeText = Text(); m.deathCounterText = Text();
		}
		WorldNavMenu nav = Add<WorldNavMenu>("nav");
		nav.inputManager = input; nav.fadeEffect = Fade(); nav.worldMenuBody = body.gameObject; nav.worldsMenu = worlds;
		nav.menuSprites = Add<HideSpriteChilds>("sprites"); nav.menuSprites.sprites = new Renderer[] { Sr() };
		nav.lastButtonWorld = Cs(); nav.nextButtonWorld = Cs(); nav.backButton = Cs(); nav.validButton = Cs(); nav.moveButton = Cs(); nav.outfitButton = Cs();
		nav.backButton.gameObject.AddComponent<ViewportPositioning>();
		nav.pulseOutfit = Add<pulseEffect>("pulse"); nav.pulseOutfit.curve = Curve(); nav.newOutfitSprite = Sr();
	}

	/// <summary>
	/// After the load, one step starts the map, and every input is followed by 40 frames so moves
	/// and fades can finish.
	/// </summary>
	static string Map(params string[] inputs)
	{
		EngineHost.LoadScene("MenuLevels");
		EngineHost.Step();
		foreach (string input in inputs) { Taps(input); EngineHost.Step(40); }
		return Application.loadedLevelName;
	}

	[Fact]
	public void M8_WorldMapGoesOnlyToUnlockedWorldsAndLevelsAndLoadsTheChosenOne()
	{
		BuildList();
		SavesLoader.data.worldArray[1].unlocked = true;
		SavesLoader.data.worldArray[0].levelArray[1].unlocked = true;

		// With only world 2 unlocked beyond world 1, the second E cannot go further. Return then
		// loads WelcomeW2, and E then Q comes back to WelcomeW1. With level 2 unlocked but not
		// level 3, two Right taps stop on level 2.
		Assert.Equal("WelcomeW2", Map("E", "E", "Return"));
		Assert.Equal("WelcomeW1", Map("E", "Q", "Return"));
		Assert.Equal("level_01_02_build", Map("Right", "Right", "Return"));
		Assert.Equal("Menu", Map("Escape"));
	}

	[Fact]
	public void M9_WelcomeActivatesTheFirstLevelAfterItsBoardAndBannersShowOnAWorldsFirstLevelOnly()
	{
		SpritePop board = null;
		SpriteRenderer[] banners = null;
		EngineHost.AddScene("Menu", () => { });
		// Levels 1 and 2 both build the welcome bar and the rescue-fellow banners, hidden at
		// first.
		for (int i = 1; i <= 2; i++)
			EngineHost.AddScene(LevelName(i), () =>
			{
				Transform source = MainCamera().transform;
				welcomeToWorldBar bar = Add<welcomeToWorldBar>("welcomeBar");
				bar.source = source; bar.sprite = new GameObject("bar"); bar.sprites = new[] { Sr() }; bar.moveCurve = Curve(); bar.AnimDuration = 0.2f; bar.showDuration = 2;
				RescueFellowAnim fellow = Add<RescueFellowAnim>("rescueFellow");
				fellow.source = source; fellow.sprite = new GameObject("fellow"); fellow.sprites = new[] { Sr() }; fellow.moveCurve = Curve(); fellow.AnimDuration = 0.2f; fellow.showDuration = 2;
				banners = new[] { bar.sprites[0], fellow.sprites[0] };
				foreach (SpriteRenderer banner in banners) banner.enabled = false;
			});
		EngineHost.AddScene("WelcomeW1", () =>
		{
			LevelScene.WithShaders(MainCamera().gameObject.AddComponent<ShakeEffect>());
			WelcomeWorld welcome = Add<WelcomeWorld>("welcome");
			welcome.fadeEffect = Fade();
			welcome.boardPop = board = Add<SpritePop>("board");
			board.sprite = new GameObject("boardSprite");
			board.source = T();
		});

		EngineHost.LoadScene("WelcomeW1");
		// After 2.5 seconds the board is up and the shake is on, while the welcome scene is still
		// loaded. Two more seconds load level 1.
		EngineHost.Run(2.5f);
		Assert.True(board.sprite.activeSelf && ShakeEffect.shakeEffect.enabled);
		Assert.Equal("WelcomeW1", Application.loadedLevelName);
		EngineHost.Run(2);
		Assert.Equal("level_01_01_build", Application.loadedLevelName);
		EngineHost.Run(0.5f);
		Assert.True(banners.All(banner => banner.enabled));

		// Level 2 is not a world's first level, so its banners stay hidden.
		EngineHost.LoadScene(LevelName(2));
		EngineHost.Run(0.5f);
		Assert.DoesNotContain(banners, banner => banner.enabled);
	}

	[Fact]
	public void FinishingALevelUnlocksTheNextOneOrAfterLevel19TheNextWorldAndTheMapOpensThere()
	{
		BuildList();
		// World 1's level 5, the 25th in the build list, is unlocked so it can be played. Ending
		// level 20, the last of world 1, unlocks world 2. Ending level 25 unlocks level 26.
		SavesLoader.data.worldArray[1].levelArray[4].unlocked = true;
		Play(20).mech.EndLevel();
		Play(25).mech.EndLevel();
		EngineHost.Step();

		ForgetLoadedSave();
		Assert.True(SavesLoader.data.worldArray[1].unlocked);
		Assert.False(SavesLoader.data.worldArray[0].levelArray[20].unlocked);
		// isLevelUnlocked takes a 0-based index across worlds. Index 20 is world 2's first level
		// and index 25 is level_02_06, while index 5 is world 1's sixth level, which is still
		// locked.
		Assert.True(SavesLoader.isLevelUnlocked(20) && SavesLoader.isLevelUnlocked(25));
		Assert.False(SavesLoader.isLevelUnlocked(5));
		// The map opens at the last level played, so one Right reaches level_02_06.
		Assert.Equal("level_02_06_build", Map("Right", "Return"));
	}

	[Fact]
	public void EndLevelHudCountsTheMiniTVsLeftPaddingTheNumberItShows()
	{
		BuildList(level =>
		{
			MiniTVGenerator generator = level.endMenu.miniTVGenerator = Add<MiniTVGenerator>("generator");
			generator.source = T(); generator.tvSprite = new GameObject("tv"); generator.moveSpeed = 20; generator.spread = 0; generator.rotationSpeed = 10;
			ScoreBar bar = level.endMenu.miniTVBar = Add<ScoreBar>("miniTVBar");
			bar.fullBar = Sr(); bar.cursor = Sr(); bar.particleCursor = new ParticleEmitter[0];
			level.endMenu.miniTVTarget = T(); level.endMenu.miniTvCountSpeed = 0.05f;
			level.endMenu.miniTVTarget.position = new Vector3(0, 5, 0);
		});
		LevelScene level = Play(1);
		// Ending the level with 12 mini TVs and running 150 frames must leave the HUD count at "
		// 0/50", padded to two characters. The end menu must read "12/50", and no TV clone may
		// remain.
		level.mech.miniTVCount = 12;
		level.mech.EndLevel();
		EngineHost.Step(150);
		Assert.Equal(" 0/50", level.endMenu.miniTVHUDCount.textSprite.text);
		// The TVs fly up to the counter, which counts each on its arrival.
		Assert.Equal("12/50", level.endMenu.miniTvTextSprite.text);
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "tv(Clone)");
	}

	[Fact]
	public void PauseLevelSelectLeavesTheMusicClearOnTheWorldMap()
	{
		BuildList();
		Play(1);
		// Escape pauses the level and turns the music's low pass on. Up and Return choose level
		// select, and once the map loads, the current source's low-pass filter must be off.
		Tap(KeyCode.Escape);
		Assert.True(MechMusicManager.Instance.lowPass);
		Taps("Up", "Return");
		EngineHost.Step(50);
		Assert.Equal("MenuLevels", Application.loadedLevelName);
		Assert.False(MechMusicManager.Instance.currentAudioSource.lowPassFilter.enabled);
	}
}
