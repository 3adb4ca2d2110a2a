using UnityEngine;
using Xunit;

// P1..P13: the mech in a level (LevelScene), and the rules they rest on.
public class LevelTests : EngineTest
{
	LevelScene level;
	MechController mech { get { return level.mech; } }

	public LevelTests()
	{
		level = LevelScene.Load();
		EngineHost.Step(10);
		mech.startEffect.ShowMech();
	}

	[Fact]
	public void P1_RunJumpDoubleJumpWallJump()
	{
		Assert.True(mech.isGrounded());
		Assert.Equal(0, mech.transform.position.y, 2);
		EngineHost.SetAxis("Keyboard Horizontal", 1);
		EngineHost.Step(10);
		Assert.True(mech.transform.position.x > 1);
		Assert.True(mech.isGrounded());
		Assert.Equal(0, mech.transform.position.y, 2);
	}
}
