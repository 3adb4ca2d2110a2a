/*
 * Builds in code the objects a level scene holds and wires their references together, so tests can
 * drive the mech's controllers against a floor, a wall and a camera. Load names the two layers and
 * registers three scenes with EngineHost. Both level scenes rebuild the same layout through Build,
 * then run the optional extra callback, and store the result in the static current. After any load
 * or reload, current therefore refers to the freshly built objects. Build creates, in order, the
 * terrain, the mech with its colliders and controllers, the following camera with its shake
 * effect, the HUD, the pause menu chain and the end-level menu; the small static helpers each make
 * one configured piece of these.
 */
using System;
using System.Reflection;
using UnityEngine;

// A small level joined as a scene joins it: the mech with its body, death collider, four sensors, controllers,
// sprite and HUD; a floor (top at y 0, x -20..20) and a wall (x 6..7) on the "Terrain" layer; the mech camera.
// Build list: 0 "MenuLevels", 1 "level_01_01", 2 "level_01_02"; Load() loads level 1 (world 0, level 0).
public class LevelScene
{
	/// <summary>
	/// Layer indices: Load registers these names at these slots, Block places colliders on them,
	/// and the mech's deathlyLayers and the jump controller's ray mask refer to them.
	/// </summary>
	public const int Terrain = 8, Deathly = 9;
	/// <summary>
	/// Written by each level scene's build callback, so it is replaced on every load or reload and
	/// stays null until a level scene has loaded.
	/// </summary>
	public static LevelScene current;

	public MechController mech;
	public Animator sprite;
	public Rigidbody body;
	public BoxCollider floor, wall;
	public Camera camera;
	public PauseMenu pauseMenu;
	public MenuNavInput menuInput;
	public EndLevelMenu endMenu;

	// Registers the build list and loads the level; extra adds objects to it (also on every reload).
	public static LevelScene Load(Action<LevelScene> extra = null)
	{
		EngineHost.SetLayerName(Terrain, "Terrain");
		EngineHost.SetLayerName(Deathly, "Deathly");
		EngineHost.AddScene("MenuLevels", () => { });
		// The loop makes level_01_01 and level_01_02 (i = 1 and 2), build indices 1 and 2 after
		// MenuLevels at 0; each callback captures extra, so objects a test adds come back whenever
		// either level loads.
		for (int i = 1; i <= 2; i++)
			EngineHost.AddScene("level_01_0" + i, () => { current = Build(); if (extra != null) extra(current); });
		// current is read after LoadScene returns, so the value handed back is whatever this
		// load's build callback stored.
		EngineHost.LoadScene("level_01_01");
		return current;
	}

