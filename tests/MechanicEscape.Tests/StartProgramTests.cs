/*
 * Loads MenuScene and presses keys through Program.Hold, the same way the program feeds them, with
 * half a second of Run after each key so menu switches can finish. The save tests work in
 * saveFolder: one writes and reads back through SavesLoader, and one checks that a file holding
 * another serialized type is refused.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

// The start program's main menu scene, driven by keys as the program feeds them; M10 saves.
public class StartProgramTests : EngineTest
{
	public StartProgramTests()
	{
		EngineHost.AddScene("Menu", MenuScene.Build);
		EngineHost.LoadScene("Menu");
		EngineHost.Run(0.5f);
	}

	/// <summary>
	/// The key is held for one frame and then released. The 0.5 second Run lets the menu change
	/// settle before the next key.
	/// </summary>
	static void Key(KeyCode key)
	{
		Program.Hold(key, true);
		EngineHost.Step();
		Program.Hold(key, false);
		EngineHost.Run(0.5f);
	}

	[Fact]
	public void DownThenReturnOpensTheOptions()
	{
		Key(KeyCode.DownArrow);
		Key(KeyCode.Return);
		Assert.True(Object.FindObjectOfType<OptionMenuManager>().enabled);
		Assert.False(Object.FindObjectOfType<MainMenuManager>().enabled);
	}

	// The first run, with neither a save nor the seed at hand, starts from the defaults.
	[Fact]
	public void SaveIsReadBackByTheNextRun()
	{
		// Makes saveFolder the current directory so the save file is written and read there. The
		// finally block restores the directory so that later tests do not run inside saveFolder.
		Directory.SetCurrentDirectory(saveFolder);
		try
		{
			ForgetLoadedSave();
			// With no save file, the defaults are music volume 4 and the first level of the first
			// world unlocked.
			Assert.Equal(4, SavesLoader.data.musicVolume);
			Assert.True(SavesLoader.data.worldArray[0].levelArray[0].unlocked);
			SavesLoader.data.musicVolume = 7;
			SavesLoader.data.worldArray[1].levelArray[3].bestTime = 12.5f;
			// After Save, ForgetLoadedSave makes the next read of data come from the file just
			// written.
			SavesLoader.Save();
			ForgetLoadedSave();
			Assert.Equal(7, SavesLoader.data.musicVolume);
			Assert.Equal(12.5f, SavesLoader.data.worldArray[1].levelArray[3].bestTime);
		}
		finally { Directory.SetCurrentDirectory(System.AppContext.BaseDirectory); }
	}

	[Fact]
	public void SaveHoldingAnotherTypeIsRefused()
	{
		// Writes a List<int> with BinaryFormatter under the save file's name. Reading data must
		// then throw SerializationException.
		using (Stream file = File.Create(Path.Combine(saveFolder, "MechanicEscapeSave.slk")))
			new BinaryFormatter().Serialize(file, new System.Collections.Generic.List<int> { 1 });
		ForgetLoadedSave();
		Assert.Throws<SerializationException>(() => SavesLoader.data);
	}
}
