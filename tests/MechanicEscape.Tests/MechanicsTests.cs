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
	LevelScene level;
	MechController mech { get { return level.mech; } }

	void Play(Action<LevelScene> extra)
	{
		level = LevelScene.Load(s =>
		{
			if (UnityEngine.Object.FindObjectOfType(typeof(ShakeEffect)) == null)
			{
				ShakeEffect shake = s.camera.gameObject.AddComponent<ShakeEffect>();
				foreach (string shader in new[] { "ScreenShakeShader", "CircleShakeShader" })
					Set(shake, shader, Shader.Find("Hidden/" + shader));
			}
			extra(s);
		});
		EngineHost.Step(10);
		mech.startEffect.ShowMech();
	}

	static void Wait(float seconds) { EngineHost.Step(Mathf.RoundToInt(seconds / Time.fixedDeltaTime)); }
	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}
	void Put(float x, float y) { mech.transform.position = new Vector3(x, y, 0); EngineHost.Step(); }
	void DieAndRespawn()
	{
		mech.Kill();
		level.sprite.GetComponent<RespawnMech>().Respawn();
		Wait(0.5f);
		mech.startEffect.ShowMech();
	}
	static AudioSource Sound(string clip)
	{
		return UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(a => a.clip.name == clip);
	}
	static T Trigger<T>(string name, float x, float y, float w, float h) where T : Component
	{
		BoxCollider box = LevelScene.Block(name, 0, x, y, w, h, true);
		return typeof(T) == typeof(BoxCollider) ? box.GetComponent<T>() : box.gameObject.AddComponent<T>();
	}

	// X1: the barrel fires to its right (turned 180 degrees: to the left), high above the floor.
	static BarrelSimpleScript Barrel(bool autoRelease)
	{
		BarrelSimpleScript barrel = Trigger<BarrelSimpleScript>("Barrel", 0, 20, 1, 1);
		barrel.transform.rotation = Quaternion.Euler(0, 0, 180);
		barrel.sprite = barrel.gameObject.AddComponent<Animator>();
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
		Assert.Equal(Vector3.zero, Physics.gravity);
		Assert.Equal(20, mech.transform.position.y, 3);

		EngineHost.SetAxis("Keyboard Horizontal", 1);
		EngineHost.Step(2);
		EngineHost.SetAxis("Keyboard Horizontal", 0);
		Assert.Null(mech.transform.parent);
		Assert.Equal(MechController.gravity, Physics.gravity);
		Assert.Equal(-barrel.shotForce, level.body.velocity.x, 3);
		Wait(barrel.controlRecoveryTime - 0.1f);
		Assert.NotNull(mech.specialInputControls);
		Wait(0.2f);
		Assert.Null(mech.specialInputControls);
	}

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

	[Fact]
	public void BarrelLetsGoOfAMechThatDiesLoadedAndHumsAgain()
	{
		Play(s => Barrel(false));
		Put(0, 19.5f);
		Assert.False(Sound("canon_idle").isPlaying);
		DieAndRespawn();
		Assert.Null(mech.transform.parent);
		Assert.True(Sound("canon_idle").isPlaying);
		Assert.False(Sound("canon_active").isPlaying);
	}

	[Fact]
	public void X2_PoleHoldsTheMechAndAJumpReleasesItWithAWallJump()
	{
		FireFighterBar pole = null;
		Play(s => pole = Trigger<FireFighterBar>("Pole", 3, 7, 0.1f, 10));
		Put(3, 6);
		Wait(0.3f);
		Assert.Equal(pole.transform, mech.transform.parent);
		Assert.Equal(2.5f, mech.transform.position.x, 3);
		Assert.True(mech.transform.position.y < 6);

		EngineHost.SetAxis("Keyboard Vertical", 1);
		EngineHost.Step(2);
		Assert.Null(mech.transform.parent);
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
			BoxCollider end = vine.gameObject.AddComponent<BoxCollider>();
			end.isTrigger = true;
			end.center = new Vector3(0, -2, 0);
		});
		Put(-5, 9.5f);
		Wait(0.5f);
		Assert.Equal(vine.transform, mech.transform.parent);
		Assert.False(level.body.useGravity);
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
			bumper = Trigger<Bumper>("Bumper", 3, 0.25f, 1, 0.5f);
			bumper.bumperTop = LevelScene.Make<SpriteRenderer>("Top", bumper.transform);
			bumper.bumperAnimator = bumper.gameObject.AddComponent<Animator>();
		});
		Put(3, 0);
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
			crusher.effectCollider.center = new Vector3(0, -4.5f, 0);
			crusher.effectCollider.size = new Vector3(1, 3, 1);
		});
		Wait(1);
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
			platform.realCollider = LevelScene.Block("Plate", LevelScene.Terrain, 3, 3, 2, 0.5f);
			platform.realCollider.transform.parent = platform.transform;
			platform.sprite = LevelScene.Make<ChangeSprite>("Sprite", platform.transform);
			platform.sprite.spriteRenderer = platform.sprite.gameObject.AddComponent<SpriteRenderer>();
			platform.sprite.spriteTab = new[] { new Sprite(), new Sprite(), new Sprite() };
		});
		Put(3, 3.3f);
		Wait(platform.fallingDelay - 0.1f);
		Assert.Equal(3, platform.realCollider.transform.position.y, 3);
		Assert.Equal(platform.sprite.spriteTab[1], platform.sprite.spriteRenderer.sprite);
		Wait(1);
		Assert.True(platform.realCollider.transform.position.y < 2.5f);
		Assert.False(platform.triggerCollider.enabled);

		DieAndRespawn();
		Assert.Equal(3, platform.realCollider.transform.position.y, 3);
		Assert.True(platform.triggerCollider.enabled && platform.realCollider.enabled);
		Assert.Equal(platform.sprite.spriteTab[0], platform.sprite.spriteRenderer.sprite);
	}
}
