using System.Linq;
using UnityEngine;

// The main menu scene "Menu", joined as the scene joins the game's classes; the art is blank placeholders.
public static class MenuScene
{
	public static void Build()
	{
		GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener));
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 0, -10);
		new GameObject("Music").AddComponent<StartMusic>().musicToPlay = "main_menu";

		FadeInOutEffect fade = Add<FadeInOutEffect>("Fade");
		fade.blackScreen = Sprite("BlackScreen");
		fade.overlayFadeInSpeed = fade.overlayFadeOutSpeed = 250;
		MenuNavInput input = Add<MenuNavInput>("MenuNavInput");

		MainMenuManager main = Menu<MainMenuManager>("MainMenu", input);
		OptionMenuManager options = Menu<OptionMenuManager>("OptionMenu", input);
		QuitConfirmMenu quit = Menu<QuitConfirmMenu>("QuitConfirmMenu", input);
		SettingsMenuManager settings = Menu<SettingsMenuManager>("SettingsMenu", input);
		ControlsMenuManager controls = Menu<ControlsMenuManager>("ControlsMenu", input);
		AudioMenuManager audio = Menu<AudioMenuManager>("AudioMenu", input);
		CreditsMenuManager credits = Menu<CreditsMenuManager>("CreditsMenu", input);
		OutfitMenu outfits = Menu<OutfitMenu>("OutfitMenu", input);
		ChangeSprite title = Change("Title", 10);
		BigTVOptionBehaviour bigTV = Add<BigTVOptionBehaviour>("BigTV");
		bigTV.enabled = false;
		ChangeSprite join = Change("JoinTheRebellion", 2);

		MenuBegin begin = Add<MenuBegin>("MenuBegin");
		begin.menu = main;
		begin.fadeEffect = fade;

		main.fadeEffect = fade;
		main.optionMenu = options;
		main.confirmQuitMenu = quit;
		main.OKButton = Change("OK", 2);
		main.MOVEButton = Change("MOVE", 2);
		main.BACKBUtton = Change("BACK", 2);
		main.joinTheRebellionButton = join;
		main.selectionPos = Enumerable.Range(0, 3).Select(i => new GameObject("SelectionPos" + i).transform).ToArray();
		main.selectionsSprites = new[] { Sprite("Quit"), Sprite("Play"), Sprite("Options") };
		main.menuSprites = new[] { Sprite("MainMenuBackground") };
		main.animatorToRandomReplay = new Animator[0];
		main.defaultSelection = 1;

		quit.fadeEffect = fade;
		quit.extand = Extand("QuitExtand");
		quit.mainMenu = main;
		quit.filtreRenderer = Sprite("QuitFilter");
		quit.menuSprites = new[] { Sprite("QuitBackground") };
		quit.selectionsSprites = new[] { Change("Yes", 2), Change("No", 2) };
		quit.selectionScaleCurve = Curve();

		options.fadeEffect = fade;
		options.mainMenu = main;
		options.settingsMenu = settings;
		options.creditsMenu = credits;
		options.outfitMenu = outfits;
		options.bigTV = bigTV;
		options.titleText = title;
		options.menuSprites = new[] { Sprite("OptionsBackground") };
		options.selectionsSprites = new[] { Change("SettingsTV", 2), Change("OutfitTV", 2), Change("BonusTV", 2) };
		options.selectionsTextSprites = new[] { Button("Settings"), Button("Outfit"), Button("Bonus") };
		options.titleExtand = Extand("TitleExtand");
		options.extandSelections = new[] { Extand("SettingsExtand"), Extand("OutfitExtand"), Extand("BonusExtand") };
		options.bigTVAnchors = Enumerable.Range(0, 4).Select(i => new GameObject("BigTVAnchor" + i).transform).ToArray();
		options.OkButton = main.OKButton;
		options.BackButton = main.BACKBUtton;
		options.MoveButton = main.MOVEButton;
		options.joinTheRebellionButton = join;
		options.selectionScaleCurve = Curve();

		settings.optionManager = options;
		settings.mainMenu = main.gameObject;
		settings.controlsMenu = controls;
		settings.audioMenu = audio;
		settings.bigTV = bigTV;
		settings.titleSprite = title;
		settings.screenGroupSprites = new[] { Sprite("SettingsScreen") };
		settings.screen = Extand("SettingsScreenExtand");
		settings.selectionsTextSprites = new[] { Button("Controls"), Button("Audio"), Button("SettingsBack") };

		controls.settingsMenu = settings;
		controls.titleSprite = title;
		controls.controlInfoSprite = Sprite("ControlsInfo");

		audio.settingsMenu = settings;
		audio.menuSprites = new[] { Sprite("AudioBackground") };
		audio.titleSprite = title;
		audio.selectionsTextSprites = new[] { Button("Music"), Button("Fx"), Button("AudioBack") };
		audio.audioBarTab = new[] { Bars("MusicBars"), Bars("FxBars") };

		credits.optionsMenu = options;
		credits.screen = Extand("CreditsScreenExtand");
		credits.screenGroupSprite = new[] { Sprite("CreditsScreen") };
		credits.titleSprite = title;
		credits.creditsInfoSprite = Change("CreditsInfo", 4);
		credits.creditAlphaMat = new Material(Shader.Find("Sprites/Alpha"));

		outfits.lastMenu = options;
		outfits.sprites = Add<HideSpriteChilds>("OutfitSprites");
		outfits.sprites.sprites = new Renderer[] { Sprite("OutfitBackground") };
		outfits.outfitsTab = Enumerable.Range(0, 4).Select(i => Extand("OutfitExtand" + i)).ToArray();
		outfits.outfitButton = Enumerable.Range(0, 4).Select(i => Button("Outfit" + i, 3)).ToArray();
		outfits.outfitMechSkin = Enumerable.Range(0, 4).Select(i => Sprite("OutfitSkin" + i)).ToArray();
		outfits.outfitMechAnimator = Enumerable.Range(0, 4).Select(i => Add<Animator>("OutfitMech" + i)).ToArray();
		outfits.requirementsText = Enumerable.Range(0, 4).Select(i => Add<TextMesh>("Requirement" + i)).ToArray();
		outfits.bigTV = Enumerable.Range(0, 4).Select(i => Sprite("OutfitBigTV" + i)).ToArray();
		outfits.title = title;
	}

	static T Add<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	// A menu: off until another menu turns it on, reading the scene's MenuNavInput, logging its selection changes.
	static T Menu<T>(string name, MenuNavInput input) where T : MenuNav
	{
		T menu = Add<T>(name);
		menu.inputManager = input;
		menu.enabled = false;
		typeof(MenuNav).GetField("debug", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(menu, true);
		return menu;
	}

	static SpriteRenderer Sprite(string name)
	{
		SpriteRenderer renderer = Add<SpriteRenderer>(name);
		renderer.sprite = new Sprite { name = name };
		return renderer;
	}

	static ChangeSprite Change(string name, int sprites)
	{
		ChangeSprite change = Sprite(name).gameObject.AddComponent<ChangeSprite>();
		change.spriteRenderer = change.GetComponent<SpriteRenderer>();
		change.spriteTab = Enumerable.Range(0, sprites).Select(i => new Sprite { name = name + i }).ToArray();
		return change;
	}

	static ButtonText Button(string name, int sprites = 2)
	{
		ButtonText button = Change(name, sprites).gameObject.AddComponent<ButtonText>();
		button.sprite = button.GetComponent<ChangeSprite>();
		button.selectionScaleCurve = Curve();
		return button;
	}

	static ExtandBar Extand(string name)
	{
		ExtandBar bar = Add<ExtandBar>(name);
		bar.transform.localPosition = new Vector3(20, 0, 0);
		bar.moveCurve = AnimationCurve.Linear(0, 0, 1, 1);
		return bar;
	}

	static AudioBarOption Bars(string name)
	{
		AudioBarOption bars = Add<AudioBarOption>(name);
		bars.bars = Enumerable.Range(0, 8).Select(i => Sprite(name + i)).ToArray();
		return bars;
	}

	static AnimationCurve Curve()
	{
		return AnimationCurve.Linear(0, 1, 1, 1);
	}
}
