/*
 * Holds the in-game pause menu chain: PauseMenu at the top, SettingsMenuPause under it, and
 * ControlsMenuPause and AudioMenuPause under that. Moving between levels works by enabling the
 * target component and disabling the current one. Each OnEnable shows its sprites and turns inputs
 * on, and each OnDisable turns inputs off. Handlers act only on pressedDown. When the mech
 * unpauses, PauseMenu switches off the whole settings branch. Audio volumes are applied live while
 * they are adjusted and are written to the save only on back.
 */
using UnityEngine;
using System.Collections;

public class AudioMenuPause : MenuNav
{
    public SettingsMenuPause    settingsMenu;
    public SpriteRenderer[]		menuSprites;
    public ChangeSprite[]		selectionsTextSprites;
    public AudioBarOption[]		audioBarTab;

    public int					defaultSelection;

    /// <summary>
    /// The order must match audioBarTab and the text sprites: index 0 is music and index 1 is
    /// effects.
    /// </summary>
    private enum audioSettingsSelections
    {
        music = 0, fx

    }

    public AnimationCurve		selectionScaleCurve;
    public float				selectionEffectDuration			= 0.5f;

    void Start()
    {
        activeInputs = true;
        nbSelections = selectionsTextSprites.Length;
        currentSelectionID = defaultSelection;
    }

    void OnEnable()
    {
		foreach (var sprite in menuSprites)
			sprite.enabled = true;
		activeInputs = true;

		nbSelections = selectionsTextSprites.Length;
		// The bars start from the saved volumes each time the page opens. A page closed by
		// unpausing skips OnBack's save, so it reopens at the saved values.
		audioBarTab[0].nbActiveBar = SavesLoader.data.musicVolume;
		audioBarTab[1].nbActiveBar = SavesLoader.data.soundsVolume;
	}

    void OnDisable()
    {
        activeInputs = false;
        foreach (var sprite in menuSprites)
            sprite.enabled = false;
    }

    override protected void OnNext(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.pressedDown)
            return;

        audioSettingsSelections s = (audioSettingsSelections)currentSelectionID;
        switch (s)
        {
            case audioSettingsSelections.music:
                if (debug)
                    Debug.Log("Next: Music !");
                // The bar value changes first and that same value is then sent to the manager, so
                // the sound changes while the player adjusts it.
                audioBarTab[0].nbActiveBar++;
                MechMusicManager.Instance.SetMusicVolume(audioBarTab[0].nbActiveBar);
                break;

            case audioSettingsSelections.fx:
                if (debug)
                    Debug.Log("Next: fx !");
                audioBarTab[1].nbActiveBar++;
                MechSoundsManager.Instance.SetSoundVolume(audioBarTab[1].nbActiveBar);
                break;

            default:
                break;
        }
    }

    override protected void OnPrevious(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.pressedDown)
            return;

        audioSettingsSelections s = (audioSettingsSelections)currentSelectionID;
        switch (s)
        {
            case audioSettingsSelections.music:
                if (debug)
                    Debug.Log("Previous: Music !");
                audioBarTab[0].nbActiveBar--;
                MechMusicManager.Instance.SetMusicVolume(audioBarTab[0].nbActiveBar);
                break;

            case audioSettingsSelections.fx:
                if (debug)
                    Debug.Log("Previous: fx !");
                audioBarTab[1].nbActiveBar--;
                MechSoundsManager.Instance.SetSoundVolume(audioBarTab[1].nbActiveBar);
                break;

            default:
                break;
        }
    }

    override protected void OnDown(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.pressedDown)
            return;

        // Up and down switch between the music and effects rows, while next and previous change
        // the value of the current row.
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
        
        // This is the only path that saves the volumes, after which the page is replaced by
        // settingsMenu.
        SavesLoader.data.musicVolume = audioBarTab[0].nbActiveBar;
        SavesLoader.data.soundsVolume = audioBarTab[1].nbActiveBar;
        SavesLoader.Save();

        enabled = false;

        settingsMenu.enabled = true;
    }

    override protected void OnSelected(int selected)
    {
        selectionsTextSprites[selected].SetSprite(0);
        // Started by name so that StopCoroutine with the same name in OnUnselected can stop it,
        // since stopping by string only affects coroutines that were started by string.
        StartCoroutine("SelectedEffect");
    }

    override protected void OnUnselected(int unselected)
    {
        selectionsTextSprites[unselected].SetSprite(1);
        // The scale is reset to 1 because the pulse may be stopped mid-curve, which would
        // otherwise leave the text at a partial size.
        selectionsTextSprites[unselected].transform.localScale = new Vector3(1,1,1);
        StopCoroutine("SelectedEffect");
    }

    IEnumerator SelectedEffect()
    {
        // Captures the index at the start so that the pulse keeps working on the same entry even
        // if the selection moves before it ends.
        int selectedItem = currentSelectionID;
        float currentTime = 0;
        float orignScale = selectionsTextSprites[selectedItem].transform.localScale.x;

        while (currentTime < selectionEffectDuration)
        {
            // The curve input runs from 0 towards 1 over selectionEffectDuration. With 0.5 s, at
            // 0.25 s the curve is read at 0.5, and its value multiplies the starting scale.
            float scale = selectionScaleCurve.Evaluate(currentTime / selectionEffectDuration) * orignScale;
            selectionsTextSprites[selectedItem].transform.localScale = new Vector3(scale, scale, scale);

            yield return new WaitForFixedUpdate();
            currentTime += Time.deltaTime;
        }

        // Ends on the starting scale, whatever the curve's last value was.
        selectionsTextSprites[selectedItem].transform.localScale = new Vector3(orignScale, orignScale, orignScale);
    }
}

