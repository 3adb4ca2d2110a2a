/*
 * Runs the options menu with three entries: settings, outfit and bonus, where bonus opens the
 * credits menu. Enabling it shows its sprites, extends the selection bars and points the big TV at
 * the default entry's anchor once that bar has extended. Up, down, next and previous move the
 * selection, and validation hands control to the chosen submenu and disables this one. Back
 * retracts the bars and title, then swaps to the main menu behind a fade. Each handler acts only
 * on a pressedDown input.
 */
using UnityEngine;

public class OptionMenuManager : MenuNav
{

    private enum SelectionsOptionsMenu
    {
        settings = 0, outfit, bonus

    }

    public FadeInOutEffect					fadeEffect;
    public MainMenuManager					mainMenu;
    public SettingsMenuManager				settingsMenu;
    public CreditsMenuManager               creditsMenu;
    public OutfitMenu                       outfitMenu;

    public BigTVOptionBehaviour				bigTV;
    public ChangeSprite						titleText;
    public SpriteRenderer[]					menuSprites;
    public ChangeSprite[]                   selectionsSprites;
    public ButtonText[]                     selectionsTextSprites;
    public ExtandBar						titleExtand;

    public ExtandBar[]						extandSelections;
    public Transform[]						bigTVAnchors;
    public int								defaultSelection;
    public ChangeSprite                     OkButton;
    public ChangeSprite                     BackButton;
    public ChangeSprite                     MoveButton;

    public AnimationCurve		selectionScaleCurve;
    public float				selectionEffectDuration			= 0.5f;
    
    /// <summary>
    /// Hidden from the Inspector, yet OnEnable dereferences it, so other code must assign it before
    /// this menu is first enabled.
    /// </summary>
    [HideInInspector]
    public ChangeSprite         joinTheRebellionButton;

    void OnEnable()
    {
        activeInputs = true;

        foreach (var sprite in menuSprites)
            sprite.enabled = true;

        nbSelections = selectionsSprites.Length;

        currentSelectionID = defaultSelection;

        bigTV.enabled = true;

        //select default
        for (int i = 0; i < extandSelections.Length; i++)
        {
            // Only the selected bar moves the TV, and only after its extend completes, so the TV
            // reaches its anchor once the bar is fully open.
            if (i == currentSelectionID)
                extandSelections[i].DoExtand(() => { bigTV.targetPosition = bigTVAnchors[currentSelectionID].position; });
            else
                extandSelections[i].DoExtand(null);
        }

        if (!titleExtand.isExtand)
            titleExtand.DoExtand(null);

        titleText.SetSprite(0);

        // If any joystick is reported, the button prompts use sprite 0; if none is reported, they
        // use sprite 1.
        bool hasController = Input.GetJoystickNames().Length > 0;

        OkButton.SetSprite(hasController ? 0 : 1);
        BackButton.SetSprite(hasController ? 0 : 1);
        MoveButton.SetSprite(hasController ? 0 : 1);
        joinTheRebellionButton.SetSprite(hasController ? 0 : 1);
        joinTheRebellionButton.gameObject.SetActive(true);
    }

    void OnDisable()
    {
        activeInputs = false;
    }

    override protected void OnValidation(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.pressedDown)
            return;

        SelectionsOptionsMenu s = (SelectionsOptionsMenu)currentSelectionID;
        switch (s)
        {
            case SelectionsOptionsMenu.settings:
                if (debug)
                    Debug.Log("Validate: Settings !");
                // Every submenu branch sends the TV to anchor 3, which comes after the three entry
                // anchors, so bigTVAnchors needs at least four elements.
                bigTV.targetPosition = bigTVAnchors[3].position;
                settingsMenu.enabled = true;
                enabled = false;
                if (gameObject.activeSelf)
                    foreach (ExtandBar ex in extandSelections)
                        ex.DoBackExtand(null);
                break;

            case SelectionsOptionsMenu.outfit:
                if (debug)
                    Debug.Log("Validate: Outfit !");
                bigTV.targetPosition = bigTVAnchors[3].position;
                outfitMenu.enabled = true;
                enabled = false;
                if (gameObject.activeSelf)
                    foreach (ExtandBar ex in extandSelections)
                        ex.DoBackExtand(null);
                break;

            case SelectionsOptionsMenu.bonus:
                if (debug)
                    Debug.Log("Validate: Bonus !");
                bigTV.targetPosition = bigTVAnchors[3].position;
                creditsMenu.enabled = true;
                enabled = false;
                if (gameObject.activeSelf)
                    foreach (ExtandBar ex in extandSelections)
                        ex.DoBackExtand(null);
                break;

            default:
                break;
        }
    }

    override protected void OnJKey(MenuNavInput.inputType type)
    {
        if (type != MenuNavInput.inputType.pressedDown)
            return;

        // Opens the Steam overlay on a community web page for this app.
        Steamworks.SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/app/268240");
    }

    /// <summary>
    /// Next and Down both advance, and Previous and Up both go back, so either axis moves through
    /// the entries.
    /// </summary>
    override protected void OnNext(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.pressedDown)
            return;

        currentSelectionID++;
    }

    override protected void OnPrevious(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.pressedDown)
            return;

        currentSelectionID--;
    }

    override protected void OnDown(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.pressedDown)
            return;

        currentSelectionID++;
    }

    override protected void OnUp(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.pressedDown)
            return;

        currentSelectionID--;
    }

    override protected void OnBack(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.pressedDown)
            return;
        
        // Inputs are cut first so that no further press lands while the retract and fade callbacks
        // are still running.
        activeInputs = false;

        if (gameObject.activeSelf)
            foreach (ExtandBar ex in extandSelections)
                ex.DoBackExtand(null);

        // The callbacks run in a chain: the title retracts, then the fade covers the screen, and
        // only then are the sprites hidden and the main menu enabled before fading back out.
        titleExtand.DoBackExtand(() =>
        {
            fadeEffect.FadeIn(() =>
            {
                foreach (var sprite in menuSprites)
                    sprite.enabled = false;
                
                enabled = false;
                mainMenu.enabled = true;
                fadeEffect.FadeOut();
            });
        });
    }

    override protected void OnSelected(int selected)
    {
        selectionsSprites[selected].SetSprite(0);
        selectionsTextSprites[selected].Selected();

        // Checks the bar of currentSelectionID. While that bar is still extending, the TV is left
        // alone and the DoExtand callback from OnEnable moves it instead.
        if (extandSelections[currentSelectionID].isExtand)
            bigTV.targetPosition = bigTVAnchors[selected].position;
    }

    override protected void OnUnselected(int unselected)
    {
        selectionsSprites[unselected].SetSprite(1);
        selectionsTextSprites[unselected].UnSelected();
    }
}
