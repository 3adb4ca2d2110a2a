/*
 * Plays a timed intro before a level. It calls the fade effect's FadeOut and starts loading
 * sceneToLoad in the background, but holds the scene back from activating. After 1.3 s it plays an
 * impact sound, then pops a board sprite whose callback shakes the camera. It finally calls
 * FadeIn, and that fade's end callback switches to the loaded scene.
 */
using UnityEngine;
using System.Collections;

public class WelcomeWorld : MonoBehaviour {
	
    private AsyncOperation asyncOp;

    public SpritePop boardPop;
    public FadeInOutEffect fadeEffect;

    public string sceneToLoad = "level_01_01_build";
    public string sceneToLoadDemo = "level_01_01_build";
    public ShakeEffect.shakeOptions shakeOptions;

    private MechSoundsManager.Sound _impactSound;
    /// <summary>
    /// Created through MechSoundsManager on first access and cached, so Start registers the sound
    /// at most once.
    /// </summary>
    private MechSoundsManager.Sound impactSound
    {
        get
        {
            if (_impactSound == null)
            {
                _impactSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.welcome_world_impact, false);
            }
            return _impactSound;
        }
    }

    private IEnumerator Start()
    {
        fadeEffect.FadeOut(null, true);

        asyncOp = Application.LoadLevelAsync(sceneToLoad);
        // Loading goes on during the animation, but the scene only switches when the FadeIn
        // callback sets this back to true.
        asyncOp.allowSceneActivation = false;

        yield return new WaitForSeconds(1.3f);

        impactSound.Play(true);
        yield return new WaitForSeconds(0.2f);

        boardPop.Pop(new SpritePop.Action(
            delegate
            {
                ShakeEffect.StartShake(shakeOptions);
            }
            ));
        yield return new WaitForSeconds(1.5f);
        fadeEffect.FadeIn(new FadeInOutEffect.endFade(
            delegate
            {
                asyncOp.allowSceneActivation = true;
            }
            ), true);
    }
}
