/*
 * Runs the credits screen. Enabling it extends the screen bar, switches the music and starts a
 * loop that cycles creditsInfoSprite through its sprites, fading each one in and out through the
 * _Opacity float of creditAlphaMat. Back or validation (kb only) retracts the bar, hides the
 * screen sprites when the retract finishes, re-enables the options menu, disables this component
 * and sets stopCredit to end the loop.
 */
using UnityEngine;
using System.Collections;

public class CreditsMenuManager : MenuNav {

    public OptionMenuManager optionsMenu;
    public ExtandBar screen;

	public SpriteRenderer[] screenGroupSprite;
	public ChangeSprite titleSprite;
	public ChangeSprite creditsInfoSprite;
    public Material creditAlphaMat;
    public bool stopCredit;

    private int currentCreditImage = 0;

    void OnEnable()
    {
        activeInputs = true;
		creditsInfoSprite.renderer.enabled = true;
        currentCreditImage = 0;
        titleSprite.SetSprite(3);
		
		foreach (SpriteRenderer s in screenGroupSprite)
            s.enabled = true;

        if(!screen.isExtand)
            screen.DoExtand();

        // Drops any credits loop left from an earlier visit before a new one starts at image 0.
        StopAllCoroutines();
        StartCoroutine(StartCredits());
        MechMusicManager.Instance.Transition(MechMusicManager.mechMusic.music_W4, 0.5f);
    }

    void OnDisable()
    {
		creditsInfoSprite.renderer.enabled = false;
        activeInputs = false;
        MechMusicManager.Instance.Transition(MechMusicManager.mechMusic.main_menu, 0.5f);
    }

    protected override void OnValidation(MenuNavInput.inputType t)
    {
        OnBack(t);
    }

    protected override void OnBack(MenuNavInput.inputType t)
    {
        if (t != MenuNavInput.inputType.kb)
            return;

		screen.DoBackExtand(
            delegate()
			{
				foreach (SpriteRenderer s in screenGroupSprite)
					s.enabled = false;
			}
        );
		optionsMenu.enabled = true;
        this.enabled = false;
        stopCredit = true;
    }


    IEnumerator StartCredits()
    {
        stopCredit = false;
        while (!stopCredit)
        {
            // Wraps to the first image after the last one, so the credits repeat until stopCredit
            // is set.
            if (currentCreditImage >= creditsInfoSprite.spriteTab.Length)
            {
                currentCreditImage = 0;
            }

            // stopCredit is checked only between images, so an image already being shown finishes
            // its full fade cycle.
            while (currentCreditImage < creditsInfoSprite.spriteTab.Length && !stopCredit)
            {
                creditsInfoSprite.SetSprite(currentCreditImage);
                yield return StartCoroutine(DisplayCredit(0.7f, 5));
                ++currentCreditImage;
            }
        }
    }

    IEnumerator DisplayCredit(float transiDuration, float duration)
    {
        float currentTime = 0;
        currentTime += transiDuration;
        // Hold time excludes both fades. With 0.7 and 5, the fade in takes 0.7 s and the counter
        // starts at 0.7 and runs until 3.6, a hold of about 2.9 s. The fade out then takes 0.7 s,
        // so each image lasts about 4.3 s.
        duration -= transiDuration * 2;
        yield return StartCoroutine(AlphaChange(0, 1, transiDuration));
        while (currentTime < duration)
        {
            yield return null;
            currentTime += Time.deltaTime;
        }
        yield return StartCoroutine(AlphaChange(1, 0, transiDuration));
    }

    IEnumerator AlphaChange(float from, float to, float duration)
    {
        float currentTime = 0;

        creditAlphaMat.SetFloat("_Opacity", from);

        while (currentTime < duration)
        {
            creditAlphaMat.SetFloat("_Opacity", Mathf.Lerp(from, to, currentTime / duration));
            yield return null;
            currentTime += Time.deltaTime;
        }

        // Writes the exact end value, since the loop exits before currentTime / duration reaches
        // 1.
        creditAlphaMat.SetFloat("_Opacity", to);
    }
}
