/*
 * Shows one control-info image under the settings menu; its only option is back, so validation and
 * back both return kb input to the settings menu.
 */
using UnityEngine;

public class ControlsMenuManager : MenuNav
{
    /**Variables*/
    public SettingsMenuManager settingsMenu;
    public ChangeSprite titleSprite;
    public SpriteRenderer controlInfoSprite;
    enum SelectionsControlMenu
    {
        back
    }

    /**Functions*/
    void Start()
    {
        activeInputs = true;
    }

    void OnEnable()
    {
        activeInputs = true;
        controlInfoSprite.enabled = true;
        titleSprite.SetSprite(5);
    }

    void OnDisable()
    {
        activeInputs = false;
        controlInfoSprite.enabled = false;
    }

    protected override void OnValidation(MenuNavInput.inputType t)
    {
        // Goes through OnBack so the kb check there still applies.
        OnBack(t);
    }

    protected override void OnBack(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.kb)
            return;
        this.enabled = false;
        settingsMenu.enabled = true;
    }
}
