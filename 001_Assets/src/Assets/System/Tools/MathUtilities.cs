namespace Melretra
{
	using UnityEngine;

	public static class MathUtilities
	{
		public static Vector3 RotateAround2D(this Vector3 point, Vector3 pivot, float degrees)
		{
			float rad = degrees * Mathf.Deg2Rad;
			Vector3 d = point - pivot;
			return pivot + new Vector3(d.x * Mathf.Cos(rad) - d.y * Mathf.Sin(rad), d.x * Mathf.Sin(rad) + d.y * Mathf.Cos(rad), d.z);
		}

		public static bool isInFoV(Vector3 point, float margin)
		{
			Vector3 v = Camera.main.WorldToViewportPoint(point);
			return v.x >= -margin && v.x <= 1 + margin && v.y >= -margin && v.y <= 1 + margin;
		}
	}
}