	/// <summary>
	/// Creates a named object under parent at a local position, always with z 0; for Transform,
	/// which every GameObject already has, it fetches the existing component instead of adding one,
	/// so Make&lt;Transform&gt; gives a plain empty object.
	/// </summary>
	public static T Make<T>(string name, Transform parent = null, float x = 0, float y = 0) where T : Component
	{
		GameObject go = new GameObject(name);
		// The parent is set before localPosition, so x and y are relative to the parent; with a
		// null parent they are world coordinates.
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, 0);
		return typeof(T) == typeof(Transform) ? go.GetComponent<T>() : go.AddComponent<T>();
	}

	/// <summary>
	/// Box centred at (x, y) of width w and height h; for example the floor at y -0.5 with height 1
	/// spans y -1..0, which puts its top at 0. With trigger set the box is a zone, not a solid.
	/// </summary>
	public static BoxCollider Block(string name, int layer, float x, float y, float w, float h, bool trigger = false)
	{
		BoxCollider box = Make<BoxCollider>(name, null, x, y);
		box.gameObject.layer = layer;
		box.size = new Vector3(w, h, 1);
		box.isTrigger = trigger;
		return box;
	}

	/// <summary>
	/// Every menu shares the scene's single MenuNavInput and starts disabled; s.menuInput must
	/// already be set, which Build does before its first call.
	/// </summary>
	static T Menu<T>(string name, LevelScene s, Transform parent) where T : MenuNav
	{
		T menu = Make<T>(name, parent);
		menu.inputManager = s.menuInput;
		menu.enabled = false;
		return menu;
	}

	/// <summary>
	/// Each choice gets its own SpriteRenderer and a two-slot sprite table whose entries stay null;
	/// callers that need more frames replace spriteTab, as the end menu does with 8, 16 and 3
	/// slots.
	/// </summary>
	static ChangeSprite[] Choices(int n, Transform parent)
	{
		ChangeSprite[] choices = new ChangeSprite[n];
		for (int i = 0; i < n; i++)
		{
			choices[i] = Make<ChangeSprite>("choice" + i, parent);
			choices[i].spriteRenderer = choices[i].gameObject.AddComponent<SpriteRenderer>();
			choices[i].spriteTab = new Sprite[2];
		}
		return choices;
	}

	/// <summary>
	/// The TextMesh gets a MeshRenderer on the same object, as a text object in a scene carries.
	/// </summary>
	static TextMesh Text(string name, Transform parent)
	{
		TextMesh text = Make<TextMesh>(name, parent);
		text.gameObject.AddComponent<MeshRenderer>();
		return text;
	}

	/// <summary>
	/// The panel animator sits on the counter itself while the tv animator and text are children;
	/// total is the figure after the slash in the shown count, 50 for mini TVs and 5 for big ones.
	/// </summary>
	static TvCounterHUD Counter(string name, Transform parent, int total)
	{
		TvCounterHUD counter = Make<TvCounterHUD>(name, parent);
		counter.panelSprite = counter.gameObject.AddComponent<Animator>();
		counter.tvSprite = Make<Animator>("tv", counter.transform);
		counter.textSprite = Text("text", counter.transform);
		counter.total = total;
		return counter;
	}

	/// <summary>
	/// Starts at local y 5; its curve rises from 0 to 1 over the first 0.8 of its range and then
	/// holds at 1.
	/// </summary>
	static ExtandBar Bar(string name, Transform parent)
	{
		ExtandBar bar = Make<ExtandBar>(name, parent, 0, 5);
		bar.moveCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.8f, 1), new Keyframe(1, 1));
		return bar;
	}

	/// <summary>
	/// The popped sprite is a child object, and source is the pop's own transform.
	/// </summary>
	static SpritePop Pop(string name, Transform parent)
	{
		SpritePop pop = Make<SpritePop>(name, parent);
		pop.sprite = Make<SpriteRenderer>("sprite", pop.transform).gameObject;
		pop.source = pop.transform;
		return pop;
	}

	public static LevelScene Build()
	{
		LevelScene s = new LevelScene();
		// Floor: 40 wide centred at x 0, so x -20..20 with its top at y 0. Wall: width 1 centred
		// at x 6.5, so x 6..7, and height 10 centred at y 5, so y 0..10.
		s.floor = Block("Floor", Terrain, 0, -0.5f, 40, 1);
		s.wall = Block("Wall", Terrain, 6.5f, 5, 1, 10);

		// The mech: its root stands at its feet, the body and the sprite one unit up.
		GameObject m = new GameObject("Mech");
		m.tag = "Hero";
		s.body = m.AddComponent<Rigidbody>();
		CapsuleCollider capsule = m.AddComponent<CapsuleCollider>();
		// The capsule's centre is one unit up because the root stands at the feet, level with the
		// floor top.
		capsule.center = new Vector3(0, 1, 0);
		s.mech = m.AddComponent<MechController>();
		s.mech.bodyCollider = capsule;
		// A trigger sphere of radius 0.4 at the body's centre; deathlyLayers lists the layer index
		// 9 itself, not a bit mask.
		s.mech.deathCollider = Make<SphereCollider>("Death", m.transform, 0, 1);
		s.mech.deathCollider.isTrigger = true;
		s.mech.deathCollider.radius = 0.4f;
		s.mech.deathlyLayers = new[] { Deathly };
		// Head sensor at y 2 and foot sensor at y 0, both 0.8 wide; the side sensors sit 0.55
		// either side of the centre and are 1.6 tall, spanning y 0.2..1.8, so they stay clear of
		// the floor whose top is at 0.
		s.mech.headCollider = Sensor("Head", m.transform, 0, 2, 0.8f, 0.2f);
		s.mech.footCollider = Sensor("Foot", m.transform, 0, 0, 0.8f, 0.2f);
		s.mech.leftCollider = Sensor("Left", m.transform, -0.55f, 1, 0.2f, 1.6f);
		s.mech.rightCollider = Sensor("Right", m.transform, 0.55f, 1, 0.2f, 1.6f);
		s.mech.moveController = m.AddComponent<MoveController>();
		s.mech.jumpController = m.AddComponent<JumpController>();
		// A bit mask (1 << 8 = 256), unlike deathlyLayers, which holds a layer index.
		s.mech.jumpController.rayCastWallLayers = 1 << Terrain;
		s.mech.overlayFadeInSpeed = 10;
		s.mech.overlayFadeOutSpeed = 5;
		// Falls linearly from 1 at time 0 to 0 at time 1.
		s.mech.shakeDeathCurve = AnimationCurve.Linear(0, 1, 1, 0);

		// The sprite child one unit up carries the Animator, and the pause, respawn and win
		// scripts are added beside it on the same object.
		s.sprite = Make<Animator>("Sprite", m.transform, 0, 1);
		s.sprite.gameObject.AddComponent<SpriteRenderer>();
		s.mech.mechAnimator = s.sprite;
		s.mech.pauseScript = s.sprite.gameObject.AddComponent<PauseAnimOnMechPause>();
		s.sprite.gameObject.AddComponent<RespawnMech>().mechController = s.mech;
		s.sprite.gameObject.AddComponent<WinMech>().mechAnimator = s.sprite;
		s.mech.startEffect = Make<mechStartEffect>("StartEffect", m.transform);
		s.mech.startEffect.mechController = s.mech;
		s.mech.startEffect.effectHolder = s.mech.startEffect.transform;
		s.mech.startEffect.effectAnimator = s.mech.startEffect.gameObject.AddComponent<Animator>();

		// The camera follows the mech (not named "Main Camera": MechCameraBehaviour destroys that one).
		s.camera = Make<Camera>("MechCamera", null, 0, 1);
		s.camera.tag = "MainCamera";
		// Sets the world position again with z -10; with no parent this only adds depth to the (0,
		// 1) that Make gave.
		s.camera.transform.position = new Vector3(0, 1, -10);
		MechCameraBehaviour follow = s.camera.gameObject.AddComponent<MechCameraBehaviour>();
		follow.target = m.transform;
		follow.mechController = s.mech;
		follow.mainCam = s.camera;
		// WithShaders fills the two private shader fields that a scene would set on the effect.
		WithShaders(s.camera.gameObject.AddComponent<ShakeEffect>());
		s.mech.mechCamera = s.camera;
		s.mech.mechCameraBehaviour = follow;

		// The HUD: TV counters, timers, death counter, black screen.
		Transform hud = Make<Transform>("HUD", s.camera.transform);
		s.mech.HUD = hud.gameObject;
		s.mech.miniTVScoreCount = Counter("MiniTVs", hud, 50);
		s.mech.bigTVScoreCount = Counter("BigTVs", hud, 5);
		s.mech.currentTimerText = Text("Timer", hud);
		s.mech.bestTimerText = Text("BestTimer", hud);
		s.mech.newRecordPop = Pop("NewRecord", hud);
		// Taken from the child object that Pop created for the new-record pop.
		s.mech.newRecordSprite = s.mech.newRecordPop.sprite.GetComponent<SpriteRenderer>();
		s.mech.deathCounterExtand = Bar("DeathCounter", hud);
		// The death count text is a child of the bar, so it moves with it.
		s.mech.deathTextCounter = Text("Deaths", s.mech.deathCounterExtand.transform);
		s.mech.blackScreen = Make<SpriteRenderer>("BlackScreen", hud);
		s.mech.blackScreen.material = new Material(Shader.Find("Sprites/Overlay"));
		// The black screen starts hidden.
		s.mech.blackScreen.enabled = false;

		// The pause menu and its settings.
		s.menuInput = Make<MenuNavInput>("MenuInput", hud);
		s.pauseMenu = Menu<PauseMenu>("PauseMenu", s, hud);
		s.pauseMenu.mech = s.mech;
		s.pauseMenu.screen = Bar("PauseScreen", hud);
		s.pauseMenu.selectionsTextSprites = Choices(4, s.pauseMenu.transform);
		s.pauseMenu.pauseScreenSprites = new[] { Make<SpriteRenderer>("PauseBack", hud) };
		// A flat curve, 1 at both ends, shared by every menu below.
		s.pauseMenu.selectionScaleCurve = AnimationCurve.Linear(0, 1, 1, 1);
		// Settings holds the controls and audio menus, and each submenu points back to settings,
		// which points back to the pause menu.
		SettingsMenuPause settings = s.pauseMenu.settingsMenu = Menu<SettingsMenuPause>("Settings", s, hud);
		settings.pauseManager = s.pauseMenu;
		settings.selectionsTextSprites = Choices(2, settings.transform);
		// Empty arrays rather than null for the sprite lists this level does not fill.
		settings.settingsSprites = new SpriteRenderer[0];
		settings.selectionScaleCurve = s.pauseMenu.selectionScaleCurve;
		settings.controlsMenu = Menu<ControlsMenuPause>("Controls", s, hud);
		settings.controlsMenu.settingsMenu = settings;
		settings.controlsMenu.controlInfoSprite = settings.controlsMenu.gameObject.AddComponent<SpriteRenderer>();
		settings.audioMenu = Menu<AudioMenuPause>("Audio", s, hud);
		settings.audioMenu.settingsMenu = settings;
		settings.audioMenu.menuSprites = new SpriteRenderer[0];
		settings.audioMenu.selectionsTextSprites = Choices(2, settings.audioMenu.transform);
		settings.audioMenu.audioBarTab = new[] { Make<AudioBarOption>("Music", hud), Make<AudioBarOption>("Sounds", hud) };
		settings.audioMenu.selectionScaleCurve = s.pauseMenu.selectionScaleCurve;
		s.mech.pauseMenu = s.pauseMenu;

		// The end-level menu, off until the level ends.
		s.endMenu = Make<EndLevelMenu>("EndLevelMenu", hud);
		// The end-level menu stays inactive until the level ends.
		s.endMenu.gameObject.SetActive(false);
		s.endMenu.inputManager = s.menuInput;
		s.endMenu.mechController = s.mech;
		s.endMenu.screen = Make<ScreenPop>("EndScreen", hud);
		s.endMenu.screen.screen = Make<SpriteRenderer>("screen", s.endMenu.screen.transform);
		s.endMenu.screen.source = s.endMenu.screen.transform;
		s.endMenu.screen.animPopSpeed = 20;
		s.endMenu.selectionsTextSprites = Choices(3, s.endMenu.transform);
		s.endMenu.selectionScaleCurve = s.pauseMenu.selectionScaleCurve;
		s.endMenu.bigTvTextSprite = Text("BigCount", hud);
		s.endMenu.miniTvTextSprite = Text("MiniCount", hud);
		s.endMenu.bigTVHUDCount = s.mech.bigTVScoreCount;
		s.endMenu.miniTVHUDCount = s.mech.miniTVScoreCount;
		// Choices(1, hud)[0] gives a single ChangeSprite; its two-slot table is replaced with 8
		// slots for the star, 16 for the rank and 3 for the outfit.
		s.endMenu.starSprite = Choices(1, hud)[0];
		s.endMenu.starSprite.spriteTab = new Sprite[8];
		s.endMenu.star = Pop("Star", hud);
		s.endMenu.endLevelTextPop = Pop("EndText", hud);
		s.endMenu.scoreTextRankSprite = Choices(1, hud)[0];
		s.endMenu.scoreTextRankSprite.spriteTab = new Sprite[16];
		s.endMenu.shakeStarOptions = new ShakeEffect.shakeOptions(0.3f);
		s.endMenu.particlesHappyEnd = new ParticleEmitter[0];
		s.endMenu.bigTVBar = Score("BigBar", hud);
		s.endMenu.miniTVBar = Score("MiniBar", hud);
		s.endMenu.miniTVGenerator = Make<MiniTVGenerator>("TVGenerator", hud);
		s.endMenu.miniTVGenerator.source = s.endMenu.miniTVGenerator.transform;
		s.endMenu.miniTVGenerator.tvSprite = Make<SpriteRenderer>("FlyingTV", hud).gameObject;
		// The flying TV template starts inactive, and spread 0 sends every TV along the same line.
		s.endMenu.miniTVGenerator.tvSprite.SetActive(false);
		s.endMenu.miniTVGenerator.moveSpeed = 50;
		s.endMenu.miniTVGenerator.spread = 0;
		// The flying TVs' target, at local x 5 under the HUD.
		s.endMenu.miniTVTarget = Make<Transform>("TVTarget", hud, 5, 0);
		s.endMenu.newOutfitExtand = Bar("NewOutfit", hud);
		s.endMenu.newOutfitSprite = Choices(1, hud)[0];
		s.endMenu.newOutfitSprite.spriteTab = new Sprite[3];
		s.mech.endlevelmenu = s.endMenu;
		return s;
	}

	static ScoreBar Score(string name, Transform parent)
	{
		ScoreBar bar = Make<ScoreBar>(name, parent);
		bar.bg = bar.gameObject.AddComponent<SpriteRenderer>();
		bar.cursor = Make<SpriteRenderer>("cursor", bar.transform);
		bar.fullBar = Make<SpriteRenderer>("full", bar.transform);
		bar.particleCursor = new ParticleEmitter[0];
		bar.selectionScaleCurve = AnimationCurve.Linear(0, 1, 1, 1);
		return bar;
	}

	// A ShakeEffect with the two shaders that the scene gives it.
	public static ShakeEffect WithShaders(ShakeEffect shake)
	{
		// Both fields are private instance fields, so they are set by reflection, with the shaders
		// looked up by name.
		typeof(ShakeEffect).GetField("ScreenShakeShader", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(shake, Shader.Find("Hidden/ScreenShake"));
		typeof(ShakeEffect).GetField("CircleShakeShader", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(shake, Shader.Find("Hidden/CircleShake"));
		return shake;
	}

	/// <summary>
	/// A trigger box of size w by h on a BodyColliderScript child at local (x, y) under the mech.
	/// </summary>
	static BodyColliderScript Sensor(string name, Transform mech, float x, float y, float w, float h)
	{
		BodyColliderScript sensor = Make<BodyColliderScript>(name, mech, x, y);
		BoxCollider box = sensor.gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(w, h, 1);
		return sensor;
	}
}
