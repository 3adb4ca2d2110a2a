/*
 * Drives the mech through LevelScene's level with set axes, tapped keys and engine steps, and
 * checks running and jumping, pausing, death and respawn, collected TVs, circuits, finishing a
 * level, HUD timers, camera and parallax, scripted and recorded control, phase shifting and
 * cannons. Each test calls Begin, or LevelScene.Load, with an optional callback that adds objects;
 * that callback runs again on every level load, so some callbacks branch on
 * Application.loadedLevel. The properties read LevelScene.current on each access, so after a scene
 * change they refer to the newly built mech. Before reading saved values, tests call
 * ForgetLoadedSave, so the values checked cannot come from the copy already held in memory.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;
using LevelSave = zenmevik.p.k;

// P1..P13: the mech in a level (LevelScene), and the rules they rest on.
public class LevelTests : EngineTest
{
	LevelScene level { get { return LevelScene.current; } }
	MechController mech { get { return level.mech; } }
	Vector3 velocity { get { return level.body.velocity; } }
	/// <summary>
	/// Entry 0 of world 0 in the save, the entry for level_01_01; it is read through
	/// SavesLoader.data on each access.
	/// </summary>
	LevelSave save { get { return SavesLoader.data.worldArray[0].levelArray[0]; } }

	// Loads the level, steps past Steam's refusal and shows the mech as the start effect's clip does.
	void Begin(System.Action<LevelScene> extra = null)
	{
		LevelScene.Load(extra);
		// Five steps pass before ShowMech; until ShowMech runs, the start effect keeps the mech
		// hidden and in place (see P8).
		EngineHost.Step(5);
		mech.startEffect.ShowMech();
	}

	/// <summary>
	/// A collectible at (x, 1) with a trigger sphere; in these tests a TV with 5 points and follow
	/// set counts as a big TV, and one with 1 point as a mini TV.
	/// </summary>
	static miniTVBehaviour Tv(float x, int points, bool follow)
	{
		miniTVBehaviour tv = LevelScene.Make<miniTVBehaviour>("TV", null, x, 1);
		tv.points = points;
		tv.follow = follow;
		tv.sprite = tv.gameObject.AddComponent<SpriteRenderer>();
		tv.tvAnimator = tv.gameObject.AddComponent<Animator>();
		tv.tvCollider = tv.gameObject.AddComponent<SphereCollider>();
		tv.tvCollider.isTrigger = true;
		tv.particle = tv.gameObject.AddComponent<ParticleEmitter>();
		tv.collectScript = LevelScene.Make<MiniTVCollect>("Collect", tv.transform);
		// The collect script starts disabled.
		tv.collectScript.enabled = false;
		tv.collectScript.spriteR = tv.collectScript.gameObject.AddComponent<SpriteRenderer>();
		tv.collectScript.collectAnimator = tv.collectScript.gameObject.AddComponent<Animator>();
		tv.collectScript.miniTV = tv.transform;
		return tv;
	}

	/// <summary>
	/// Sets the axis and steps the given number of frames; the value stays set afterwards, so later
	/// steps still see it until another Hold or SetAxis, and frames 0 only sets the axis.
	/// </summary>
	static void Hold(string axis, float value, int frames)
	{
		EngineHost.SetAxis(axis, value);
		EngineHost.Step(frames);
	}

	[Fact]
	public void P1_AxesRunFlipJumpDoubleJumpAndWallJump()
	{
		Begin();
		Hold("Keyboard Horizontal", -1, 10);
		Assert.True(mech.transform.position.x < -1);
		Assert.True(level.sprite.transform.localScale.x < 0);
		Assert.Equal(0, mech.transform.position.y, 2);
		Assert.Equal(1, mech.footCollider.collisions);

		// Two frames of up give an upward speed above 40; after five frames released, pressing
		// again in the air adds more than 10 and marks the double jump.
		Hold("Keyboard Vertical", 1, 2);
		Assert.True(velocity.y > 40);
		Hold("Keyboard Vertical", 0, 5);
		float before = velocity.y;
		Hold("Keyboard Vertical", 1, 2);
		Assert.True(velocity.y > before + 10);
		Assert.Equal(JumpController.JumpPhase.DoubleJumped, mech.jumpController.jumpPhase);

		Hold("Keyboard Vertical", 0, 1);
		// 150 frames to the right bring the root to x 5.5, which puts the right sensor (0.45..0.65
		// from the root) across the wall's face at x 6.
		Hold("Keyboard Horizontal", 1, 150);
		Assert.Equal(5.5f, mech.transform.position.x, 1);
		// A jump and release against the wall leave the wall state; jumping from there pushes the
		// mech left and up and turns it away from the wall.
		Hold("Keyboard Vertical", 1, 3);
		Hold("Keyboard Vertical", 0, 3);
		Assert.Equal(MoveController.State.wall, mech.moveController.mechState);
		Hold("Keyboard Vertical", 1, 2);
		Assert.True(velocity.x < 0 && velocity.y > 50);
		Assert.False(mech.moveController.isRight);
	}

	[Fact]
	public void P2_EscapePausesResumeRetryAndLevelSelect()
	{
		Begin();
		Hold("Keyboard Horizontal", 1, 10);
		Tap(KeyCode.Escape);
		Assert.True(mech.pause && level.pauseMenu.enabled);
		Assert.Equal(Vector3.zero, velocity);
		Assert.False(level.body.useGravity);
		Assert.Equal(0, level.sprite.speed);
		float x = mech.transform.position.x;
		EngineHost.Step(10);
		Assert.Equal(x, mech.transform.position.x);

		// Return on the first pause entry resumes; the run speed of 10 comes back at once because
		// the horizontal axis is still held at 1 from the earlier Hold.
		Tap(KeyCode.Return);
		Assert.False(mech.pause || level.pauseMenu.enabled);
		Assert.Equal(10, velocity.x);
		Assert.True(level.body.useGravity);
		Assert.Equal(1, level.sprite.speed);

		Tap(KeyCode.Escape);
		// One step down selects the second entry, which kills the mech and closes the pause.
		Hold("Keyboard Vertical", -1, 1);
		Hold("Keyboard Vertical", 0, 1);
		Tap(KeyCode.Return);
		Assert.True(mech.dead);
		Assert.False(mech.pause);

		// Respawn is called directly; 30 steps let the mech come back before two steps down reach
		// the third entry, which loads MenuLevels.
		mech.GetComponentInChildren<RespawnMech>().Respawn();
		EngineHost.Step(30);
		Assert.False(mech.dead);
		Tap(KeyCode.Escape);
		for (int i = 0; i < 2; i++)
		{
			Hold("Keyboard Vertical", -1, 1);
			Hold("Keyboard Vertical", 0, 1);
		}
		Tap(KeyCode.Return);
		Assert.Equal("MenuLevels", Application.loadedLevelName);
	}

	[Fact]
	public void P3_DeathlyLayerKillsRespawnResetsAndSavesTheDeathCount()
	{
		miniTVBehaviour tv = null;
		// The spikes are a 1x1 trigger on the Deathly layer at x 4, past the TV at x 2, so 40
		// frames of running right take the big TV and then kill the mech.
		Begin(l => { tv = Tv(2, 5, true); LevelScene.Block("Spikes", LevelScene.Deathly, 4, 0.5f, 1, 1, true); });
		Hold("Keyboard Horizontal", 1, 40);
		Assert.True(mech.dead);
		Assert.Equal(1, mech.bigTVCount);
		Assert.Contains("Death", level.sprite.triggers);

		// The axis is cleared before respawning, so the mech stays at the origin for the position
		// check.
		EngineHost.SetAxis("Keyboard Horizontal", 0);
		mech.GetComponentInChildren<RespawnMech>().Respawn();
		EngineHost.Step(15);
		Assert.False(mech.dead);
		Assert.Equal(Vector3.zero, mech.transform.position);
		Assert.Equal(new Vector3(2, 1, 0), tv.transform.position);
		Assert.True(tv.tvCollider.enabled);
		// The big TV taken before dying is dropped while the death is kept, both on the HUD and in
		// the save.
		Assert.Equal(0, mech.bigTVCount);
		Assert.Equal("1", mech.deathTextCounter.text);
		// Clearing the cached save here means the death count checked cannot come from the copy
		// held in memory.
		ForgetLoadedSave();
		Assert.Equal(1, save.deathCount);

		// Back on the floor it died on, it is grounded with no jump; the black screen then fades out at overlayFadeOutSpeed
		// (5: in 20 frames, not in 10).
		EngineHost.Step(12);
		Assert.True(mech.isGrounded());
		Assert.Equal(MoveController.State.idle, mech.moveController.mechState);
		Assert.True(mech.blackScreen.enabled);
		EngineHost.SetAxis("Keyboard Horizontal", 1);
		EngineHost.Step(10);
		Assert.False(mech.blackScreen.enabled);
	}

	[Fact]
	public void P4_MiniAndBigTVsAreCountedOnTheHUD()
	{
		HUDPlacement place = null;
		Begin(l =>
		{
			Tv(2, 1, false);
			Tv(3, 5, true);
			// The HUDPlacement label under the camera shows 1-1 for level_01_01.
			place = LevelScene.Make<HUDPlacement>("HUDPlacement", l.camera.transform);
			place.levelCurrent = LevelScene.Make<TextMesh>("Level", place.transform);
		});
		Assert.Equal("1-1", place.levelCurrent.text);
		Assert.Equal("00/50", mech.miniTVScoreCount.textSprite.text);
		// 30 frames right and then 60 idle carry the mech past both TVs at x 2 and x 3 and leave
		// time for the counts to update.
		Hold("Keyboard Horizontal", 1, 30);
		Hold("Keyboard Horizontal", 0, 60);
		Assert.Equal(1, mech.miniTVCount);
		Assert.Equal(1, mech.bigTVCount);
		Assert.Equal("01/50", mech.miniTVScoreCount.textSprite.text);
		Assert.Equal("1/5", mech.bigTVScoreCount.textSprite.text);
	}

	[Fact]
	public void P5_CircuitCarriesTheMechThroughItsWayPointsToTheExit()
	{
		Begin(l =>
		{
			// Entry trigger at (2, 1), way points at (2, 12) and (10, 12), and exit at (10, 1).
			CircuitElectrick circuit = LevelScene.Make<CircuitElectrick>("Circuit");
			circuit.enter = LevelScene.Make<CircuitEnter>("Enter", circuit.transform, 2, 1).gameObject;
			circuit.enter.AddComponent<BoxCollider>().isTrigger = true;
			circuit.wayPointTab = new[] { LevelScene.Make<CircuitElectrickWayPoint>("WayPoint", circuit.transform, 2, 12).gameObject,
				LevelScene.Make<CircuitElectrickWayPoint>("WayPoint", circuit.transform, 10, 12).gameObject };
			circuit.exit = LevelScene.Make<Transform>("Exit", circuit.transform, 10, 1).gameObject;
		});
		Hold("Keyboard Horizontal", 1, 15);
		Assert.True(mech.inCircuit);
		Assert.False(mech.bodyCollider.enabled);
		// With 0 frames, Hold only clears the axis.
		Hold("Keyboard Horizontal", 0, 0);
		int passed = 0;
		// passed counts way points reached in order: the next target is (2 + 8 * passed, 12), i.e.
		// (2, 12) and then (10, 12); the loop stops when the mech leaves the circuit or after 200
		// steps.
		for (int i = 0; i < 200 && mech.inCircuit; i++)
		{
			EngineHost.Step();
			if (Vector3.Distance(mech.transform.position, new Vector3(2 + 8 * passed, 12, 0)) < 0.1f) passed++;
		}
		Assert.Equal(2, passed);
		Assert.False(mech.inCircuit);
		Assert.True(mech.bodyCollider.enabled);
		// The root ends at x 10 on the floor top, one unit below the exit point.
		Assert.Equal(new Vector3(10, 0, 0), mech.transform.position);
	}

	// Runs into the exit, plays the win clip's events and waits for the end-level menu's choices.
	void Finish()
	{
		Hold("Keyboard Horizontal", 1, 30);
		Hold("Keyboard Horizontal", 0, 1);
		// The win clip's two events are called by hand with 20 frames between them; the last 100
		// frames let the end menu bring up its choices.
		mech.GetComponentInChildren<WinMech>().WinBeginAnim();
		EngineHost.Step(20);
		mech.GetComponentInChildren<WinMech>().WinEndAnim();
		EngineHost.Step(100);
	}

	[Fact]
	public void P6_ExitWinsSavesBestTimeUnlocksNextAndTheMenuLoadsScenes()
	{
		// Set before loading: a best time of 100 that this run must beat, and 3 big TVs, more than
		// this run's 1, which the save keeps.
		save.bestTime = 100;
		save.bigTVSaved = 3;
		Transform exit = null;
		Begin(l =>
		{
			Tv(2, 1, false);
			Tv(3, 5, true);
			EndLevel end = LevelScene.Make<EndLevel>("End", null, 5, 1);
			end.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			// outExit is the point the mech is parented to and moved onto when it wins.
			exit = end.outExit = LevelScene.Make<Transform>("Exit", null, 5.5f, 0);
		});
		Finish();
		Assert.Equal(exit, mech.transform.parent);
		Assert.Equal(exit.position, mech.transform.position);
		Assert.True(level.endMenu.gameObject.activeSelf);
		Assert.Equal("1/5", level.endMenu.bigTvTextSprite.text);
		Assert.Equal(" 1/50", level.endMenu.miniTvTextSprite.text);
		Assert.True(level.endMenu.selectionsTextSprites[0].spriteRenderer.enabled);
		ForgetLoadedSave();
		Assert.InRange(save.bestTime, 0.3f, 2);
		Assert.Equal(3, save.bigTVSaved);
		Assert.Equal(1, save.miniTVSaved);
		Assert.True(SavesLoader.data.worldArray[0].levelArray[1].unlocked);

		// The first entry loads level_01_02; on the second finish, one step down and Return loads
		// build index 2 again, and on the third, one step up selects the entry that goes back to
		// MenuLevels.
		Tap(KeyCode.Return);
		Assert.Equal("level_01_02", Application.loadedLevelName);
		mech.startEffect.ShowMech();
		Finish();
		Hold("Keyboard Vertical", -1, 1);
		Hold("Keyboard Vertical", 0, 1);
		Tap(KeyCode.Return);
		Assert.Equal(2, Application.loadedLevel);
		mech.startEffect.ShowMech();
		Finish();
		Hold("Keyboard Vertical", 1, 1);
		Hold("Keyboard Vertical", 0, 1);
		Tap(KeyCode.Return);
		Assert.Equal("MenuLevels", Application.loadedLevelName);
	}

	[Fact]
	public void P7_TimerAndDeathCounterHUD()
	{
		// A death count of 4 put in the save before loading appears on the HUD at the start.
		save.deathCount = 4;
		Begin();
		Assert.Equal("4", mech.deathTextCounter.text);
		EngineHost.Step(72);
		Assert.StartsWith("00:01:5", mech.currentTimerText.text);
		Assert.Equal(mech.currentTimerText.text, mech.bestTimerText.text);
		Assert.True(mech.deathCounterExtand.isExtand);
		EngineHost.Step(150);
		Assert.True(mech.deathCounterExtand.transform.localPosition.y > 4);
	}

	[Fact]
	public void P8_StartEffectHidesTheMechUntilShowMech()
	{
		// Loaded without Begin, so ShowMech has not run: ten frames of input leave the mech hidden
		// at x 0 while the start effect plays at the sprite's place, detached from the mech.
		LevelScene.Load();
		Hold("Keyboard Horizontal", 1, 10);
		mechStartEffect effect = mech.startEffect;
		Assert.False(level.sprite.renderer.enabled);
		Assert.Equal(0, mech.transform.position.x);
		Assert.Null(effect.effectHolder.parent);
		Assert.Equal(level.sprite.transform.position, effect.effectHolder.position);
		Assert.Contains("StartEffect", effect.effectAnimator.triggers);

		effect.ShowMech();
		EngineHost.Step(10);
		Assert.True(level.sprite.renderer.enabled);
		Assert.True(mech.transform.position.x > 1);
	}

	[Fact]
	public void P9_CameraFollowsTheMechAndParallaxPlanesMoveWithIt()
	{
		Transform plane = null;
		Parallax2 far = null;
		Begin(l =>
		{
			LockAspect aspect = l.camera.gameObject.AddComponent<LockAspect>();
			// Aspect limits of 1.25..1.5; the camera's aspect is then expected at the upper bound,
			// 1.5.
			aspect.aspectMin = 1.25f;
			aspect.aspectMax = 1.5f;
			Parallax near = LevelScene.Make<Parallax>("Parallax");
			plane = LevelScene.Make<Transform>("Plane", near.transform);
			near.planTab = new[] { plane.gameObject };
			near.planAnchorTab = new[] { LevelScene.Make<Transform>("Anchor", plane).gameObject };
			// A speed of 0.5 puts the plane's local x at minus half the camera's x, e.g. camera x
			// 6 gives plane x -3; Parallax2's offset follows the full negated camera x.
			near.speeds = new[] { 0.5f };
			// As a scene made in the editor holds them: the MeshFilter, then the script that uses it.
			far = LevelScene.Make<MeshFilter>("Parallax2").gameObject.AddComponent<Parallax2>();
			far.gameObject.AddComponent<MeshRenderer>();
			far.parallaxMat = new Material(Shader.Find("Parallax"));
		});
		// 25 frames right and then 100 idle let the camera settle between x 4 and the mech.
		Hold("Keyboard Horizontal", 1, 25);
		Hold("Keyboard Horizontal", 0, 100);
		Transform cam = level.camera.transform;
		Assert.InRange(cam.position.x, 4, mech.transform.position.x);
		Assert.Equal(1.5f, level.camera.aspect);
		Assert.Equal(-cam.position.x * 0.5f, plane.localPosition.x, 1);
		Assert.Equal(-cam.position.x, far.parallaxMat.GetVector("_offSet").x, 1);
		Assert.Equal(cam, far.transform.parent);

		// Leaving the level destroys the background, whose OnDestroy still finds its MeshFilter.
		Application.LoadLevel("MenuLevels");
		EngineHost.Step();
		Assert.Equal("MenuLevels", Application.loadedLevelName);
		// == null goes through Unity's destroyed-object check, since the C# reference itself is
		// still set.
		Assert.True(far == null);
	}

	/// <summary>
	/// One scripted step: a horizontal axis value held for the given duration.
	/// </summary>
	static AutoController.mechanicAction Act(float h, float duration)
	{
		return new AutoController.mechanicAction { horizontalAxis = h, duration = duration };
	}

	[Fact]
	public void P10_AutoControllerDrivesTheMechAndBlackScreensFadeAndLoad()
	{
		BlackScreenTransitionWorld world = null;
		TVEndTransitionBehaviour tv = null;
		Begin(l =>
		{
			// The callback runs on every level load: build index 2 gets only an end trigger that
			// fades in and loads MenuLevels, while level 1 gets the scripted run.
			if (Application.loadedLevel == 2)
			{
				BlackScreenEndTransition end = LevelScene.Block("End", 0, 2, 1, 1, 2, true).gameObject.AddComponent<BlackScreenEndTransition>();
				end.blackScreen = LevelScene.Make<SpriteRenderer>("EndBlack");
				end.sceneToLoad = "MenuLevels";
				end.fadeInSpeed = 500;
				return;
			}
			AutoController auto = LevelScene.Make<AutoController>("Auto");
			auto.mech = l.mech;
			auto.blackScreen = LevelScene.Make<SpriteRenderer>("AutoBlack");
			// Right for 0.5, then no input for 0.2, and then level_01_02 is loaded.
			auto.actionTab = new[] { Act(1, 0.5f), Act(0, 0.2f) };
			auto.sceneToLoad = "level_01_02";
			// A world-change trigger at x 3 on the mech's path: passing it fades in, turns
			// parallax1 off and parallax2 on, switches to the world 2 music and fades out again.
			world = LevelScene.Block("World", 0, 3, 1, 1, 2, true).gameObject.AddComponent<BlackScreenTransitionWorld>();
			world.blackScreen = LevelScene.Make<SpriteRenderer>("WorldBlack");
			world.fadeInSpeed = world.fadeOutSpeed = 500;
			world.worldMusic2 = MechMusicManager.mechMusic.music_W2;
			world.parallax1 = new GameObject("Parallax1");
			world.parallax2 = new GameObject("Parallax2");
			world.parallax2.SetActive(false);
			// A TV at x -2 with one point to reach at x -1; it is expected to be destroyed by step
			// 100.
			tv = LevelScene.Make<TVEndTransitionBehaviour>("TV", null, -2, 1);
			tv.animator = tv.gameObject.AddComponent<Animator>();
			tv.points = new[] { new TVEndTransitionBehaviour.pointToReach { t = LevelScene.Make<Transform>("Point", null, -1, 1), randomNess = 0 } };
		});
		EngineHost.Step(20);
		Assert.True(mech.transform.position.x > 3);
		Assert.True(world.blackScreen.enabled);
		EngineHost.Step(80);
		Assert.False(world.parallax1.activeSelf);
		Assert.True(world.parallax2.activeSelf);
		Assert.False(world.blackScreen.enabled);
		Assert.Equal(MechMusicManager.mechMusic.music_W2, MechMusicManager.Instance.currentMusic);
		Assert.True(tv == null);
		// Still in build index 1 after 100 steps; 40 more let the scripted load of level_01_02
		// complete.
		Assert.Equal(1, Application.loadedLevel);
		EngineHost.Step(40);
		Assert.Equal("level_01_02", Application.loadedLevelName);

		mech.startEffect.ShowMech();
		Hold("Keyboard Horizontal", 1, 30);
		// In level_01_02, 30 frames of running right reach the end trigger at x 2, which with
		// fadeInSpeed 500 loads the menu within that time.
		Assert.Equal("MenuLevels", Application.loadedLevelName);
	}

	// Recorded where numbers take a decimal comma, replayed where they take the Arabic decimal mark.
	[Fact]
	public void P11_RecordThenReplayReproducesThePositions()
	{
		// The save is loaded while the working directory is still the test's base folder.
		Assert.NotNull(SavesLoader.data);
		string folder = Directory.GetCurrentDirectory();
		// The record file path is relative (Assets/RecordData.txt), so an Assets folder inside the
		// save folder, made the working directory, holds it; the finally block restores both the
		// directory and the culture.
		Directory.CreateDirectory(Path.Combine(saveFolder, "Assets"));
		Directory.SetCurrentDirectory(saveFolder);
		CultureInfo culture = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone(), arabic = (CultureInfo)comma.Clone();
		// Both cultures differ from the invariant one only in their decimal and group marks, so
		// numbers written under one and read under the other must survive the change.
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		arabic.NumberFormat.NumberDecimalSeparator = "\u066B";
		arabic.NumberFormat.NumberGroupSeparator = "\u066C";
		CultureInfo.CurrentCulture = comma;
		try
		{
			Begin(l =>
			{
				ControlRecorder recorder = LevelScene.Make<ControlRecorder>("Recorder");
				recorder.mech = l.mech;
				// The recorder records on level 1; on level 2 it replays, reading the file the
				// recording wrote.
				recorder.recordMode = Application.loadedLevel == 1;
				if (!recorder.recordMode)
					recorder.moves = new TextAsset { text = File.ReadAllText("Assets/RecordData.txt") };
			});
			List<Vector3> path = new List<Vector3>();
			EngineHost.SetAxis("Keyboard Horizontal", 1);
			for (int i = 0; i < 30; i++)
			{
				// i / 10 % 2 gives vertical 0 for steps 0-9, 1 for 10-19 and 0 for 20-29: one held
				// jump in the middle of the run.
				EngineHost.SetAxis("Keyboard Vertical", i / 10 % 2);
				EngineHost.Step();
				path.Add(mech.transform.position);
			}
			EngineHost.SetAxis("Keyboard Horizontal", 0);
			EngineHost.SetAxis("Keyboard Vertical", 0);
			CultureInfo.CurrentCulture = arabic;
			EngineHost.LoadScene("level_01_02");
			List<Vector3> replay = new List<Vector3>();
			// 80 replay steps against 30 recorded; path[15] must appear somewhere in the replay,
			// and the last positions must be equal.
			for (int i = 0; i < 80; i++)
			{
				EngineHost.Step();
				replay.Add(mech.transform.position);
			}
			Assert.True(path[29].y > 1);
			Assert.Contains(path[15], replay);
			Assert.Equal(path[29], replay[79]);
		}
		finally { Directory.SetCurrentDirectory(folder); CultureInfo.CurrentCulture = culture; }
	}

	[Fact]
	public void P12_PhaseShiftLastsItsDurationThenEndsThenCoolsDown()
	{
		PhaseShift phase = null;
		int ends = 0;
		Begin(l =>
		{
			phase = l.mech.gameObject.AddComponent<PhaseShift>();
			phase.debugDisplay = LevelScene.Make<Transform>("PhaseFX", l.mech.transform).gameObject;
			phase.phaseDuration = 0.5f;
			phase.cooldownDuration = 1;
			// ends counts each phase that finishes.
			phase.OnPhaseEnd += () => ends++;
		});
		// Right after loading, ActivePhase is refused; after 50 steps it is accepted, and 20 steps
		// later the phase is still running.
		phase.ActivePhase();
		Assert.False(phase.phaseActive);
		EngineHost.Step(50);
		phase.ActivePhase();
		EngineHost.Step(20);
		Assert.True(phase.phaseActive && phase.debugDisplay.activeSelf);
		Assert.Equal(0.6f, phase.getRemainingTime(), 3);
		EngineHost.Step(10);
		Assert.False(phase.phaseActive || phase.debugDisplay.activeSelf);
		Assert.Equal(1, ends);
		// During the cooldown after the end, ActivePhase is refused; 25 steps later the remaining
		// time is 0 and a new phase starts.
		phase.ActivePhase();
		Assert.False(phase.phaseActive);
		EngineHost.Step(25);
		Assert.Equal(0, phase.getRemainingTime());
		phase.ActivePhase();
		Assert.True(phase.phaseActive);
	}

	[Fact]
	public void P13_CannonMovesOutAndBack()
	{
		CannonBehaviour cannon = null;
		Begin(l =>
		{
			// The cannon is a child of a base at (3, 2), so its local x measures how far it has
			// moved out.
			cannon = LevelScene.Make<CannonBehaviour>("Cannon", LevelScene.Make<Transform>("CannonBase", null, 3, 2));
			cannon.outDistance = 2;
			cannon.speed = 5;
		});
		// HideCanon leaves the cannon where it stopped mid-move, while HideCanonAnim brings it
		// back to the base's x of 3; a full ShowCanon reaches x 5 = 3 + outDistance 2.
		cannon.ShowCanon();
		EngineHost.Step(10);
		float x = cannon.transform.localPosition.x;
		Assert.InRange(x, 0.5f, 1.9f);
		cannon.HideCanon();
		EngineHost.Step(10);
		Assert.Equal(x, cannon.transform.localPosition.x);
		cannon.ShowCanon();
		EngineHost.Step(100);
		Assert.Equal(5, cannon.transform.position.x, 2);
		cannon.HideCanonAnim();
		EngineHost.Step(100);
		Assert.Equal(3, cannon.transform.position.x, 2);
	}

	/// <summary>
	/// Sets position and velocity, lets four steps pass so the sensors can update at the new place,
	/// then sets velocity again because those steps changed it.
	/// </summary>
	void Teleport(float x, float y, float vx, float vy)
	{
		mech.transform.position = new Vector3(x, y, 0);
		level.body.velocity = new Vector3(vx, vy, 0);
		EngineHost.Step(4);
		level.body.velocity = new Vector3(vx, vy, 0);
	}

	[Fact]
	public void UpdateStateChoosesRunSlipIdleWallFallOrJump()
	{
		Begin();
		MoveController move = mech.moveController;
		// UpdateState(h, v) is called with raw axis values: left input runs and faces left; with
		// no input a speed of 5 slips and faces the way it moves, unless on a treadmill; a speed
		// of 0.1 counts as idle.
		mech.UpdateState(-1, 0);
		Assert.Equal(MoveController.State.run, move.mechState);
		Assert.False(move.isRight);
		level.body.velocity = new Vector3(5, 0, 0);
		mech.UpdateState(0, 0);
		Assert.Equal(MoveController.State.slip, move.mechState);
		Assert.True(move.isRight);
		mech.onTreadMill = true;
		mech.UpdateState(0, 0);
		Assert.Equal(MoveController.State.idle, move.mechState);
		mech.onTreadMill = false;
		level.body.velocity = new Vector3(0.1f, 0, 0);
		mech.UpdateState(0, 0);
		Assert.Equal(MoveController.State.idle, move.mechState);

		// At x 5.5 the right sensor (5.95..6.15) overlaps the wall at x 6..7, giving the wall
		// state facing right; at x 7.5 the left sensor (6.85..7.05) overlaps it from the other
		// side; at x -5 nothing is near, so the mech falls.
		Teleport(5.5f, 5, 0, -1);
		mech.UpdateState(0, 0);
		Assert.Equal(MoveController.State.wall, move.mechState);
		Assert.True(move.isRight && mech.jumpController.wallIsRight);
		Teleport(7.5f, 5, 0, -1);
		move.mechState = MoveController.State.fall;
		mech.UpdateState(0, 0);
		Assert.Equal(MoveController.State.wall, move.mechState);
		Assert.False(move.isRight || mech.jumpController.wallIsRight);
		Teleport(-5, 5, 0, -1);
		mech.UpdateState(0, 0);
		Assert.Equal(MoveController.State.fall, move.mechState);
		level.body.velocity = new Vector3(0, 1, 0);
		mech.UpdateState(1, 0);
		Assert.Equal(MoveController.State.jump, move.mechState);
		Assert.True(move.isRight);

		// Once killed, input changes neither state nor facing: h -1 leaves it idle and facing
		// right.
		mech.Kill();
		mech.UpdateState(-1, 0);
		Assert.Equal(MoveController.State.idle, move.mechState);
		Assert.True(move.isRight);
	}

	[Fact]
	public void MoveControllerClampsRunAndFallSpeeds()
	{
		Begin();
		// One physics step of gravity; each measured fall speed is its clamp plus this step.
		float gravityStep = MechController.gravity.y * Time.fixedDeltaTime;
		Hold("Keyboard Horizontal", -1, 20);
		// The run speed is 10; moveSpeedOffset 3 shifts it by +3 in both directions (-10 + 3 = -7,
		// 10 + 3 = 13), while moveSpeedOffsetAbs 4 reduces its size (10 - 4 = 6).
		Assert.Equal(-10, velocity.x, 3);
		mech.moveController.moveSpeedOffset = 3;
		Hold("Keyboard Horizontal", -1, 5);
		Assert.Equal(-7, velocity.x, 3);
		Hold("Keyboard Horizontal", 1, 20);
		Assert.Equal(13, velocity.x, 3);
		mech.moveController.moveSpeedOffset = 0;
		mech.moveController.moveSpeedOffsetAbs = 4;
		Hold("Keyboard Horizontal", 1, 5);
		Assert.Equal(6, velocity.x, 3);

		Hold("Keyboard Horizontal", 0, 1);
		// Dropped from y 40 with no input, the mech reaches a fall speed of -10 within 100 steps;
		// holding down raises it to -15.
		Teleport(-10, 40, 0, 0);
		EngineHost.Step(100);
		Assert.Equal(-10 + gravityStep, velocity.y, 3);
		Hold("Keyboard Vertical", -1, 30);
		Assert.Equal(-15 + gravityStep, velocity.y, 3);
	}

	[Fact]
	public void FootSensorKeepsGroundForItsGraceFramesAndCountsEachContact()
	{
		// The plate spans x -5..-3 with its top at y 0, level with the floor, so walking left
		// across it puts the feet on both colliders at once.
		Begin(l => LevelScene.Block("Plate", LevelScene.Terrain, -4, -0.25f, 2, 0.5f));
		int most = 0;
		EngineHost.SetAxis("Keyboard Horizontal", -1);
		for (int i = 0; i < 40; i++)
		{
			EngineHost.Step();
			Assert.True(mech.isGrounded());
			most = Mathf.Max(most, mech.footCollider.collisions);
		}
		// most reaches 2 while the feet touch the floor and the plate together, and after 40 steps
		// only the floor remains.
		Assert.Equal(2, most);
		Assert.Equal(1, mech.footCollider.collisions);

		EngineHost.SetAxis("Keyboard Horizontal", 0);
		// Moved into the air at (-10, 5): the contact count falls to 0 within 2 steps, the mech
		// still counts as grounded one step later, and no longer the step after.
		mech.transform.position = new Vector3(-10, 5, 0);
		EngineHost.Step(2);
		Assert.Equal(0, mech.footCollider.collisions);
		EngineHost.Step();
		Assert.True(mech.isGrounded());
		Assert.False(mech.leftCollider.isCollision());
		EngineHost.Step();
		Assert.False(mech.isGrounded());
	}

	[Fact]
	public void DoubleJumpIsRefusedRightBeforeAWallOnTheRaycastLayers()
	{
		Begin();
		JumpController jump = mech.jumpController;
		// Run once with the ray mask on Terrain and once on Deathly: at (4, 4) moving right at 10,
		// the Terrain wall lies close ahead, so the double jump is spent without lift only when
		// the ray can see that wall.
		foreach (int layers in new[] { 1 << LevelScene.Terrain, 1 << LevelScene.Deathly })
		{
			jump.rayCastWallLayers = layers;
			Teleport(4, 4, 10, 2);
			jump.jumpPhase = JumpController.JumpPhase.ReadyDouble;
			Hold("Keyboard Vertical", 1, 2);
			Hold("Keyboard Vertical", 0, 1);
			Assert.Equal(JumpController.JumpPhase.DoubleJumped, jump.jumpPhase);
			Assert.Equal(layers != 1 << LevelScene.Terrain, velocity.y > 30);
		}
	}
}