public class ControlsMenuPause : MenuNav
{
    public SettingsMenuPause settingsMenu;

    public SpriteRenderer	controlInfoSprite;

    void Start()
    {
        activeInputs = true;
    }

    void OnEnable()
    {
        activeInputs = true;

        // The controls image is shown only while this page is enabled.
        controlInfoSprite.enabled = true;
    }

    void OnDisable()
    {
        activeInputs = false;

        controlInfoSprite.enabled = false;
    }

    override protected void OnBack(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.pressedDown)
            return;

        enabled = false;

        // Returns to settingsMenu, whose OnEnable shows its own sprites again.
        settingsMenu.enabled = true;
    }
}

public class PauseMenu : MenuNav
{
    public ExtandBar    screen;
    public MechController mech;

    public SettingsMenuPause settingsMenu;
    public ChangeSprite[] selectionsTextSprites;

    public SpriteRenderer[]     pauseScreenSprites;

    private enum pauseSelections
    {
        /// <summary>
        /// OnValidation casts currentSelectionID to this enum, so the order must match
        /// selectionsTextSprites.
        /// </summary>
        remuse = 0, retry, settings, levelSelection
    }

    public AnimationCurve selectionScaleCurve;
    public float selectionEffectDuration = 0.5f;

    private MechSoundsManager.Sound _pauseFX;
    /// <summary>
    /// Created on first read through MechSoundsManager and then kept, so every later read reuses
    /// the same sound.
    /// </summary>
    public MechSoundsManager.Sound pauseFX
    {
        get
        {
            if (_pauseFX == null)
            {
                _pauseFX = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.menu_pause);
            }
            return _pauseFX;
        }
    }

    void Start()
    {
        // Subscribed once in Start, after which OnMechUnpause closes the settings branch each time
        // the mech unpauses.
        mech.OnUnpause += OnMechUnpause;
    }

    /// <summary>
    /// Turning off all three settings components runs their OnDisable, which hides their sprites
    /// and cuts input, so nothing in the settings branch stays open.
    /// </summary>
    void OnMechUnpause()
    {
        settingsMenu.controlsMenu.enabled = false;
        settingsMenu.audioMenu.enabled = false;
        settingsMenu.enabled = false;
    }

    void OnEnable()
    {
        activeInputs = true;

        nbSelections = selectionsTextSprites.Length;

        foreach (var txt in selectionsTextSprites)
            txt.spriteRenderer.enabled = true;

        // Reapplies the highlight and pulse to the stored entry, since OnDisable hid every entry
        // renderer.
        OnSelected(currentSelectionID);
    }

    void OnDisable()
    {
        // Plays whenever this component is disabled, including when it hands over to settingsMenu.
        pauseFX.Play(true);
        activeInputs = false;

        foreach (var txt in selectionsTextSprites)
            txt.spriteRenderer.enabled = false;
    }

    /// <summary>
    /// With hide set to true the background sprites go off, and with false they come back on.
    /// </summary>
    public void HideBackgroundSprites(bool hide)
    {
        foreach (var sprite in pauseScreenSprites)
            sprite.enabled = !hide;
    }

    override protected void OnValidation(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.pressedDown)
            return;

        pauseSelections s = (pauseSelections)currentSelectionID;
        switch (s)
        {
            // Resume and retry both unpause and clear the jump controller's verticalReleased flag.
            // Retry then also kills the mech.
            case pauseSelections.remuse:
                mech.pause = false;
                mech.jumpController.verticalReleased = false;
                break;

            case pauseSelections.retry:
                mech.pause = false;
                mech.jumpController.verticalReleased = false;
                mech.Kill();
                break;

            case pauseSelections.settings:
                settingsMenu.enabled = true;
                enabled = false;
                break;

            case pauseSelections.levelSelection:
                // Physics.gravity is global and outlives the scene load, so it is set back to
                // MechController.gravity before the menu scene loads. The music low-pass is also
                // turned off first.
                Physics.gravity = MechController.gravity;
                MechMusicManager.Instance.LowPass(false);
                Application.LoadLevel("MenuLevels");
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
        // At this top level, a back press does nothing beyond the input check.
        if (t != MenuNavInput.inputType.pressedDown)
            return;
    }

    override protected void OnSelected(int selected)
    {
        selectionsTextSprites[selected].SetSprite(0);
        // The same pulse as in AudioMenuPause, started by name so that OnUnselected can stop it by
        // name.
        StartCoroutine("SelectedEffect");
    }

    override protected void OnUnselected(int unselected)
    {
        selectionsTextSprites[unselected].SetSprite(1);
        selectionsTextSprites[unselected].transform.localScale = new Vector3(1, 1, 1);
        StopCoroutine("SelectedEffect");
    }

    IEnumerator SelectedEffect()
    {
        int selectedItem = currentSelectionID;
        float currentTime = 0;
        float orignScale = selectionsTextSprites[selectedItem].transform.localScale.x;

        while (currentTime < selectionEffectDuration)
        {
            float scale = selectionScaleCurve.Evaluate(currentTime / selectionEffectDuration) * orignScale;
            selectionsTextSprites[selectedItem].transform.localScale = new Vector3(scale, scale, scale);

            yield return new WaitForFixedUpdate();
            currentTime += Time.deltaTime;
        }

        selectionsTextSprites[selectedItem].transform.localScale = new Vector3(orignScale, orignScale, orignScale);
    }
}

