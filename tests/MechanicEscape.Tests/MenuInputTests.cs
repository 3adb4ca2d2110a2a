/*
 * Drives a stub menu by setting keyboard axes on EngineHost and stepping frames, then checks the
 * callbacks MenuNavInput raises and how the selection moves. ListMenu logs each callback as
 * "<direction> <phase>" and moves currentSelectionID on the first frame of a press. The
 * constructor links ListMenu to the input component and steps one frame, so Start has run before
 * any test.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// M1: MenuNavInput turns keys and axes into events; MenuNav wraps the selection.
public class MenuInputTests : EngineTest
{
	/// <summary>
	/// OnDown and OnUp name the direction, and the inputType argument names the phase of the press
	/// (down, repeat, up). Only the down phase moves the selection: down adds one and up takes one
	/// away.
	/// </summary>
	class ListMenu : MenuNav
	{
		public readonly List<string> events = new List<string>();
		public int selection { get { return currentSelectionID; } }

		/// <summary>
		/// Three selections make the wrap range 0 to 2, which the selection asserts rely on.
		/// </summary>
		void Start() { nbSelections = 3; activeInputs = true; }
		protected override void OnDown(MenuNavInput.inputType t) { events.Add("down " + t); if (t == MenuNavInput.inputType.down) currentSelectionID++; }
		protected override void OnUp(MenuNavInput.inputType t) { events.Add("up " + t); if (t == MenuNavInput.inputType.down) currentSelectionID--; }
		protected override void OnKonamiCode(MenuNavInput.inputType t) { events.Add("konami"); }
	}

	ListMenu menu;

	public MenuInputTests()
	{
		EngineHost.BuildScene(() =>
		{
			MenuNavInput input = Add<MenuNavInput>("input");
			menu = Add<ListMenu>("menu");
			menu.inputManager = input;
		});
		EngineHost.Step();
	}

	/// <summary>
	/// Holds the axis for one frame, then releases it for one. This gives a single press with no
	/// repeat, since a second held frame raises "repeat".
	/// </summary>
	void Axis(string axis, float value)
	{
		EngineHost.SetAxis(axis, value);
		EngineHost.Step();
		EngineHost.SetAxis(axis, 0);
		EngineHost.Step();
	}

	[Fact]
	public void HeldKeyGivesDownRepeatUpAndSelectionWraps()
	{
		// Two held frames give down, then repeat. The release frame gives up.
		EngineHost.SetAxis("Keyboard Vertical", -1);
		EngineHost.Step(2);
		EngineHost.SetAxis("Keyboard Vertical", 0);
		EngineHost.Step();
		Assert.Equal(new[] { "down down", "down repeat", "down up" }, menu.events);
		Assert.Equal(1, menu.selection);

		// From 1, two more downward presses go to 2 and then 3, which wraps to 0.
		Axis("Keyboard Vertical", -1);
		Axis("Keyboard Vertical", -1);
		Assert.Equal(0, menu.selection);
		// An upward press takes 0 to -1, which wraps to 2.
		Axis("Keyboard Vertical", 1);
		Assert.Equal(2, menu.selection);
	}

	[Fact]
	public void KonamiCodeRaisesItsEventOnlyInOrder()
	{
		// An up and a down on their own raise nothing.
		Axis("Keyboard Vertical", 1);
		Axis("Keyboard Vertical", -1);
		Assert.DoesNotContain("konami", menu.events);
		// Each pair is (horizontal, vertical), and a non-zero first value picks the horizontal
		// axis. The presses go up, up, down, down, left, right, left, right.
		foreach (float[] step in new[] { new[] { 0f, 1 }, new[] { 0f, 1 }, new[] { 0f, -1 }, new[] { 0f, -1 }, new[] { -1f, 0 }, new[] { 1f, 0 }, new[] { -1f, 0 }, new[] { 1f, 0 } })
			Axis(step[0] != 0 ? "Keyboard Horizontal" : "Keyboard Vertical", step[0] != 0 ? step[0] : step[1]);
		Assert.Single(menu.events, "konami");
	}
}
