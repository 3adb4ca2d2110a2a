/*
 * Runs the settings page of the options menu with controls, audio and back entries. Enabling it
 * shows the screen group and extends the screen bar. Validation opens the controls or audio
 * submenu and hides the entry text, while back retracts the screen and re-enables optionManager.
 * Up and down move the selection here.
 */
using UnityEngine;

public class SettingsMenuManager : MenuNav
{

    private enum SelectionsOptionsMenu
    {
        controls = 0, audio, back

    }

    public OptionMenuManager    optionManager;
    public GameObject           mainMenu;

    public ControlsMenuManager  controlsMenu;
    public AudioMenuManager     audioMenu;

    public BigTVOptionBehaviour bigTV;
    public ChangeSprite         titleSprite;

    public SpriteRenderer[]     screenGroupSprites;
    public ExtandBar            screen;
    public ButtonText[]         selectionsTextSprites;

    public int                  defaultSelection;

    void Start()
    {

        // Start and OnEnable both set the count and the default entry, so the page starts on
        // defaultSelection each time it opens.
        nbSelections = selectionsTextSprites.Length;

        currentSelectionID = defaultSelection;

        activeInputs = true;
    }

    void OnEnable()
    {
        activeInputs = true;

        nbSelections = selectionsTextSprites.Length;

        foreach (var txt in selectionsTextSprites)
            txt.sprite.spriteRenderer.enabled = true;

        currentSelectionID = defaultSelection;

        foreach (var sprite in screenGroupSprites)
            sprite.enabled = true;

        // Extends the screen only if it is not already open, as it still is after coming back from
        // a submenu, since validation never retracts it.
        if (!screen.isExtand)
            screen.DoExtand(null);

        titleSprite.SetSprite(1);
    }

    void OnDisable()
    {
        activeInputs = false;

        foreach (var txt in selectionsTextSprites)
            txt.sprite.spriteRenderer.enabled = false;

        // The text renderers are already off at this point. This line also resets the current
        // entry's ButtonText to its unselected state.
        selectionsTextSprites[currentSelectionID].UnSelected();
    }

    override protected void OnValidation(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.pressedDown)
            return;

        SelectionsOptionsMenu s = (SelectionsOptionsMenu)currentSelectionID;
        switch (s)
        {
            case SelectionsOptionsMenu.controls:
                if (debug)
                    Debug.Log("Validate: Controls !");
                controlsMenu.enabled = true;
                // Only the entry text is hidden here. The screen group sprites stay on behind the
                // submenu.
                for (int i = 0; i < selectionsTextSprites.Length; i++)
                    selectionsTextSprites[i].sprite.spriteRenderer.enabled = false;
                enabled = false;
                break;

            case SelectionsOptionsMenu.audio:
                if (debug)
                    Debug.Log("Validate: Audio !");
                audioMenu.enabled = true;
                for (int i = 0; i < selectionsTextSprites.Length; i++)
                    selectionsTextSprites[i].sprite.spriteRenderer.enabled = false;
                enabled = false;
                break;

            case SelectionsOptionsMenu.back:
                if (debug)
                    Debug.Log("Validate: Back !");
                // Passes t along, which is pressedDown in this branch, so OnBack's own guard lets
                // it through.
                OnBack(t);
                break;

            default:
                break;
        }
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

        // The screen sprites go off only once the retract finishes, but optionManager is enabled
        // straight away without waiting for it.
        screen.DoBackExtand(() =>
        {
            foreach (var sprite in screenGroupSprites)
                sprite.enabled = false;
        });

        optionManager.enabled = true;

        enabled = false;
    }

    override protected void OnSelected(int selected)
    {
        selectionsTextSprites[selected].Selected();
    }

    override protected void OnUnselected(int unselected)
    {
        selectionsTextSprites[unselected].UnSelected();
    }
}
