using UnityEngine;

public static class MathfUtilities
{
	public static bool Approximately(float a, float b, float tolerance)
	{
		return Mathf.Abs(a - b) <= tolerance;
	}

	public static Vector3 GetHalfRoundedPosition(Vector3 position)
	{
		return new Vector3(Mathf.Round(position.x * 2) / 2, Mathf.Round(position.y * 2) / 2, Mathf.Round(position.z * 2) / 2);
	}
}
