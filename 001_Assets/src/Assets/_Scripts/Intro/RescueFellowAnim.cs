/*
 * Plays a one-time slide-in where a sprite moves in from the source transform, stays for
 * showDuration, then slides back out faster and has its renderers turned off. Start runs as a
 * coroutine and stops at once unless the loaded scene index minus one is a multiple of 20.
 * Otherwise it parents this object to the main camera so the animation stays in view.
 */
using UnityEngine;
using System.Collections;

public class RescueFellowAnim : MonoBehaviour {

    public float startDelay = 0.2f;
    public Transform source;
    public GameObject sprite;

    public SpriteRenderer[] sprites;
    
    public AnimationCurve moveCurve;
    public float AnimDuration;
    public float showDuration;
    
    Vector3 originPos;

    IEnumerator Start () {

        // Folds the index into blocks of 20. Scene 21 gives 20, which becomes 0 in world 1, so the
        // animation plays. Scene 22 gives 21, which becomes 1, so it stops. Scene 0 gives -1 and
        // also stops.
        int currentLevel = Application.loadedLevel - 1;
        int currentWorld = 0;
        while (currentLevel > 19)
        {
            currentLevel -= 20;
            currentWorld++;
        }
        if (currentLevel != 0)
            yield break;
        transform.parent = Camera.main.transform;
        

        yield return new WaitForSeconds(startDelay);
        transform.localPosition = new Vector3(8, 4, 1);

        float currentTime = 0;
        Vector3 basePos = sprite.transform.localPosition;
        // Offset in world units from the sprite to the source. A curve value of 0 places the
        // sprite at basePos plus this offset, and a value of 1 places it at basePos.
        Vector3 distance = (source.position - sprite.transform.position);
        foreach (var s in sprites)
            s.enabled = true;
        while (currentTime < AnimDuration)
        {
            float percent = moveCurve.Evaluate(currentTime / AnimDuration);
            sprite.transform.localPosition = basePos + distance * (1 - percent);
            yield return null;
            currentTime += Time.deltaTime;
        }

        sprite.transform.localPosition = basePos;


        yield return new WaitForSeconds(showDuration);


        // Halves the field itself, so the exit takes half as long as the entry.
        AnimDuration /= 2;

        currentTime = 0;
        while (currentTime < AnimDuration)
        {
            float percent = moveCurve.Evaluate(1 - (currentTime / AnimDuration));
            sprite.transform.localPosition = basePos + distance * (1 - percent);
            yield return null;
            currentTime += Time.deltaTime;
        }
        foreach (var s in sprites)
            s.enabled = false;
    }
}
