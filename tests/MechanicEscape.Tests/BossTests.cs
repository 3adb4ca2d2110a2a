using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// B1..B4: the bosses in a level (LevelScene): pop, chase, reset, depop; shock, missiles, laser; and their rules.
public class BossTests : EngineTest
{
	LevelScene level;
	BossBehaviour boss;
	MechController mech { get { return level.mech; } }
	static StatsAndAchievements stats { get { return SteamManager.Instance.StatsAndAchievements; } }

	// A boss (hidden, on the deathly layer, kinematic so that its trigger meets others) starting at (-20, 10), with
	// the capa T; a BossPop at x that spawns it at (spawnX, spawnY); a shake effect on the camera, as a level has.
	T Boss<T>(LevelScene s, float x, float y, float spawnX, float spawnY) where T : BossCapa
	{
		ShakeEffect shake = s.camera.gameObject.AddComponent<ShakeEffect>();
		foreach (string f in new[] { "ScreenShakeShader", "CircleShakeShader" })
			typeof(ShakeEffect).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(shake, Shader.Find(f));
		boss = LevelScene.Make<BossBehaviour>("Boss", null, -20, 10);
		boss.gameObject.layer = LevelScene.Deathly;
		boss.gameObject.AddComponent<Rigidbody>().isKinematic = true;
		BoxCollider box = boss.gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.enabled = false;
		boss.sprite = LevelScene.Make<SpriteRenderer>("BossSprite", boss.transform);
		boss.sprite.enabled = false;
		boss.bossAnimator = boss.sprite.gameObject.AddComponent<Animator>();
		boss.warningSprite = LevelScene.Make<SpriteRenderer>("Warning");
		boss.rayCastLayers = 1 << LevelScene.Terrain;
		T capa = boss.gameObject.AddComponent<T>();
		boss.capa = capa;
		capa.enabled = false;
		BossPop pop = LevelScene.Block("Pop", 2, x, y, 0.5f, 2, true).gameObject.AddComponent<BossPop>();
		pop.boss = boss;
		pop.spawnPoint = LevelScene.Make<Transform>("Spawn", null, spawnX, spawnY);
		return capa;
	}

	void Start(Action<LevelScene> extra)
	{
		level = LevelScene.Load(extra);
		EngineHost.Step(10);
		mech.startEffect.ShowMech();
	}

	static void StepUntil(Func<bool> done, int frames = 300)
	{
		for (int i = 0; i < frames && !done(); i++) EngineHost.Step();
		Assert.True(done());
	}

	static bool Playing(string clip)
	{
		return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.clip.name == clip && a.isPlaying);
	}

	[Fact]
	public void B1_BossWarnsPopsChasesAlongThePathAndResetsOnRespawn()
	{
		int pops = 0;
		Start(s =>
		{
			Boss<BossCapa>(s, 0.75f, 4, -14, 5);
			LevelScene.Block("Ledge", LevelScene.Terrain, -1, 1.5f, 6, 3);
			s.mech.transform.position = new Vector3(0, 3, 0);
		});
		boss.OnPop += () => pops++;
		EngineHost.SetAxis("Keyboard Horizontal", 1);
		EngineHost.Step(20);
		Assert.True(boss.warningSprite.enabled && Playing("boss_warning"));
		Assert.False(boss.isSpawn || boss.sprite.enabled);

		StepUntil(() => boss.isSpawn);
		Assert.True(boss.sprite.enabled && boss.collider.enabled && !boss.warningSprite.enabled);
		Assert.Equal(1, pops);
		// The mech ran off the ledge's right edge (x 2, top 3) down to the wall: the boss comes over that edge.
		StepUntil(() => boss.transform.position.x > 2);
		Assert.True(boss.transform.position.y > 2.5f);
		StepUntil(() => mech.dead);

		level.sprite.GetComponent<RespawnMech>().Respawn();
		EngineHost.Step(150);
		Assert.Equal(new Vector3(-20, 10, 0), boss.transform.position);
		Assert.False(boss.isSpawn || boss.sprite.enabled || boss.collider.enabled);
		Assert.Equal(5, boss.moveSpeedBase);
	}
}
