using UnityEngine;
using Xunit;

// P1..P13: the mech in a level (LevelScene), and the rules they rest on.
public class LevelTests : EngineTest
{
	readonly LevelScene level;
	MechController mech { get { return level.mech; } }
	Vector3 velocity { get { return level.body.velocity; } }

	public LevelTests()
	{
		level = LevelScene.Load();
		EngineHost.Step(5);
		mech.startEffect.ShowMech();
	}

	static void Hold(string axis, float value, int frames)
	{
		EngineHost.SetAxis(axis, value);
		EngineHost.Step(frames);
	}

	[Fact]
	public void P1_AxesRunFlipJumpDoubleJumpAndWallJump()
	{
		Hold("Keyboard Horizontal", -1, 10);
		Assert.True(mech.transform.position.x < -1);
		Assert.True(level.sprite.transform.localScale.x < 0);
		Assert.Equal(0, mech.transform.position.y, 2);
		Assert.Equal(1, mech.footCollider.collisions);

		Hold("Keyboard Vertical", 1, 2);
		Assert.True(velocity.y > 40);
		Hold("Keyboard Vertical", 0, 5);
		float before = velocity.y;
		Hold("Keyboard Vertical", 1, 2);
		Assert.True(velocity.y > before + 10);
		Assert.Equal(JumpController.JumpPhase.DoubleJumped, mech.jumpController.jumpPhase);

		Hold("Keyboard Vertical", 0, 1);
		Hold("Keyboard Horizontal", 1, 150);
		Assert.Equal(5.5f, mech.transform.position.x, 1);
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
		Hold("Keyboard Horizontal", 1, 10);
		Tap(KeyCode.Escape);
		Assert.True(mech.pause && level.pauseMenu.enabled);
		Assert.Equal(Vector3.zero, velocity);
		Assert.False(level.body.useGravity);
		Assert.Equal(0, level.sprite.speed);
		float x = mech.transform.position.x;
		EngineHost.Step(10);
		Assert.Equal(x, mech.transform.position.x);

		Tap(KeyCode.Return);
		Assert.False(mech.pause || level.pauseMenu.enabled);
		Assert.Equal(10, velocity.x);
		Assert.True(level.body.useGravity);
		Assert.Equal(1, level.sprite.speed);

		Tap(KeyCode.Escape);
		Hold("Keyboard Vertical", -1, 1);
		Hold("Keyboard Vertical", 0, 1);
		Tap(KeyCode.Return);
		Assert.True(mech.dead);
		Assert.False(mech.pause);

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
}
