/*
 * Draws up to three halos as a full-screen image effect. Each OnRenderImage call turns each
 * targeted slot's position into a viewport center and sends center, radius, intensity and color to
 * numbered shader properties. It then blits the frame through one material. Slots are claimed with
 * SetHaloOnObject and freed with RemoveHaloOnObject. Awake looks up the shader, and Start caches
 * the camera used for projection.
 */
using UnityEngine;

namespace Melretra.ImageEffect {
	public class FakeHaloEffect : MonoBehaviour {

		#region Variables
		
		Camera _refCam;
		Camera _cam;

		private Shader myShader;

		/// <summary>
		/// Static, so every instance of the component shares this one material.
		/// </summary>
		private static Material m_Material = null;

		[SerializeField]
		private halo[] haloArray = new halo[]
		{
			new halo(),
			new halo(),
			new halo()
		};

		[System.Serializable]
		public class halo
		{
			public GameObject targetObject;
			public Vector3 targetOffset = Vector3.zero;
			public Vector2 center = new Vector2(-3f,-3f);
			public float radius = 0.2f;
			public float intensity = 0.5f;
			public Color color = Color.white;
		}
		
		#endregion
		
		#region Properties
		
		Camera refCam {
			get {
				if (!_refCam) _refCam = GetComponent<Camera>();
				return _refCam;
			}
		}
		
		protected Material material {
			get {
				if (m_Material == null) {
					if(myShader == null)
						return null;

					m_Material = new Material(myShader);
					m_Material.hideFlags = HideFlags.DontSave;
					m_Material.SetFloat("_Aspect", GetComponent<Camera>().aspect);
				}
				return m_Material;
			}
		}
		
		#endregion
		
		#region Monobehaviour Functions

		void Awake(){

			// When the shader lookup fails, the component disables itself, so OnRenderImage never
			// runs without a shader.
			myShader = Shader.Find("Hidden/FakeHaloEffectShader");
			
			// Disable the image effect if the shader is missing
			if (myShader == null)
			{			
				Debug.LogWarning("Fake Halo Shader not found.");
				enabled = false;
				return;
			}
		}
		
		void Start () {
		
			if (material != null) {
				material.SetFloat("_Aspect", GetComponent<Camera>().aspect); 	// Update Screen Aspect ratio
			}
			_cam = GetComponent<Camera>();
						
		}
		
		void OnDisable ()
		{
			if (m_Material)
				DestroyImmediate(m_Material);
		}

		void OnRenderImage (RenderTexture source, RenderTexture destination){

			// Only indices 0 to 2 reach the shader, matching _CenterRadius1 to _CenterRadius3, so
			// slots past index 2 are never sent.
			for (int i = 0; i < haloArray.Length && i < 3; i++) {

				if (haloArray[i].targetObject != null)
					haloArray[i].center = _cam.WorldToViewportPoint(haloArray[i].targetObject.transform.position + haloArray[i].targetOffset);

				// Packs center and radius into one vector with y flipped: center (0.25, 0.8) and
				// radius 0.2 become (0.25, 0.2, 0.2).
				material.SetVector("_CenterRadius" + (i + 1), new Vector3(haloArray[i].center.x, 1f - haloArray[i].center.y, haloArray[i].radius));
				material.SetFloat("_Intensity" + (i + 1), haloArray[i].intensity);
				material.SetColor ("_Color" + (i + 1), haloArray[i].color);
				}
			
			Graphics.Blit (source, destination, material);

		}
		
		#endregion

		#region Public functions

		public void RemoveHaloOnObject(GameObject go){
			for(int i = 0; i < haloArray.Length; i++){
				if(haloArray[i].targetObject == go){
					haloArray[i].targetObject = null;
					// Moves the freed halo's center to (-1, -1), outside the 0 to 1 viewport
					// range.
					haloArray[i].center = new Vector2(-1f, -1f);
				}
			}
		}

		/// <summary>
		/// Claims the first slot with no target and returns its index, or -1 when every slot is
		/// taken. Passing that -1 to getHalo throws IndexOutOfRangeException.
		/// </summary>
		public int SetHaloOnObject(GameObject go){
			for(int i = 0; i < haloArray.Length; i++){
				if(haloArray[i].targetObject == null)
				{
					haloArray[i].targetObject = go;
					return i;
				}
			}
			return -1;
		}

		public halo getHalo(int haloID){
			return haloArray[haloID];
		}

		#endregion

	}
}
