/*
 * Moves this transform between its starting local position, captured in Awake, and the local
 * origin. DoExtand and DoBackExtand cancel any running motion, store one completion callback and
 * start a delayed coroutine. If the object is inactive, they defer the start to OnEnable instead.
 * The movement coroutines interpolate over duration through moveCurve and call the stored callback
 * at the end. Disabling snaps the transform back to the start position.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Manage the bar extand from center to side script. used by (gameBase/menuManager)
/// </summary>
public class ExtandBar : MonoBehaviour
{
    public float speed;  // extand speed
    public float extandDelay;   // delay before the extand
    public float backExtandDelay;   // delay before the backExtand
    public bool useCurve = false;
    public AnimationCurve moveCurve;

    [Range(0.05f, 0.5f)]
    public float finalPosPrecision = 0.1f;
    public float duration = 0.5f;
	private Vector3 startPos = Vector3.zero;

    public bool extanding = false;
    public bool extandingBack = false;

    private Vector3 targetPos;
    private bool doExtand;
    private OnExtandComplete endDelegate;
    private bool doExtandOnEnable;
    private bool doBackExtandOnEnable;

    private bool endCbCalled = false;

    public delegate void OnExtandComplete();

    public bool isExtand
    {
        get
        {
            // True when local x and y both lie strictly within ±finalPosPrecision of 0; z is not
            // checked. With a precision of 0.1, x = 0.05 counts and x = 0.1 does not.
            return transform.localPosition.x < finalPosPrecision && transform.localPosition.x > -finalPosPrecision
            && transform.localPosition.y < finalPosPrecision && transform.localPosition.y > -finalPosPrecision;
        }
    }

    private void Awake()
    {
		startPos = transform.localPosition;
    }

    private void OnEnable()
    {
        if (doExtandOnEnable)
        {
            StartCoroutine("doExtandWithDelay");
            doExtandOnEnable = false;
        }

        if (doBackExtandOnEnable)
        {
            StartCoroutine("doBackExtandWithDelay");
            doBackExtandOnEnable = false;
        }
    }

    private void OnDisable()
    {
        transform.localPosition = startPos;
        StopCoroutine("doExtandWithDelay");
        doExtand = false;
    }

    public void DoExtand(OnExtandComplete d = null)
    {
        doExtand = false;
        targetPos = Vector3.zero;
		// Jumps back to the start so the extend covers the full path even after an interrupted
		// back-extend; the jump is skipped when the start is the origin.
		if(startPos != Vector3.zero)
			transform.localPosition = startPos;
		// This also ends a back-extend in progress, whose callback is then replaced by d without
		// being called.
		StopAllCoroutines();
        endDelegate = d;
        doBackExtandOnEnable = false;
        // A coroutine cannot start on an inactive object, so the request is flagged and OnEnable
        // starts it later.
        if (gameObject.activeInHierarchy)
            StartCoroutine("doExtandWithDelay");
        else
            doExtandOnEnable = true;
    }

    public void DoBackExtand(OnExtandComplete d = null)
    {
        targetPos = startPos;
		StopAllCoroutines();
        endDelegate = d;
        doExtandOnEnable = false;
        if (gameObject.activeInHierarchy)
            StartCoroutine("doBackExtandWithDelay");
        else
            doBackExtandOnEnable = true;
    }

    public void clearEndDelegate()
    {
        StopCoroutine("doExtandWithDelay");
        StopCoroutine("doBackExtandWithDelay");
        endDelegate = null;
    }


    IEnumerator doExtandWithDelay()
    {
        if (extandDelay > 0)
            yield return new WaitForSeconds(extandDelay);
        StartCoroutine(extandCurve());
        endCbCalled = false;
    }

    IEnumerator doBackExtandWithDelay()
    {
        if (backExtandDelay > 0)
            yield return new WaitForSeconds(backExtandDelay);
        StartCoroutine(extandBackCurve());
        endCbCalled = false;
    }

    IEnumerator extandCurve()
    {
        float currentTime = 0;
        Vector3 distance = transform.localPosition;
        extanding = true;
        while (currentTime < duration)
        {
            float percent = moveCurve.Evaluate(currentTime/duration);
            // distance is the position at the start, so the transform goes from there (percent 0)
            // to targetPos (percent 1). For example, start (4,0,0), a zero target and percent 0.25
            // give (3,0,0).
            transform.localPosition = targetPos + distance * (1-percent);
            yield return null;
            currentTime += Time.deltaTime;
        }
        // The end point equals targetPos only when moveCurve(1) is 1.
        transform.localPosition = targetPos + distance * (1 - moveCurve.Evaluate(1));
        extanding = false;
        if (endDelegate != null)
            endDelegate.Invoke();
    }

    IEnumerator extandBackCurve()
    {
        float currentTime = 0;
        Vector3 distance = targetPos;
        extandingBack = true;
        while (currentTime < duration)
        {
            float percent = moveCurve.Evaluate(1-currentTime / duration);
            // Runs the curve backwards from 1 to 0 and scales targetPos (the start position) by 1
            // - percent. The motion begins at distance * (1 - curve(1)), which is the origin when
            // the curve ends at 1, and heads out to the start position.
            transform.localPosition = distance * (1 - percent);
            yield return null;
            currentTime += Time.deltaTime;
        }
        transform.localPosition = distance * (1 - moveCurve.Evaluate(0));
        extandingBack = false;
        if (endDelegate != null)
            endDelegate.Invoke();
    }


}
