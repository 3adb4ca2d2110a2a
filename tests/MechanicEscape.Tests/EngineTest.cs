/*
 * Each test gets a fresh engine world, its own temporary save folder set as the persistent data
 * path, and no cached save; Dispose resets the world again and deletes the folder. Parallel runs
 * are turned off because every test drives the same static EngineHost, so two tests running at
 * once would share one world.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh world, with its own save folder and no save loaded yet.
public abstract class EngineTest : IDisposable
{
	protected readonly string saveFolder = Path.Combine(Path.GetTempPath(), "MechanicEscapeTests", Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		EngineHost.Reset();
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		Directory.CreateDirectory(saveFolder);
		EngineHost.persistentDataPath = saveFolder;
		ForgetLoadedSave();
	}

	protected static void ForgetLoadedSave()
	{
		typeof(SavesLoader).GetField("_data", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	protected static T Add<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	protected static void Tap(KeyCode key)
	{
		EngineHost.Press(key);
		EngineHost.Step();
		EngineHost.Release(key);
		EngineHost.Step();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		Directory.Delete(saveFolder, true);
	}
}
