/*
 * Runs the title menu. On start it sets the selection count, shows the menu sprites and picks the
 * button prompt sprites by whether any joystick name is reported; each frame it may retrigger idle
 * animations at random. Kb validation either runs the fade and then loads the MenuLevels scene,
 * swaps to the options menu inside a fade, or opens the quit confirmation, and back also opens the
 * confirmation. Selection changes rearrange the option sprites over a ring of anchor transforms.
 */
using UnityEngine;

public class MainMenuManager : MenuNav {
	/**Variables*/
	
    public FadeInOutEffect fadeEffect;
    public OptionMenuManager optionMenu;
    public QuitConfirmMenu confirmQuitMenu;

    public ChangeSprite OKButton;
    public ChangeSprite MOVEButton;
    public ChangeSprite BACKBUtton;
    public ChangeSprite joinTheRebellionButton;

    public Transform[] selectionPos;
    public SpriteRenderer[] menuSprites;
    public SpriteRenderer[] selectionsSprites;
    public Animator[] animatorToRandomReplay;
    public int defaultSelection;

    public float selectionEffectDuration = 0.5f;

    /// <summary>
    /// Time.time of each animator's last replay, parallel to animatorToRandomReplay; allocated in
    /// Start, which Unity runs before the first Update.
    /// </summary>
    private float[] lastAnimReplay;

    static private FadeInOutEffect.endFade et;

    /**Functions*/
    void Start()
    {
        currentSelectionID = defaultSelection;
        nbSelections = selectionsSprites.Length;
        activeInputs = true;

        foreach (SpriteRenderer s in menuSprites)
            s.enabled = true;

        lastAnimReplay = new float[animatorToRandomReplay.Length];

        bool joystickActive = Input.GetJoystickNames().Length > 0;

        joinTheRebellionButton.SetSprite(joystickActive ? 0 : 1);
        joinTheRebellionButton.gameObject.SetActive(true);

        OKButton.gameObject.SetActive(true);
        BACKBUtton.gameObject.SetActive(true);
        MOVEButton.gameObject.SetActive(true);

        MOVEButton.SetSprite(joystickActive ? 0 : 1);
        OKButton.SetSprite(joystickActive ? 0 : 1);
        BACKBUtton.SetSprite(joystickActive ? 0 : 1);
    }

    void OnEnable()
    {
        activeInputs = true;

        foreach (SpriteRenderer s in menuSprites)
            s.enabled = true;

        nbSelections = selectionsSprites.Length;
    }

    void OnDisable()
    {
        activeInputs = false;

        foreach (SpriteRenderer s in menuSprites)
            s.enabled = false;

    }

    void Update()
    {
        for (int i = 0; i < animatorToRandomReplay.Length; i++)
        {
            Animator current = animatorToRandomReplay[i];
            // An animator waits at least 3 s after its last replay, then gets a 1 in 1000 chance
            // each frame: Range(1, 1001) returns 1..1000 and only 1000 passes r > 999.
            if (lastAnimReplay[i] + 3f < Time.time)
            {
                int r = Random.Range(1, 1000+1);
                if (r > 999)
                {
                    current.SetTrigger("ReplayAnim");
                    lastAnimReplay[i] = Time.time;
                }
            }
        }
    }

    protected override void OnValidation(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.kb)
            return;

        // The enum values fix the row order: 0 quit, 1 play, 2 options.
        SelectionsMainMenu curSelect = (SelectionsMainMenu)currentSelectionID;

        switch (curSelect)
        {
            case SelectionsMainMenu.play:
                if (debug)
                    Debug.Log("Validate: Play !");
                // Inputs are cut before the fade so a second validation cannot start another
                // transition.
                this.activeInputs = false;
                fadeEffect.FadeIn(
                    delegate ()
                    {
                        Application.LoadLevel("MenuLevels");
                    }
                    );
                break;
            case SelectionsMainMenu.options:
                if (debug)
                    Debug.Log("Validate: Options !");
                this.activeInputs = false;
                fadeEffect.FadeIn(
                    delegate ()
                    {
                        this.enabled = false;
                        optionMenu.enabled = true;
                        // The swap to the options menu happens in the FadeIn callback, and FadeOut
                        // is started only after it.
                        fadeEffect.FadeOut(null, false);
                    }
                    );
                break;
            case SelectionsMainMenu.quit:
                if (debug)
                    Debug.Log("Validate: Quit !");
                this.activeInputs = false;
                this.enabled = false;
                // Turning the sprites back on after OnDisable hid them keeps the main menu visible
                // while the confirmation shows.
                foreach (SpriteRenderer renderer in menuSprites)
                    renderer.enabled = true;
                confirmQuitMenu.enabled = true;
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

        this.activeInputs = false;
        this.enabled = false;
        foreach (SpriteRenderer renderer in menuSprites)
            renderer.enabled = true;
        confirmQuitMenu.enabled = true;
    }

    protected override void OnSelected(int selected)
    {
        // Each selection change rebuilds the whole ring instead of moving one sprite.
        RefreshSelectPositions();
    }

    /// <summary>
    /// <see cref="MenuNav.OnJKey(MenuNavInput.inputType)"/>
    /// </summary>
    protected override void OnJKey(MenuNavInput.inputType type)
    {
        if (type != MenuNavInput.inputType.kb)
            return;

        Steamworks.SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/app/268240");
    }

    /// <summary>
    /// <see cref="MenuNav.OnKonamiCode(MenuNavInput.inputType)"/>
    /// </summary>
    protected override void OnKonamiCode(MenuNavInput.inputType type)
    {
        // Unlike the other handlers, this one has no kb check, so any input type that triggers it
        // writes the save.
        SavesLoader.data.outfit = 4;
        SavesLoader.Save();
    }

    /// <summary>
    /// Puts the current selection at selectionPos[1] and the following sprites at the next anchors,
    /// wrapping on selectionPos.Length; the second loop runs once and places the sprite before the
    /// current one at selectionPos[0]. For example, with 3 anchors and selection 2, sprite 2 goes
    /// to anchor 1, sprite 0 to anchor 2 and sprite 1 to anchor 0. selectionsSprites needs at least
    /// selectionPos.Length entries.
    /// </summary>
    void RefreshSelectPositions()
    {
        int currentIndex = currentSelectionID;
        for (int i = 1; i < selectionPos.Length; i++)
        {
            selectionsSprites[currentIndex].transform.parent = selectionPos[i];
            selectionsSprites[currentIndex].transform.localPosition = Vector3.zero;
            selectionsSprites[currentIndex].transform.localScale = new Vector3(1, 1, 1);
            currentIndex++;
            if (currentIndex >= selectionPos.Length)
                currentIndex = 0;
        }

        currentIndex = currentSelectionID;
        for (int i = 1; i > 0; i--)
        {
            i--;
            currentIndex--;
            if (currentIndex < 0)
                currentIndex = selectionPos.Length-1;

            selectionsSprites[currentIndex].transform.parent = selectionPos[i];
            selectionsSprites[currentIndex].transform.localPosition = Vector3.zero;
            selectionsSprites[currentIndex].transform.localScale = new Vector3(1, 1, 1);
        }
    }

    enum SelectionsMainMenu
    {
        quit = 0,
        play = 1,
        options = 2
    }
}