public class SettingsMenuPause : MenuNav
{
    /// <summary>
    /// OnValidation casts currentSelectionID to this enum. There is no back entry, so leaving uses
    /// the back input.
    /// </summary>
    private enum SelectionsOptionsMenu
    {
        controls = 0, audio

    }

    public PauseMenu            pauseManager;
    public ControlsMenuPause    controlsMenu;
    public AudioMenuPause       audioMenu;

    public SpriteRenderer[]     settingsSprites;
    public ChangeSprite[]       selectionsTextSprites;

    public int                  defaultSelection;

    public AnimationCurve		selectionScaleCurve;
    public float				selectionEffectDuration			= 0.5f;

    void Start()
    {
        nbSelections = selectionsTextSprites.Length;
        // currentSelectionID is set to defaultSelection only here, so reopening the page keeps
        // whichever entry was last highlighted.
        currentSelectionID = defaultSelection;

        activeInputs = true;
    }

    void OnEnable()
    {
        activeInputs = true;

        nbSelections = selectionsTextSprites.Length;
        foreach (var txt in selectionsTextSprites)
            txt.spriteRenderer.enabled = true;

        foreach (var sprite in settingsSprites)
            sprite.enabled = true;
    }

    void OnDisable()
    {
        activeInputs = false;

        foreach (var txt in selectionsTextSprites)
            txt.spriteRenderer.enabled = false;

        foreach (var sprite in settingsSprites)
            sprite.enabled = false;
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
                // The child page is enabled first. Then the settings background is hidden and this
                // page is disabled, and its OnDisable also hides the entry text.
                controlsMenu.enabled = true;
                foreach (var sprite in settingsSprites)
                    sprite.enabled = false;
                enabled = false;
                break;

            case SelectionsOptionsMenu.audio:
                if (debug)
                    Debug.Log("Validate: Audio !");
                audioMenu.enabled = true;
                foreach (var sprite in settingsSprites)
                    sprite.enabled = false;
                enabled = false;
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

        // Re-enables the pause menu, whose OnEnable restores its highlight, before this page shuts
        // off.
        pauseManager.enabled = true;

        enabled = false;
    }

    override protected void OnSelected(int selected)
    {
        selectionsTextSprites[selected].SetSprite(0);
        // Pulses the highlighted entry with the same coroutine pattern as AudioMenuPause and
        // PauseMenu.
        StartCoroutine("SelectedEffect");
    }

    override protected void OnUnselected(int unselected)
    {
        selectionsTextSprites[unselected].SetSprite(1);
        selectionsTextSprites[unselected].transform.localScale = new Vector3(1, 1, 1);
        StopCoroutine("SelectedEffect");
    }

    IEnumerator SelectedEffect()
    {
        int selectedItem = currentSelectionID;
        float currentTime = 0;
        float orignScale = selectionsTextSprites[selectedItem].transform.localScale.x;

        while (currentTime < selectionEffectDuration)
        {
            float scale = selectionScaleCurve.Evaluate(currentTime / selectionEffectDuration) * orignScale;
            selectionsTextSprites[selectedItem].transform.localScale = new Vector3(scale, scale, scale);

            yield return new WaitForFixedUpdate();
            currentTime += Time.deltaTime;
        }

        selectionsTextSprites[selectedItem].transform.localScale = new Vector3(orignScale, orignScale, orignScale);
    }
}
