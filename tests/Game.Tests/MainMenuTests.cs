/*
 * Drives the main menu through the game's own boot and simulated key presses, then reads the
 * menu's animator state, its two cursors and the sounds started since the last
 * AudioSource.TakeStarted call, which each check drains. Each test boots afresh, clearing saves
 * and the splash flags, so every run starts on the splash.
 */
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

public class MainMenuTests
{
	/// <summary>
	/// Looked up again on each read, so after a boot it finds the new scene's Menu rather than one
	/// from an earlier test.
	/// </summary>
	static Menu menu => Object.FindObjectOfType<Menu>();
	static string state => menu.GetComponent<Animator>().currentStateName;

	// G1: the splash, then a layout's Action goes to the main screen and its direction keys move the cursor.
	[Theory]
	[InlineData(KeyCode.Space, KeyCode.S, KeyCode.W)]
	[InlineData(KeyCode.RightAlt, KeyCode.DownArrow, KeyCode.UpArrow)]
	[InlineData(KeyCode.RightShift, KeyCode.K, KeyCode.I)]
	[InlineData(KeyCode.N, KeyCode.G, KeyCode.T)]
	public void EachKeyboardLayoutDrivesTheMainMenu(KeyCode action, KeyCode down, KeyCode up)
	{
		Game.Boot();
		// The first Action leaves the splash for the "Start" state, where the start cursor stays
		// disabled until its animation ends.
		Game.Press(action);
		Assert.Equal("Start", state);
		Assert.False(menu.StartCursor.enabled);

		// 1.2 s is enough for the start screen to enable its cursor and begin the menu music.
		Engine.Run(1.2f);
		Assert.True(menu.StartCursor.enabled);
		Assert.Equal(new[] { "MenuMusic" }, AudioSource.TakeStarted());
		Game.Press(action, 1);
		Assert.Equal("OnMain", state);
		Assert.False(menu.StartCursor.isActiveAndEnabled);
		Assert.True(menu.MainCursor.isActiveAndEnabled);
		Assert.Equal("Versus", menu.MainCursor.CurrentTarget.name);
		Assert.Equal(new[] { "MenuSelect" }, AudioSource.TakeStarted());

		// From Versus, two downs reach Cup and one up returns to Training, so the list runs
		// Versus, Training, Cup; each move plays one MenuMove, hence three.
		Game.Press(down);
		Game.Press(down);
		Assert.Equal("Cup", menu.MainCursor.CurrentTarget.name);
		Assert.Equal("Three levels in a row against the CPU", GameObject.Find("Menu/Main/Description").GetComponent<TextMesh>().text);
		Game.Press(up);
		Assert.Equal("Training", menu.MainCursor.CurrentTarget.name);
		Assert.Equal(new[] { "MenuMove", "MenuMove", "MenuMove" }, AudioSource.TakeStarted());
		Assert.Single(menu.MainCursor.CurrentTarget.CurrentCursors);
	}

	// Keys outside the four layouts reach no device: the active device, the cursor and the sounds stay as they were.
	[Fact]
	public void KeysNoLayoutMapsDoNothing()
	{
		Game.Boot();
		Engine.Run(1.5f);
		Game.Press(KeyCode.Space, 1);
		var device = InputManager.ActiveDevice;
		// Discards the music and select sounds so far, so the final empty check only sees sounds
		// caused by the stray keys.
		AudioSource.TakeStarted();
		foreach (var key in new[] { KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.P, KeyCode.Tab, KeyCode.Escape, KeyCode.Alpha1, KeyCode.F1, KeyCode.LeftAlt, KeyCode.Backspace })
			Game.Press(key);
		Assert.Same(device, InputManager.ActiveDevice);
		Assert.Equal("OnMain", state);
		Assert.Equal("Versus", menu.MainCursor.CurrentTarget.name);
		Assert.Empty(AudioSource.TakeStarted());
	}
}
