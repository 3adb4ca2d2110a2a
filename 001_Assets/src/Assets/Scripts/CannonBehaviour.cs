/*
 * Slides the canon along its local x axis between 0 and outDistance with eased motion; each call
 * stops any slide already running.
 */
using UnityEngine;

public class CannonBehaviour : MonoBehaviour
{
	public float outDistance;
	public float speed;

	private Transform _transform;

	void Awake()
	{
		_transform = transform;
	}

	public void ShowCanon()
	{
		StopAllCoroutines();
		StartCoroutine("ShowCannonCoroutine");
	}

	public void HideCanonAnim()
	{
		StopAllCoroutines();
		StartCoroutine("HideCanonCoroutine");
	}

	/// <summary>
	/// Only stops a slide in progress, leaving the canon where it is.
	/// </summary>
	public void HideCanon()
	{
		StopAllCoroutines();
	}

	System.Collections.IEnumerator ShowCannonCoroutine()
	{
		float targetX = outDistance;

		while (_transform.localPosition.x < targetX)
		{
			var pos = _transform.localPosition;
			// Each frame covers a speed * deltaTime fraction of the remaining gap, so at speed 5
			// and 0.02 s it moves 10% and slows near the target.
			pos.x = Mathf.Lerp(pos.x, targetX, Time.deltaTime * speed);
			_transform.localPosition = pos;
			yield return null;
		}
	}

	System.Collections.IEnumerator HideCanonCoroutine()
	{
		float targetX = 0;
		
		while (_transform.localPosition.x > targetX)
		{
			var pos = _transform.localPosition;
			pos.x = Mathf.Lerp(pos.x, targetX, Time.deltaTime * speed);
			_transform.localPosition = pos;
			yield return null;
		}
	}
}
