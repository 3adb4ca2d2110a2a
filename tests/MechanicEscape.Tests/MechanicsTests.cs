/*
 * Exercises the level mechanics end to end: each test calls Play to load a LevelScene, builds its
 * own objects inside the load callback, then moves the mech with Put or input axes and advances
 * time with Wait or EngineHost.Step before asserting on parents, gravity, velocities, colliders,
 * animators and sounds. The level field is shared by every helper and is only set by Play, so Play
 * must come first in each test. The one exception is X17, which uses EngineHost.BuildScene and
 * never touches the mech. DieAndRespawn is the common path for checking what each mechanic resets
 * when the mech dies.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// X1..X17: the level mechanics on the mech (LevelScene), and the rules they rest on.
// The stand-in has no layer collision matrix: the mech's sensors count every trigger, so the triggers here are
// placed where the sensors that matter do not reach them.
public class MechanicsTests : EngineTest
{
	/// <summary>
	/// Only Play assigns this, so mech, Put, Wait-based checks and DieAndRespawn all need Play to
	/// have run in the same test.
	/// </summary>
	LevelScene level;
	/// <summary>
	/// Read through level on every access, so it always refers to the mech of the most recently
	/// loaded level.
	/// </summary>
	MechController mech { get { return level.mech; } }

	/// <summary>
	/// The extra callback receives the scene while LevelScene.Load builds it, so the test's objects
	/// exist before the ten start-up steps run; ShowMech then makes the mech visible.
	/// </summary>
	void Play(Action<LevelScene> extra)
	{
		level = LevelScene.Load(extra);
		EngineHost.Step(10);
		mech.startEffect.ShowMech();
	}

	/// <summary>
	/// Converts seconds into whole fixed steps; with a fixedDeltaTime of 0.02, Wait(0.3f) runs 15
	/// steps.
	/// </summary>
	static void Wait(float seconds) { EngineHost.Step(Mathf.RoundToInt(seconds / Time.fixedDeltaTime)); }
	static void Set(object target, string field, object value)
	{
		// Looks the field up on the runtime type only, with private and protected instance
		// visibility, so a misspelled name makes GetField return null and SetValue throw a
		// NullReferenceException.
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}
	/// <summary>
	/// The single step lets the physics engine register the new overlaps before the caller asserts.
	/// </summary>
	void Put(float x, float y) { mech.transform.position = new Vector3(x, y, 0); EngineHost.Step(); }
	/// <summary>
	/// Kill, Respawn, then half a second so the respawn finishes before ShowMech runs and the tests
	/// check what the mechanics reset.
	/// </summary>
	void DieAndRespawn()
	{
		mech.Kill();
		level.sprite.GetComponent<RespawnMech>().Respawn();
		Wait(0.5f);
		mech.startEffect.ShowMech();
	}
	static AudioSource Sound(string clip)
	{
		// Single throws unless exactly one AudioSource plays a clip with this name, so each sound
		// a test looks up must exist once in the scene.
		return UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(a => a.clip.name == clip);
	}
	static T Trigger<T>(string name, float x, float y, float w, float h) where T : Component
	{
		// The component is added to the box's own object, so GetComponent<BoxCollider>() on it
		// returns this box, as the falling platform and torch setups rely on.
		BoxCollider box = LevelScene.Block(name, 0, x, y, w, h, true);
		return box.gameObject.AddComponent<T>();
	}

	// X1: the barrel fires to its right (turned 180 degrees: to the left), high above the floor.
	static BarrelSimpleScript Barrel(bool autoRelease)
	{
		// A 1 by 1 box centred at y 20, so Put(0, 19.5f) places the mech inside it.
		BarrelSimpleScript barrel = Trigger<BarrelSimpleScript>("Barrel", 0, 20, 1, 1);
		barrel.transform.rotation = Quaternion.Euler(0, 0, 180);
		barrel.sprite = barrel.gameObject.AddComponent<Animator>();
		// With false the mech stays loaded until a horizontal input fires it (X1); with true it
		// leaves the barrel without any input.
		barrel.autoRelease = autoRelease;
		return barrel;
	}

	[Fact]
	public void X1_BarrelLoadsTheMechAndFiresItAlongItsRight()
	{
		BarrelSimpleScript barrel = null;
		Play(s => barrel = Barrel(false));
		Put(0, 19.5f);
		Wait(0.2f);
		Assert.Equal(barrel.transform, mech.transform.parent);
		// Gravity is switched off for the whole physics world while the mech is loaded and
		// restored once it is fired.
		Assert.Equal(Vector3.zero, Physics.gravity);
		Assert.Equal(20, mech.transform.position.y, 3);

		// Two steps of input are enough to fire; the axis is reset so later steps carry no
		// movement input.
		EngineHost.SetAxis("Keyboard Horizontal", 1);
		EngineHost.Step(2);
		EngineHost.SetAxis("Keyboard Horizontal", 0);
		Assert.Null(mech.transform.parent);
		Assert.Equal(MechController.gravity, Physics.gravity);
		// The barrel is rotated 180 degrees, so its right is world left and the velocity is the
		// negated shotForce.
		Assert.Equal(-barrel.shotForce, level.body.velocity.x, 3);
		// Control stays with specialInputControls 0.1 s before controlRecoveryTime and is handed
		// back 0.1 s after it.
		Wait(barrel.controlRecoveryTime - 0.1f);
		Assert.NotNull(mech.specialInputControls);
		Wait(0.2f);
		Assert.Null(mech.specialInputControls);
	}

	// The speed eases from shotForce to moveSpeed over speedRecoveryTime; loading the mech again stops the first
	// shot's control timer, so the second shot keeps its own controlRecoveryTime.
	[Fact]
	public void BarrelSpeedComesBackOverSpeedRecoveryTimeAndAReshotKeepsItsFullControlRecovery()
	{
		Play(s => Barrel(true));
		Put(0, 19.5f);
		Wait(0.3f);
		Assert.Null(mech.transform.parent);
		Wait(0.5f);
		Assert.InRange(mech.moveController.currentMoveSpeed, 13, 14);

		Put(0, 19.5f);
		Wait(0.3f);
		Assert.Null(mech.transform.parent);
		Wait(0.5f);
		Assert.NotNull(mech.specialInputControls);
	}

	// A mech that dies loaded is let go at its respawn; the idle hum, paused while loaded, plays again.
	[Fact]
	public void BarrelLetsGoOfAMechThatDiesLoadedAndHumsAgain()
	{
		Play(s => Barrel(false));
		Put(0, 19.5f);
		// The idle hum is expected to be paused as soon as the mech is loaded by the single Put
		// step.
		Assert.False(Sound("canon_idle").isPlaying);
		DieAndRespawn();
		Assert.True(Sound("canon_idle").isPlaying);
		Assert.False(Sound("canon_active").isPlaying);
	}

	[Fact]
	public void X2_PoleHoldsTheMechAndAJumpReleasesItWithAWallJump()
	{
		FireFighterBar pole = null;
		// The pole is 0.1 wide and 10 tall centred at (3, 7), spanning y 2 to 12, so the mech at
		// (3, 6) is inside it.
		Play(s => pole = Trigger<FireFighterBar>("Pole", 3, 7, 0.1f, 10));
		Put(3, 6);
		Wait(0.3f);
		Assert.Equal(pole.transform, mech.transform.parent);
		// The mech is expected to be held half a unit to the left of the pole and to have slid
		// below its start height.
		Assert.Equal(2.5f, mech.transform.position.x, 3);
		Assert.True(mech.transform.position.y < 6);

		EngineHost.SetAxis("Keyboard Vertical", 1);
		EngineHost.Step(2);
		Assert.Null(mech.transform.parent);
		// Jumping off the pole counts as a wall jump: leftward, away from the pole, and upward
		// faster than 50.
		Assert.Equal(JumpController.JumpPhase.wallJumped, mech.jumpController.jumpPhase);
		Assert.True(level.body.velocity.x < 0 && level.body.velocity.y > 50);
		Assert.Equal(MechController.gravity, Physics.gravity);
	}

	[Fact]
	public void X3_VineCarriesTheMechAndAJumpReleasesIt()
	{
		LianeScript vine = null;
		Play(s =>
		{
			vine = LevelScene.Make<LianeScript>("Vine", null, -5, 12);
			vine.speedCurve = AnimationCurve.Linear(0, 1, 1, 1);
			// The vine's trigger sits 2 units below its origin at y 10, so Put(-5, 9.5f) overlaps
			// it; the constant speed curve gives steady motion.
			BoxCollider end = vine.gameObject.AddComponent<BoxCollider>();
			end.isTrigger = true;
			end.center = new Vector3(0, -2, 0);
		});
		Put(-5, 9.5f);
		Wait(0.5f);
		Assert.Equal(vine.transform, mech.transform.parent);
		Assert.False(level.body.useGravity);
		// After half a second on the vine the mech has been carried leftward past -5.5, with body
		// gravity off.
		Assert.True(mech.transform.position.x < -5.5f);

		EngineHost.SetAxis("Keyboard Vertical", 1);
		EngineHost.Step(2);
		Assert.Null(mech.transform.parent);
		Assert.True(level.body.useGravity);
		Assert.True(level.body.velocity.y > 40);
	}

	[Fact]
	public void X4_BumperSetsTheMechsVerticalSpeedToBumpForce()
	{
		Bumper bumper = null;
		Play(s =>
		{
			// The bumper spans y 0 to 0.5 at x 3, so a single step after Put(3, 0) is enough to
			// trigger it.
			bumper = Trigger<Bumper>("Bumper", 3, 0.25f, 1, 0.5f);
			bumper.bumperTop = LevelScene.Make<SpriteRenderer>("Top", bumper.transform);
			bumper.bumperAnimator = bumper.gameObject.AddComponent<Animator>();
		});
		Put(3, 0);
		// The vertical speed is set to exactly bumpForce rather than increased by it, and the jump
		// phase becomes Jumped.
		Assert.Equal(bumper.bumpForce, level.body.velocity.y);
		Assert.Equal(JumpController.JumpPhase.Jumped, mech.jumpController.jumpPhase);
	}

	[Fact]
	public void X5_CrusherKillsAMechUnderIt()
	{
		Play(s =>
		{
			Crusher crusher = LevelScene.Make<Crusher>("Crusher", null, 0, 6);
			crusher.crusherSprite = LevelScene.Make<Transform>("Head", crusher.transform);
			crusher.crusherBarSprites = new SpriteRenderer[0];
			crusher.realCollider = crusher.gameObject.AddComponent<BoxCollider>();
			crusher.effectCollider = crusher.gameObject.AddComponent<BoxCollider>();
			crusher.effectCollider.isTrigger = true;
			// The kill trigger is centred 6 - 4.5 = 1.5 and is 3 tall, so it spans y 0 to 3 above
			// the crusher's x of 0.
			crusher.effectCollider.center = new Vector3(0, -4.5f, 0);
			crusher.effectCollider.size = new Vector3(1, 3, 1);
		});
		Wait(1);
		// The mech is never moved here; it must survive the first second and be dead by the third.
		Assert.False(mech.dead);
		Wait(2);
		Assert.True(mech.dead);
	}

	[Fact]
	public void X6_FallingPlatformDropsAfterItsDelayAndResetsOnRespawn()
	{
		FallingPlatform platform = null;
		Play(s =>
		{
			platform = Trigger<FallingPlatform>("Falling", 3, 3.5f, 2, 0.5f);
			platform.triggerCollider = platform.GetComponent<BoxCollider>();
			// The solid plate at y 3 sits just under the trigger at y 3.25 to 3.75; Put(3, 3.3f)
			// touches both.
			platform.realCollider = LevelScene.Block("Plate", LevelScene.Terrain, 3, 3, 2, 0.5f);
			platform.realCollider.transform.parent = platform.transform;
			platform.sprite = LevelScene.Make<ChangeSprite>("Sprite", platform.transform);
			platform.sprite.spriteRenderer = platform.sprite.gameObject.AddComponent<SpriteRenderer>();
			// Three sprites let the test tell the resting sprite (0) from the warning sprite (1).
			platform.sprite.spriteTab = new[] { new Sprite(), new Sprite(), new Sprite() };
		});
		Put(3, 3.3f);
		Wait(platform.fallingDelay - 0.1f);
		// Just before fallingDelay the plate is still at y 3 but already shows sprite 1.
		Assert.Equal(3, platform.realCollider.transform.position.y, 3);
		Assert.Equal(platform.sprite.spriteTab[1], platform.sprite.spriteRenderer.sprite);
		Wait(1);
		// One second after the delay the plate has dropped below 2.5 and the trigger is off.
		Assert.True(platform.realCollider.transform.position.y < 2.5f);
		Assert.False(platform.triggerCollider.enabled);

		DieAndRespawn();
		// Respawn puts the plate back at y 3 with both colliders on and the resting sprite.
		Assert.Equal(3, platform.realCollider.transform.position.y, 3);
		Assert.True(platform.triggerCollider.enabled && platform.realCollider.enabled);
		Assert.Equal(platform.sprite.spriteTab[0], platform.sprite.spriteRenderer.sprite);
	}

	[Fact]
	public void X7_TorchBoxCyclesOnAndOff()
	{
		Feu torch = null;
		Play(s =>
		{
			// Placed at x -10, away from the mech, so only the timer drives it.
			torch = Trigger<Feu>("Torch", -10, 1, 1, 2);
			torch.box = torch.GetComponent<BoxCollider>();
			torch.box.enabled = false;
			torch.flame = torch.gameObject.AddComponent<Animator>();
			// The box starts disabled and is first enabled after startDelay, then alternates over
			// duration and cooldown.
			torch.startDelay = 0.5f;
		});
		Assert.False(torch.box.enabled);
		Wait(0.5f);
		Assert.True(torch.box.enabled);
		Wait(torch.duration);
		Assert.False(torch.box.enabled);
		Wait(torch.cooldown);
		Assert.True(torch.box.enabled);
		// One Fire trigger is expected for each time the box has turned on, so two after two
		// activations.
		Assert.Equal(2, torch.flame.triggers.Count(t => t == "Fire"));
	}

	[Fact]
	public void X8_GlueLowersTheSpeedClampAndRestoresItOnExit()
	{
		Glue glue = null;
		Play(s =>
		{
			// The glue spans x -3 to 1; with the axis held left the mech is inside it at 0.3 s and
			// past it by 0.9 s.
			glue = Trigger<Glue>("Glue", -1, 0.25f, 4, 0.5f);
			glue.glueAnimator = glue.gameObject.AddComponent<Animator>();
		});
		EngineHost.SetAxis("Keyboard Horizontal", -1);
		Wait(0.3f);
		// The malus is added to the leftward speed; for example, with moveSpeed 10 and speedMalus
		// 4 the velocity is -6.
		Assert.Equal(glue.speedMalus - mech.moveController.moveSpeed, level.body.velocity.x, 3);
		Wait(0.6f);
		Assert.Equal(-mech.moveController.moveSpeed, level.body.velocity.x, 3);
	}

	static void AssertAt(float x, float y, Vector3 position)
	{
		Assert.Equal(x, position.x, 3);
		Assert.Equal(y, position.y, 3);
	}

	[Fact]
	public void X9_ChainSoundFollowsTheNearestPointOfItsLink()
	{
		Play(s =>
		{
			LightingChain chain = LevelScene.Make<LightingChain>("Chain", null, 10, 5);
			chain.link = LevelScene.Block("Link", LevelScene.Deathly, 10, 5, 4, 1, true).gameObject;
			// Rotated 90 degrees, the 4 by 1 link stands vertically at x 9.5 to 10.5 and y 3 to 7.
			chain.link.transform.rotation = Quaternion.Euler(0, 0, 90);
		});
		AudioSource hum = Sound("light_chain");
		Assert.True(hum.isPlaying);
		// From the mech at the origin the nearest point of the link is its lower-left corner (9.5,
		// 3); with the mech at (10, 0) it becomes (10, 3).
		AssertAt(9.5f, 3, hum.transform.position);
		Put(10, 0);
		Wait(0.5f);
		AssertAt(10, 3, hum.transform.position);
	}

	// The test plays the sources' animator controller: it sets the state that they are in.
	[Fact]
	public void X9_BlinkingArcFollowsItsSourcesStateAndKills()
	{
		LightingChainAlt chain = null;
		Play(s =>
		{
			chain = LevelScene.Make<LightingChainAlt>("ChainAlt", null, -4, 1);
			chain.link = chain.blinkingObject = LevelScene.Block("Arc", LevelScene.Deathly, -4, 1, 2, 1, true).gameObject;
			chain.SourceAnimators = new[] { LevelScene.Make<Animator>("Source1", null, -5, 1), LevelScene.Make<Animator>("Source2", null, -3, 1) };
			// 3.6 s is just past startDelay plus altPulsationTime (2 + 1.5), by which point both
			// sources are expected to be active and switched.
			chain.startDelay = 2;
			chain.altPulsationTime = 1.5f;
		});
		Wait(3.6f);
		foreach (Animator source in chain.SourceAnimators)
		{
			Assert.True(source.GetBool("Active"));
			Assert.Equal("Switch", source.triggers.Last());
		}
		Assert.False(chain.blinkingObject.activeSelf);
		// The arc is only active while every source reports the Base.Active state, and it goes off
		// when they return to Base.Idle.
		foreach (Animator source in chain.SourceAnimators) source.currentState = "Base.Active";
		EngineHost.Step();
		Assert.True(chain.blinkingObject.activeSelf);
		foreach (Animator source in chain.SourceAnimators) source.currentState = "Base.Idle";
		EngineHost.Step();
		Assert.False(chain.blinkingObject.activeSelf);
		// The arc spans y 0.5 to 1.5 above the mech at (-4, 0), so the mech only dies once the
		// sources are set active again.
		Put(-4, 0);
		Assert.False(mech.dead);
		foreach (Animator source in chain.SourceAnimators) source.currentState = "Base.Active";
		Wait(0.2f);
		Assert.True(mech.dead);
	}

	static MagnetPlatScript Magnet()
	{
		MagnetEffectManager effects = LevelScene.Make<MagnetEffectManager>("MagnetEffects");
		// The effect manager keeps its two materials in non-public fields, so they are set through
		// reflection.
		Set(effects, "_magnetEffectMatIn", new Material(Shader.Find("Magnet")));
		Set(effects, "_magnetEffectMatOut", new Material(Shader.Find("Magnet")));
		// The flux box spans x -1 to 1 and y 0 to 4; the mech starts inside it without being
		// moved.
		MagnetPlatScript magnet = Trigger<MagnetPlatScript>("Magnet", 0, 2, 2, 4);
		magnet.power = 30;
		magnet.gameObject.AddComponent<MagnetEffect>();
		return magnet;
	}

	[Fact]
	public void X10_MagnetPushesTheMechAlongItsUpAndBuildsItsEffectMesh()
	{
		MagnetPlatScript magnet = null;
		Play(s => magnet = Magnet());
		Wait(1);
		Assert.True(mech.transform.position.y > 1);
		// While the mech is in the flux, the flux hum is reparented to the mech; at death it goes
		// back to the magnet, as the last test checks.
		Assert.Equal(mech.transform, Sound("magnet_flux_out").transform.parent);

		MeshFilter effect = magnet.GetComponentInChildren<MeshFilter>();
		Vector3[] vertices = effect.mesh.vertices;
		// The effect mesh's width matches the 2-wide trigger box, from x -1 to 1.
		Assert.Equal(-1, vertices.Min(v => v.x), 3);
		Assert.Equal(1, vertices.Max(v => v.x), 3);
		Material flux = MagnetEffectManager.instance.magnetEffectMatOut;
		Assert.Same(flux, effect.GetComponent<MeshRenderer>().sharedMaterial);
		// The out-flux material's texture offset scrolls past -1 in y within the first second.
		Assert.True(flux.mainTextureOffset.y < -1);
	}

	[Fact]
	public void X11_JammerShowsAndHidesTheNoise()
	{
		NoiseScript noise = null;
		Play(s =>
		{
			// The noise screen is a child of the camera and is handed to the mech as its
			// noiseEffect.
			GameObject screen = LevelScene.Make<MeshFilter>("Noise", s.camera.transform).gameObject;
			screen.AddComponent<MeshRenderer>();
			noise = s.mech.noiseEffect = screen.AddComponent<NoiseScript>();
			Brouilleur jammer = Trigger<Brouilleur>("Jammer", -5, 1, 2, 2);
			jammer.fluxRotating = LevelScene.Make<Transform>("Flux", jammer.transform);
			jammer.speedCurve = AnimationCurve.Linear(0, 1, 1, 1);
		});
		Material material = noise.GetComponent<MeshRenderer>().material;
		Assert.Equal(0, material.GetFloat("_Opacity"));
		Put(-5, 0);
		Wait(noise.showDuration + 0.1f);
		Assert.Equal(1, material.GetFloat("_Opacity"), 1);
		Mesh shown = noise.filter.sharedMesh;	// each refresh destroys the mesh it replaces
		Wait(0.2f);
		// Unity's equality reports a destroyed mesh as null, which is how the test sees that the
		// shown mesh was replaced by a new one.
		Assert.True(shown == null && noise.filter.sharedMesh != null);
		Put(0, 0);
		Wait(noise.hideDuration + 0.1f);
		Assert.Equal(0, material.GetFloat("_Opacity"), 1);
		// Once it has faded out after leaving the jammer, the noise component is expected to
		// disable itself.
		Assert.False(noise.enabled);
	}

	[Fact]
	public void X12_PincerExtendsAndRetracts()
	{
		Transform claw = null;
		Play(s =>
		{
			PinceBehaviour pincer = LevelScene.Make<PinceBehaviour>("Pincer", null, -8, 3);
			claw = pincer.pinceSprite = LevelScene.Make<Transform>("Claw", pincer.transform);
			pincer.finalDistance = 2;
			pincer.cooldown = 4;
		});
		// Right after start-up the claw is already partway out, between 0 and 1.
		Assert.True(claw.localPosition.y > 0 && claw.localPosition.y < 1);
		Wait(1);
		// After another second it is at finalDistance, and 1.5 s later it is back at or below its
		// origin.
		Assert.Equal(2, claw.localPosition.y);
		Wait(1.5f);
		Assert.True(claw.localPosition.y <= 0);
	}

	// The bullet flies level at the mech's shoulder, where no sensor sticks out of its body.
	[Fact]
	public void X13_ShooterBulletKillsTheMech()
	{
		Play(s =>
		{
			// The bullet is placed far from play at (100, 100); the shooter's canon, 1.9 above the
			// shooter, is expected to launch it.
			ShoterEnemyBullet bullet = LevelScene.Make<ShoterEnemyBullet>("Bullet", null, 100, 100);
			bullet.gameObject.AddComponent<SphereCollider>().radius = 0.05f;
			bullet.GetComponent<SphereCollider>().isTrigger = true;
			bullet.speed = 10;
			ShoterEnemy shooter = LevelScene.Make<ShoterEnemy>("Shooter", null, -6, 0);
			shooter.bullet = bullet;
			shooter.canon = shooter.bulletPop = LevelScene.Make<Transform>("Canon", shooter.transform, 0, 1.9f);
		});
		Assert.False(mech.dead);
		Wait(1);
		Assert.True(mech.dead);
	}

	[Fact]
	public void X14_TreadmillAddsItsForceAndSpinsItsRollers()
	{
		TreadMillEffect belt = null;
		Play(s =>
		{
			TreadMill mill = LevelScene.Make<TreadMill>("TreadMill", null, -1, 0);
			mill.source = LevelScene.Make<AnimRotateSelf>("Source", mill.transform, -3, 0).gameObject;
			mill.reception = LevelScene.Make<AnimRotateSelf>("Reception", mill.transform, 3, 0).gameObject;
			// The source and reception rollers sit at the belt's two ends, 3 units either side of
			// the mill.
			mill.link = LevelScene.Block("Link", LevelScene.Terrain, -1, -0.5f, 6, 1).gameObject;
			belt = Trigger<TreadMillEffect>("Belt", -1, 0.25f, 6, 0.5f);
			belt.transform.parent = mill.transform;
			belt.treadMillForce = -5;
			belt.beltAnimators = new[] { belt.gameObject.AddComponent<Animator>() };
		});
		Wait(0.2f);
		Assert.True(mech.onTreadMill);
		// The belt's force is added to the mech's own speed, and the mech is carried past x -1.
		Assert.Equal(-mech.moveController.moveSpeed + belt.treadMillForce, level.body.velocity.x, 3);
		Assert.True(mech.transform.position.x < -1);
		// The belt animator's speed is the magnitude of the force over 3: 5 / 3, about 1.667.
		Assert.Equal(5 / 3f, belt.beltAnimators[0].speed, 3);
		// The test never assigns sourceRotate or receptionRotate; the assertions expect them to be
		// filled during start-up and to spin at one shared speed.
		Assert.InRange(belt.sourceRotate.transform.eulerAngles.z, 0.1f, 1);
		Assert.Equal(belt.sourceRotate.speed, belt.receptionRotate.speed);
	}

	[Fact]
	public void X15_TriggerAreaStartsItsTargetsOnceAndAgainAfterADeathWhenAsked()
	{
		Feu torch = null;
		Play(s =>
		{
			torch = LevelScene.Make<Feu>("Torch", null, -10, 1);
			torch.box = torch.gameObject.AddComponent<BoxCollider>();
			torch.flame = torch.gameObject.AddComponent<Animator>();
			// The long duration and cooldown stop the torch's own cycle from adding Fire triggers,
			// so each count change comes from the area.
			torch.duration = torch.cooldown = 100;
			TriggerArea area = Trigger<TriggerArea>("Area", 3, 1, 1, 2);
			// The null entry checks that the area skips empty targets without failing.
			area.targets = new[] { torch.gameObject, null };
			area.triggerOnMechDeath = true;
		});
		Func<int> fires = () => torch.flame.triggers.Count(t => t == "Fire");
		// One Fire comes from the torch's own start; the first entry adds one, and a second entry
		// does not.
		Assert.Equal(1, fires());
		Put(3, 0);
		Assert.Equal(2, fires());
		Put(0, 0);
		Put(3, 0);
		Assert.Equal(2, fires());
		DieAndRespawn();
		// With triggerOnMechDeath set, the respawn fires the targets again and re-arms the area
		// for the next entry, giving 3 and then 4.
		Assert.Equal(3, fires());
		Put(3, 0);
		Assert.Equal(4, fires());
	}

	static ChangeSprite Bubble(string name, Transform parent)
	{
		ChangeSprite bubble = LevelScene.Make<ChangeSprite>(name, parent);
		bubble.spriteRenderer = bubble.gameObject.AddComponent<SpriteRenderer>();
		// One sprite per tutoType, in enum order and named after it, so a sprite's name shows
		// which help is displayed.
		bubble.spriteTab = Enum.GetNames(typeof(TutorialShow.tutoType)).Select(n => new Sprite { name = n }).ToArray();
		return bubble;
	}

	[Fact]
	public void X16_TutorialBubbleShowsItsHelpForJoystickOrKeyboard()
	{
		TutorialShow tuto = null;
		justPressXBehaviour pressX = null;
		// The joystick name is set before Play so the scene starts in joystick mode.
		EngineHost.SetJoystickNames("Controller (XBOX 360 For Windows)");
		Play(s =>
		{
			tuto = Trigger<TutorialShow>("Tutorial", 3, 1, 1, 2);
			tuto.bubbleSprite = Bubble("Bubble", tuto.transform);
			tuto.bubbleSpriteJoystick = Bubble("BubbleJoystick", tuto.bubbleSprite.transform);
			tuto.effectSprite = LevelScene.Make<SpriteRenderer>("Effect", tuto.transform);
			tuto.lineWhite = LevelScene.Make<SpriteRenderer>("Line", tuto.transform);
			tuto.bubbleSource = LevelScene.Make<Transform>("Source", tuto.transform, 0, -1);
			tuto.helpToShow = new[] { TutorialShow.tutoType.Glue, TutorialShow.tutoType.Lianes };
			pressX = LevelScene.Make<justPressXBehaviour>("PressX");
			pressX.spriteChange = Bubble("X", pressX.transform);
		});
		Assert.Equal(pressX.spriteChange.spriteTab[0], pressX.spriteChange.spriteRenderer.sprite);
		Put(3, 0);
		Assert.Equal("Glue", tuto.bubbleSpriteJoystick.spriteRenderer.sprite.name);
		Assert.True(tuto.bubbleSprite.spriteRenderer.enabled);
		Wait(tuto.changeHelpSpeed + 0.1f);
		// After changeHelpSpeed the joystick bubble moves from the first help to the second.
		Assert.Equal("Lianes", tuto.bubbleSpriteJoystick.spriteRenderer.sprite.name);

		Put(0, 0);
		Wait(tuto.animPopupDuration + 0.1f);
		Assert.False(tuto.bubbleSprite.spriteRenderer.enabled);
		// With no joystick names, re-entering shows the keyboard bubble and starts again from the
		// first help.
		EngineHost.SetJoystickNames();
		Put(3, 0);
		Assert.Equal("Glue", tuto.bubbleSprite.spriteRenderer.sprite.name);
	}

	[Fact]
	public void X17_HideSpriteChildsHidesAndShowsTheChildRenderers()
	{
		HideSpriteChilds group = null;
		// Built without a level, so no mech or level-scene helpers are involved.
		EngineHost.BuildScene(() =>
		{
			group = Add<HideSpriteChilds>("Group");
			Transform child = LevelScene.Make<SpriteRenderer>("Child", group.transform).transform;
			LevelScene.Make<SpriteRenderer>("GrandChild", child);
			// The renderers are collected once here, from the child and the grandchild.
			group.GetSpriteRendererInChilds();
		});
		Renderer[] renderers = group.GetComponentsInChildren<Renderer>();
		group.Hide(true);
		// Both nested renderers are collected and the group itself adds none, so the count is 2.
		Assert.Equal(2, group.sprites.Length);
		Assert.All(renderers, r => Assert.False(r.enabled));
		group.Hide(false);
		Assert.All(renderers, r => Assert.True(r.enabled));
	}

	// The glue's speed malus, the treadmill's force and the magnet's hum are given back when the mech dies in them.
	[Fact]
	public void DeathInGlueOnATreadmillOrInAMagnetFluxGivesBackTheSpeedAndTheHum()
	{
		MagnetPlatScript magnet = null;
		Play(s =>
		{
			// The glue, the belt and the moved magnet all overlap at x 3, so one Put puts the mech
			// in all three at once.
			Trigger<Glue>("Glue", 3, 0.25f, 1, 0.5f).glueAnimator = new GameObject("GlueSprite").AddComponent<Animator>();
			TreadMillEffect belt = Trigger<TreadMillEffect>("Belt", 3, 0.25f, 1, 0.5f);
			// One AnimRotateSelf serves as both rollers, which is enough for a belt with no
			// animators.
			belt.sourceRotate = belt.receptionRotate = belt.gameObject.AddComponent<AnimRotateSelf>();
			belt.beltAnimators = new Animator[0];
			magnet = Magnet();
			magnet.transform.position = new Vector3(3, 2, 0);
		});
		Put(3, 0);
		Assert.True(mech.onTreadMill && mech.moveController.moveSpeedOffsetAbs > 0);
		DieAndRespawn();
		// After the respawn the speed offset, the treadmill force and the onTreadMill flag are all
		// cleared, and the flux hum is back on the magnet.
		Assert.Equal(0, mech.moveController.moveSpeedOffsetAbs);
		Assert.Equal(0, mech.moveController.treadMillForce);
		Assert.False(mech.onTreadMill);
		Assert.Equal(magnet.transform, Sound("magnet_flux_out").transform.parent);
	}
}
