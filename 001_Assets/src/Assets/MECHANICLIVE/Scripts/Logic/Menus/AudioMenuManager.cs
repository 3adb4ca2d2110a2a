/*
 * Drives the audio settings submenu. Enabling it shows its sprites, resets the highlighted row and
 * loads the saved music and sound volumes into two AudioBarOption bars. On the music or fx row,
 * left/right moves that bar by one step and passes the resulting bar count to the music or sound
 * manager. Up/down moves the highlight, and back hands control to the settings menu. Each of the
 * six input handlers returns early unless the input type is kb.
 */
using UnityEngine;

public class AudioMenuManager : MenuNav {
	/**Variables*/
	
    public SettingsMenuManager settingsMenu;
    public SpriteRenderer[] menuSprites;
    public ChangeSprite titleSprite;
    public ButtonText[] selectionsTextSprites;
    /// <summary>
    /// Index 0 is the music bar and index 1 the fx bar, matching the enum order the handlers use.
    /// </summary>
    public AudioBarOption[] audioBarTab;
    public int defaultSelection = 0;

    /// <summary>
    /// Values match currentSelectionID: 0 music, 1 fx, 2 back; selectionsTextSprites is indexed by
    /// the same id.
    /// </summary>
    enum audioSettingsSelections
    {
        music,
        fx,
        back
    }

    /**Functions*/
    void Start()
    {
        activeInputs = true;
        nbSelections = selectionsTextSprites.Length;
        currentSelectionID = defaultSelection;
    }

    void OnEnable()
    {
        foreach (SpriteRenderer s in menuSprites)
            s.enabled = true;

        activeInputs = true;
        nbSelections = selectionsTextSprites.Length;
        currentSelectionID = defaultSelection;
        // The bars take their counts from the save data on every enable; a stored value outside
        // 0..bars.Length leaves the previous count in place.
        audioBarTab[0].nbActiveBar = SavesLoader.data.musicVolume;
        audioBarTab[1].nbActiveBar = SavesLoader.data.soundsVolume;
        titleSprite.SetSprite(4);
    }

    void OnDisable()
    {
        activeInputs = false;

        foreach (SpriteRenderer s in menuSprites)
            s.enabled = false;
        // Clears the highlight of the current row before the menu hides.
        selectionsTextSprites[currentSelectionID].UnSelected();
    }

    protected override void OnValidation(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.kb)
            return;

        // The music and fx rows only log here; back is the only row that acts on validation.
        audioSettingsSelections curSelect = (audioSettingsSelections)currentSelectionID;

        switch (curSelect)
        {
            case audioSettingsSelections.music:
                if (debug)
                    Debug.Log("Validation: Music !");
                break;
            case audioSettingsSelections.fx:
                if (debug)
                    Debug.Log("Validation: Fx !");
                break;
            case audioSettingsSelections.back:
                if (debug)
                    Debug.Log("Validation: Back !");
                OnBack(t);
                break;
        }

    }

    protected override void OnNext(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.kb)
            return;

        audioSettingsSelections curSelect = (audioSettingsSelections)currentSelectionID;

        switch (curSelect)
        {
            case audioSettingsSelections.music:
                if (debug)
                    Debug.Log("Next: Music !");
                // The setter rejects values above bars.Length, so at the top the count stays put
                // and the same volume is sent again (5 bars, 5 active: 5 is sent).
                audioBarTab[0].nbActiveBar++;
                MechMusicManager.Instance.SetMusicVolume(audioBarTab[0].nbActiveBar);
                break;
            case audioSettingsSelections.fx:
                if (debug)
                    Debug.Log("Next: fx !");
                audioBarTab[1].nbActiveBar++;
                MechSoundsManager.Instance.SetSoundVolume(audioBarTab[1].nbActiveBar);
                break;
        }

    }

    protected override void OnPrevious(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.kb)
            return;

        audioSettingsSelections curSelect = (audioSettingsSelections)currentSelectionID;

        switch (curSelect)
        {
            case audioSettingsSelections.music:
                if (debug)
                    Debug.Log("Previous: Music !");
                // At 0 the setter rejects -1, so 0 is sent again.
                audioBarTab[0].nbActiveBar--;
                MechMusicManager.Instance.SetMusicVolume(audioBarTab[0].nbActiveBar);
                break;
            case audioSettingsSelections.fx:
                if (debug)
                    Debug.Log("Previous: fx !");
                 audioBarTab[1].nbActiveBar--;
                 MechSoundsManager.Instance.SetSoundVolume(audioBarTab[1].nbActiveBar);
                break;
        }

    }

    protected override void OnDown(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.kb)
            return;
        currentSelectionID++;
    }

    protected override void OnUp(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.kb)
            return;
        currentSelectionID--;
    }

    protected override void OnBack(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.kb)
            return;
        // Disabling this component runs OnDisable (inputs off, sprites hidden) before the settings
        // menu is enabled.
        this.enabled = false;
        settingsMenu.enabled = true;
    }

    protected override void OnSelected(int selected)
    {
        selectionsTextSprites[selected].Selected();
    }

    protected override void OnUnselected(int unselected)
    {
        selectionsTextSprites[unselected].UnSelected();
    }
}
