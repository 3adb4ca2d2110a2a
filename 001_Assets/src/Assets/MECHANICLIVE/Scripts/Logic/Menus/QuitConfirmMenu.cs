/*
 * Runs the yes/no quit confirmation over the main menu. Enabling it shows its sprites, raises the
 * filter renderer's _Opacity, turns the music low-pass on and extends the bar. Yes quits the
 * application; no or back reverse those steps and re-enable the main menu only once the bar has
 * retracted. Left/right and up/down both move the selection, and the selected option swaps sprite
 * and plays a scale pulse driven by selectionScaleCurve.
 */
using UnityEngine;
using System.Collections;

public class QuitConfirmMenu : MenuNav
{
    public FadeInOutEffect fadeEffect;
    public ExtandBar extand;
    public MainMenuManager mainMenu;

    public SpriteRenderer filtreRenderer;
    public SpriteRenderer[] menuSprites;
    public ChangeSprite[] selectionsSprites;
    public int defaultSelection = 0;

    public AnimationCurve selectionScaleCurve;
    public float selectionEffectDuration;

    enum SelectionsQuitConfirmMenu
    {
        yes,
        no
    }

    void Start()
    {
        nbSelections = selectionsSprites.Length;
        activeInputs = true;
        foreach (SpriteRenderer s in menuSprites)
            s.enabled = true;
    }

    void OnEnable()
    {
        activeInputs = true;
        foreach (SpriteRenderer s in menuSprites)
            s.enabled = true;

        nbSelections = selectionsSprites.Length;
        // Ramps _Opacity from 0 toward 1 over 0.5 s; the last value written is the last frame's
        // fraction, just under 1.
        StartCoroutine(FilterShow(0.5f));

        currentSelectionID = defaultSelection;

        MechMusicManager.Instance.LowPass(true);
        extand.DoExtand();
    }

    void OnDisable()
    {
        activeInputs = false;

        foreach (SpriteRenderer s in menuSprites)
            s.enabled = false;
    }

    protected override void OnValidation(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.kb)
            return;

        SelectionsQuitConfirmMenu curSelect = (SelectionsQuitConfirmMenu)currentSelectionID;

        switch (curSelect)
        {
            case SelectionsQuitConfirmMenu.yes:
                Debug.Log("Mechanic Escape: Quit");
                // Application.Quit has no effect in the editor, so the log is the visible sign of
                // this choice there.
                Application.Quit();
                break;
            case SelectionsQuitConfirmMenu.no:
                if(debug)
                    Debug.Log("Validate: No !");
                MechMusicManager.Instance.LowPass(false);
                // Inputs go off at once so no further choice is taken while the bar retracts; this
                // component stays enabled until the retract callback runs.
                activeInputs = false;
                StartCoroutine(FilterHide(0.5f));
                extand.DoBackExtand(
                    delegate()
                    {
                        this.enabled = false;
                        mainMenu.enabled = true;
                    }
                );
                break;
        }

    }

    protected override void OnNext(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.kb)
            return;
        currentSelectionID++;
    }

    protected override void OnPrevious(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.kb)
            return;
        currentSelectionID--;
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

        activeInputs = false;
        StartCoroutine(FilterHide(0.5f));
        MechMusicManager.Instance.LowPass(false);
        extand.DoBackExtand(
            delegate()
            {
                this.enabled = false;
                mainMenu.enabled = true;
            }
        );
    }

    protected override void OnSelected(int selected)
    {
        selectionsSprites[selected].SetSprite(0);
        // Started by name so OnUnselected can stop it with StopCoroutine(string).
        StartCoroutine("SelectedEffect");
    }

    protected override void OnUnselected(int unselected)
    {
        selectionsSprites[unselected].SetSprite(1);
        // Scale goes back to 1 because stopping the pulse part-way would leave the sprite at
        // whatever size the curve had reached.
        selectionsSprites[unselected].transform.localScale = new Vector3(1, 1, 1);
        StopCoroutine("SelectedEffect");
    }

    IEnumerator FilterShow(float duration)
    {
        float currentTime = 0;
        while (currentTime < duration)
        {
            filtreRenderer.material.SetFloat("_Opacity", currentTime / duration);
            yield return null;
            currentTime += Time.deltaTime;
        }
    }

    IEnumerator FilterHide(float duration)
    {
        float currentTime = 0;
        while (currentTime < duration)
        {
            // Mirrors FilterShow, ramping _Opacity from 1 down toward 0.
            filtreRenderer.material.SetFloat("_Opacity", 1 - currentTime / duration);
            yield return null;
            currentTime += Time.deltaTime;
        }
    }

    IEnumerator SelectedEffect()
    {
        // The index is captured at the start so the pulse keeps scaling the same sprite if
        // currentSelectionID changes.
        int selectedItem = currentSelectionID;
        float currentTime = 0;
        float orignScale = 1;
        while (currentTime < selectionEffectDuration)
        {
            float scale = selectionScaleCurve.Evaluate(currentTime / selectionEffectDuration) * orignScale;
            selectionsSprites[selectedItem].transform.localScale = new Vector3(scale, scale, scale);
            yield return new WaitForFixedUpdate();
            currentTime += Time.deltaTime;
        }
    }

}
