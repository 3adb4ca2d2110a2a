using System;
using System.Linq;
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
	// the capa T; a BossPop at x that spawns it at (spawnX, spawnY).
	T Boss<T>(LevelScene s, float x, float y, float spawnX, float spawnY) where T : BossCapa
	{
		// (-20, 10) is the rest position that a reset must bring the boss back to (checked in B1).
		boss = LevelScene.Make<BossBehaviour>("Boss", null, -20, 10);
		boss.gameObject.layer = LevelScene.Deathly;
		boss.gameObject.AddComponent<Rigidbody>().isKinematic = true;
		BoxCollider box = boss.gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		// Collider, sprite and capa stay off until the pop turns them on.
		box.enabled = false;
		boss.sprite = LevelScene.Make<SpriteRenderer>("BossSprite", boss.transform);
		boss.sprite.enabled = false;
		boss.bossAnimator = boss.sprite.gameObject.AddComponent<Animator>();
		boss.warningSprite = LevelScene.Make<SpriteRenderer>("Warning");
		// The boss's rays see only the terrain layer.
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

	/// <summary>
	/// Steps one frame at a time until done, up to frames (300 by default), and fails if done never
	/// comes.
	/// </summary>
	static void StepUntil(Func<bool> done, int frames = 300)
	{
		for (int i = 0; i < frames && !done(); i++) EngineHost.Step();
		Assert.True(done());
	}

	static bool Playing(string clip)
	{
		return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.clip.name == clip && a.isPlaying);
	}

	// The mech starts on a ledge (x -4..2, top 3) and runs off its right edge; the boss spawns high on the left.
	void Ledge(LevelScene s)
	{
		Boss<BossCapa>(s, 0.75f, 4, -14, 5);
		// Centre (-1, 1.5) and size 6 by 3 give x -4..2 and y 0..3, which is the ledge described
		// above.
		LevelScene.Block("Ledge", LevelScene.Terrain, -1, 1.5f, 6, 3);
		// The mech starts on the ledge's top, at y 3, left of the pop at x 0.75.
		s.mech.transform.position = new Vector3(0, 3, 0);
	}

	// The mech runs through the BossPop at x 1 and on to the wall (x 5.5); the boss spawns at (-14, 1).
	T Floor<T>(LevelScene s) where T : BossCapa
	{
		return Boss<T>(s, 1, 1, -14, 1);
	}

	void RunToWall(Action<LevelScene> extra)
	{
		Start(extra);
		EngineHost.SetAxis("Keyboard Horizontal", 1);
		StepUntil(() => boss.isSpawn);
	}

	[Fact]
	public void B1_BossWarnsPopsChasesAlongThePathAndResetsOnRespawn()
	{
		int pops = 0;
		Start(Ledge);
		boss.OnPop += () => pops++;
		EngineHost.SetAxis("Keyboard Horizontal", 1);
		EngineHost.Step(20);
		// After 20 frames only the warning shows; the pop comes later.
		Assert.True(boss.warningSprite.enabled && Playing("boss_warning"));
		Assert.False(boss.isSpawn || boss.sprite.enabled);

		StepUntil(() => boss.isSpawn);
		Assert.True(boss.sprite.enabled && boss.collider.enabled && !boss.warningSprite.enabled);
		// Exactly one OnPop for one pass through the BossPop.
		Assert.Equal(1, pops);
		// The mech ran off the ledge's right edge (x 2, top 3) down to the wall: the boss comes over that edge.
		StepUntil(() => boss.transform.position.x > 2);
		Assert.True(boss.transform.position.y > 2.5f);
		StepUntil(() => mech.dead);

		level.sprite.GetComponent<RespawnMech>().Respawn();
		EngineHost.Step(150);
		// Respawn puts the boss back at its rest position, hidden and without a collider.
		Assert.Equal(new Vector3(-20, 10, 0), boss.transform.position);
		Assert.False(boss.isSpawn || boss.sprite.enabled || boss.collider.enabled);
		// 5 is the boss's start speed.
		Assert.Equal(5, boss.moveSpeedBase);
	}

	[Fact]
	public void B1_BossLeavesThroughTheDepopPortal()
	{
		BossDepop portal = null;
		int depops = 0;
		RunToWall(s =>
		{
			Floor<BossCapa>(s);
			portal = LevelScene.Block("Portal", 2, -8, 2, 1, 4, true).gameObject.AddComponent<BossDepop>();
			portal.portalAnimator = LevelScene.Make<Animator>("PortalAnim", portal.transform);
		});
		boss.OnDepop += () => depops++;
		// The portal at x -8 lies between the spawn at x -14 and the mech, so the boss meets it
		// within 60 frames.
		StepUntil(() => !boss.isSpawn, 60);
		Assert.Equal(1, depops);
		Assert.Equal(-8, boss.transform.position.x);
		Assert.Equal(new[] { "Disapear" }, portal.portalAnimator.triggers);
		Assert.Equal(boss.transform.position, portal.portalAnimator.transform.position);
		Assert.False(boss.sprite.enabled || boss.collider.enabled || boss.capa.enabled);
		EngineHost.Step(50);
		// Fifty frames later the boss is still at the portal and the mech is still alive, so the
		// boss did not come back.
		Assert.Equal(-8, boss.transform.position.x);
		Assert.False(mech.dead);
	}

	[Fact]
	public void B1_PopSecurityCancelsThePop()
	{
		Start(s =>
		{
			Floor<BossCapa>(s);
			// At x 3 the security lies past the pop at x 1, so the mech reaches it while the
			// warning is still showing.
			LevelScene.Block("Security", 2, 3, 1, 0.5f, 2, true).gameObject.AddComponent<BossPopSecurity>().boss = boss;
		});
		EngineHost.SetAxis("Keyboard Horizontal", 1);
		EngineHost.Step(8);
		Assert.True(boss.warningSprite.enabled);
		EngineHost.Step(200);
		Assert.False(boss.isSpawn || boss.warningSprite.enabled || Playing("boss_warning"));
		Assert.Equal(new Vector3(-20, 10, 0), boss.transform.position);
	}

	// findDirection's ray shortening: the mech ran to the wall and back to the ledge's foot; the line from the ledge's
	// edge to it is clear, so the boss cuts that detour (without shortening it would go to the wall first).
	[Fact]
	public void Rule_FindDirectionCutsTheDetourWhereTheLineIsClear()
	{
		Start(Ledge);
		EngineHost.SetAxis("Keyboard Horizontal", 1);
		EngineHost.Step(40);
		EngineHost.SetAxis("Keyboard Horizontal", -1);
		float right = float.MinValue;
		StepUntil(() => { right = Mathf.Max(right, boss.transform.position.x); return mech.dead; });
		// Staying left of x 4 means the boss never headed on toward the wall at x 5.5.
		Assert.True(right < 4);
	}

	BossCapaShock Shock(LevelScene s)
	{
		BossCapaShock shock = Floor<BossCapaShock>(s);
		shock.bossBehaviour = boss;
		shock.sprite = LevelScene.Make<SpriteRenderer>("Shock", boss.transform);
		shock.sprite.enabled = false;
		shock.shockAnimator = shock.sprite.gameObject.AddComponent<Animator>();
		shock.targetLayer = 1;
		shock.shakePreshock = new ShakeEffect.shakeOptions();
		shock.shakeShock = new ShakeEffect.shakeOptions();
		return shock;
	}

	[Fact]
	public void B2_ShockKillsTheMechWithinRangeAndCountsADodgeOtherwise()
	{
		BossCapaShock shock = null;
		RunToWall(s => shock = Shock(s));
		StepUntil(() => shock.sprite.enabled);
		shock.StartBlinking();
		// The boss spawned at x -14, far behind the mech that had just passed x 1, so this shock
		// is out of range and counts a dodge.
		EngineHost.Step(3);
		Assert.Equal(1, stats.dodged_boss_atk_count);
		Assert.False(mech.dead);
		Assert.Contains("Explosion", shock.shockAnimator.triggers);

		shock.EndShock();
		StepUntil(() => shock.sprite.enabled && Vector3.Distance(boss.transform.position, mech.transform.position) < 3);
		shock.StartBlinking();
		EngineHost.Step(3);
		Assert.True(mech.dead);
		// The kill adds no dodge; the count stays at the one from the first shock.
		Assert.Equal(1, stats.dodged_boss_atk_count);
	}

	// A boss that leaves during its shock's speed boost leaves the boost behind: back to its start speed.
	[Fact]
	public void B2_BossLeavingMidShockDropsTheSpeedBoost()
	{
		BossCapaShock shock = null;
		BossDepop portal = null;
		RunToWall(s =>
		{
			shock = Shock(s);
			shock.speedBoost = 4;
			portal = LevelScene.Make<BossDepop>("Portal", null, -8, 2);
			portal.portalAnimator = LevelScene.Make<Animator>("PortalAnim", portal.transform);
		});
		StepUntil(() => shock.sprite.enabled);
		// The depop is forced while the shock's speed boost of 4 is still running.
		boss.DepopBoss(portal, false);
		EngineHost.Step(125);
		// The boost must not stay on top of the start speed.
		Assert.Equal(5, boss.moveSpeedBase);
	}

	[Fact]
	public void B3_MissileVolleyTurnsTowardsTheMechAndExplodes()
	{
		BossCapaMissile capa = null;
		RunToWall(s =>
		{
			capa = Floor<BossCapaMissile>(s);
			capa.bossBehaviour = boss;
			capa.canon = LevelScene.Make<Transform>("Canon", boss.transform).gameObject;
			capa.nbMissiles = 3;
			capa.launchTime = 0.2f;
			// The template sits out of the way at (0, -30); the capa launches its copies.
			MissileBehaviour m = LevelScene.Make<MissileBehaviour>("Missile", null, 0, -30);
			m.gameObject.layer = LevelScene.Deathly;
			SphereCollider c = m.gameObject.AddComponent<SphereCollider>();
			c.isTrigger = true;
			c.enabled = false;
			m.explosion = LevelScene.Make<Animator>("Explosion", m.transform);
			m.missileSprite = m.gameObject.AddComponent<SpriteRenderer>();
			m.rotationSpeed = 180;
			m.speed = 5;
			m.lifeTime = 2;
			capa.missile = m.gameObject;
		});
		// Where each missile explodes: at the mech, which the later ones flew past and turned back to (flying
		// straight on or turning away they explode far off).
		var blast = new System.Collections.Generic.Dictionary<MissileBehaviour, float>();
		StepUntil(() =>
		{
			foreach (MissileBehaviour m in UnityEngine.Object.FindObjectsOfType<MissileBehaviour>())
				if (m.target != null && !blast.ContainsKey(m) && m.explosion.triggers.Contains("Explosion"))
					blast[m] = Vector3.Distance(m.transform.position, mech.transform.position + Vector3.up);
			// A single MissileBehaviour left means only the template remains, so all three
			// launched missiles have finished.
			return blast.Count >= 3 && UnityEngine.Object.FindObjectsOfType<MissileBehaviour>().Length == 1;
		});
		Assert.Equal(3, blast.Count);
		Assert.All(blast.Values, d => Assert.True(d < 4));
		// One dodge for each of the three missiles.
		Assert.Equal(3, stats.dodged_boss_atk_count);
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<AudioSource>().Count(a => a.clip.name == "boss2_missile_explosion" && a.isPlaying));
	}

	// The first shot, fired from beyond laserRange, misses and counts one dodge; the next, from close by, kills.
	[Fact]
	public void B4_LaserAimsAtTheMechAndKillsItOnAHit()
	{
		BossCapaLaser laser = null;
		LaunchSpriteBehaviour launch = null;
		RunToWall(s =>
		{
			laser = Floor<BossCapaLaser>(s);
			laser.bossBehaviour = boss;
			laser.laser = LevelScene.Make<Transform>("Laser", boss.transform).gameObject;
			laser.laserParent = LevelScene.Make<Transform>("Beam", laser.laser.transform);
			laser.laserSpritePrefab = LevelScene.Make<Animator>("LaserPart", null, 0, -30).gameObject;
			laser.laserSpritePrefab.AddComponent<SpriteRenderer>().enabled = false;
			launch = LevelScene.Make<LaunchSpriteBehaviour>("Launch", boss.transform);
			launch.laser = laser;
			laser.launchSprite = launch.gameObject.AddComponent<SpriteRenderer>();
			laser.launchSprite.enabled = false;
			laser.launchSpriteAnimator = launch.gameObject.AddComponent<Animator>();
			laser.laserSize = 0.5f;
			laser.laserRange = 8;
			laser.laserTargetLayer = 1;
		});
		Func<float> distance = () => Vector3.Distance(boss.transform.position, mech.transform.position);
		StepUntil(() => laser.launchSprite.enabled);
		Vector3 aim = (mech.transform.position - boss.transform.position).normalized;
		// A dot above 0.999 keeps the beam within about 2.6 degrees of the line to the mech.
		Assert.True(Vector3.Dot(laser.laser.transform.right, aim) > 0.999f);
		// More than 9 apart with a laserRange of 8, so this shot is fired from out of reach.
		Assert.True(distance() > 9);
		// ShotReady is called directly here to fire the shot.
		launch.ShotReady();
		StepUntil(() => laser.launchSprite.enabled);
		Assert.False(mech.dead);
		Assert.Equal(1, stats.dodged_boss_atk_count);

		// Under 5 apart, well inside the laserRange of 8.
		StepUntil(() => distance() < 5);
		launch.ShotReady();
		EngineHost.Step(3);
		Assert.True(mech.dead);
		// The first beam part spawned under laserParent got the Laser trigger.
		Assert.Contains("Laser", laser.laserParent.GetChild(0).GetComponent<Animator>().triggers);
		EngineHost.Step(20);
		// The hit adds no dodge.
		Assert.Equal(1, stats.dodged_boss_atk_count);
	}
}
