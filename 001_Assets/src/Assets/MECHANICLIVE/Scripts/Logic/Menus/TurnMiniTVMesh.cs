/*
 * Flips target horizontally by negating the x scale captured in Awake, toggling between the
 * mirrored and original scale; enabling restores the original.
 */
using UnityEngine;

public class TurnMiniTVMesh : MonoBehaviour 
{
	public GameObject target;
	private Vector3 originScale;
	
	void Awake()
	{
		originScale = target.transform.localScale; 
	}
	
	void OnEnable()
	{
		target.transform.localScale = originScale;
	}
	
	public void Turn()
	{
		if(target.transform.localScale.x > 0)
		{
			Vector3 inverseScale = originScale;
			inverseScale.x = -inverseScale.x;
			target.transform.localScale = inverseScale;
		}
		else
			target.transform.localScale = originScale;
	}
}
