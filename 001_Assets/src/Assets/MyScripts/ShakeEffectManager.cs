/*
 * Static entry point to one ShakeEffect. shakeEffect must be assigned before StartShake or
 * StopShake is called, or they throw NullReferenceException.
 */
using UnityEngine;

public static class ShakeEffectManager {
	
	#region STATIC METHODS
	
	public static ShakeEffect shakeEffect;
	
	public static void StartShake(ShakeEffect.shakeOptions options = null)
	{
		if (options != null) {
			shakeEffect.options = options;
		}
		shakeEffect.StartShakeInternal ();				
	}
	
	public static void StopShake()
	{
		shakeEffect.enabled = false;
	}
	
	#endregion
	
}
