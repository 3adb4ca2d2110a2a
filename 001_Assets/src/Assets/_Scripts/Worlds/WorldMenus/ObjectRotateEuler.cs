namespace Melretra
{
	using UnityEngine;

	public class ObjectRotateEuler : MonoBehaviour
	{
		public Vector3 speed = new Vector3(0, 0, 90);
		public float speed2 = 1;
		public bool rotating;

		public void StartRotate()
		{
			rotating = true;
		}

		public void StopRotate()
		{
			rotating = false;
		}

		void Update()
		{
			if (rotating)
				transform.Rotate(speed * speed2 * Time.deltaTime);
		}
	}
}
