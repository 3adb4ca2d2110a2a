/*
 * Shakes the image inside a circle around a viewport center, optionally following a target object,
 * with an optional accumulated blur. Awake turns the component off, so it renders only after
 * ShakeForTime enables it. OnEnable checks platform support and the shader, and OnDisable frees
 * the material and the accumulation texture. Each OnRenderImage call sets shader values from the
 * public fields, blits, then advances two ping-pong timers that drive the offset. ShakeForTimeCo
 * turns the component off when its countdown ends.
 */
using UnityEngine;
using System.Collections;

namespace Melretra.ImageEffect {
	
	public class ShakeRoundEffect : MonoBehaviour {

        public GameObject targetObject;
        public bool blurEffect;

        public Vector2 center = new Vector2(0.5f, 0.5f);
		public float radius = 0.2f;
		public float intensity = 1f;
		public Vector2 shakeOffSet = new Vector2(0.006f, 0.01f);
        public float blurAmount = 0.4f;
        /// <summary>
        /// Half-period of the back-and-forth motion in seconds; currentTime swings between about
        /// -speed and +speed.
        /// </summary>
        public Vector2 speed = new Vector2(0.01f, 0.01f);

        private bool backH = false;
        private bool backV = false;
        Vector2 currentTime = Vector2.zero;
        float stopShakeTime;

        RenderTexture accumTexture;
		Camera refCam;

        #region Variables

        public Shader shakeRoundShader;
        private Material _shakeMaterial;

		#endregion

		#region Properties

		/// <summary>
		/// Created on first use, with _Aspect read once from Camera.main rather than from this
		/// component's camera.
		/// </summary>
		private Material shakeMaterial {
			get {
				if (_shakeMaterial == null) {
					_shakeMaterial = new Material(shakeRoundShader);
					_shakeMaterial.SetFloat ("_Aspect", Camera.main.aspect);
					_shakeMaterial.hideFlags = HideFlags.HideAndDontSave;
				}
				return _shakeMaterial;
			}
		}
		

		#endregion

		#region Monobehaviour Functions

		void Awake(){
		
			refCam = GetComponent<Camera>();
			// Disabled here so the effect stays off until ShakeForTime turns it on.
			enabled = false;
		}

		void OnEnable() {
			if (!SystemInfo.supportsImageEffects) 
			{
				Debug.LogWarning("ShakeRoundEffect : Image effects is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}
			
			if (!SystemInfo.supportsRenderTextures) 
			{
				Debug.LogWarning("ShakeRoundEffect : RenderTextures is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}
			
			if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32)) 
			{
				Debug.LogWarning("ShakeRoundEffect : RenderTextureFormat.ARGB32 is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}
			
			// Disable if the shader is missing
			if (shakeRoundShader == null)
			{
				Debug.LogWarning("ShakeRoundEffect : shakeRoundShader is missing! Disabling.");
				enabled = false;
				return;
			}
		}

		void OnDisable ()
		{
			if (_shakeMaterial != null)
			{
				DestroyImmediate(_shakeMaterial);
				_shakeMaterial = null;
			}
			DestroyImmediate(accumTexture);
		}

		// Called by camera to apply image effect
		void OnRenderImage (RenderTexture source, RenderTexture destination){

			if(shakeMaterial == null)
			{
				Graphics.Blit(source, destination);
				Debug.Log("ShakeRoundEffect: ShakeMaterial is not created.");
				return;
			}

            if (targetObject != null)
            {            
                // The target's viewport position overwrites the public center field on every
                // frame.
                Vector3 viewportPoint = refCam.WorldToViewportPoint(targetObject.transform.position);
				center = new Vector2(viewportPoint.x, viewportPoint.y);
            }

            // Copies the frame unchanged whenever the center itself leaves the 0 to 1 viewport
            // range (center.x 1.05, for example), even if part of the circle would still be on
            // screen.
            if (center.x < 0 || center.x > 1 || center.y < 0 || center.y > 1)
            {
                Graphics.Blit(source, destination);
                return;                
            }

			if (blurEffect) {
				//if texture is empty get one
				if(accumTexture == null || accumTexture.width != refCam.pixelWidth || accumTexture.height != refCam.pixelHeight)
				{
					DestroyImmediate(accumTexture);
					accumTexture = new RenderTexture( (int)refCam.pixelWidth, (int)refCam.pixelHeight, 0);
					accumTexture.hideFlags = HideFlags.HideAndDontSave;
					// Filling the new texture with the current frame gives the first blend a full
					// image to mix with.
					Graphics.Blit (source, accumTexture);
				}
				
				// Clamps the field itself, so blurAmount 0.4 sends _AccumOrig 0.6.
				this.blurAmount = Mathf.Clamp(this.blurAmount, 0.0f, 0.92f);
				shakeMaterial.SetTexture ("_MainTex", source);
				shakeMaterial.SetTexture ("_BlurTex", accumTexture);

				shakeMaterial.SetFloat("_AccumOrig", 1.0f - blurAmount);
				shakeMaterial.SetFloat("_Intensity", intensity);
				shakeMaterial.SetVector ("_ShakeOffset", new Vector2(shakeOffSet.x * (currentTime.x / speed.x), shakeOffSet.y * (currentTime.y / speed.y) ) );
				// The center's y is passed as 1 - y, so center (0.3, 0.8) becomes (0.3, 0.2).
				shakeMaterial.SetVector("_CenterRadius", new Vector3(center.x, 1f - center.y, radius));
				
				// Writing into accumTexture and then copying it out keeps this frame as the next
				// frame's _BlurTex.
				Graphics.Blit(source, accumTexture, shakeMaterial);
				Graphics.Blit(accumTexture, destination);			
			}
			else
			{
				shakeMaterial.SetVector ("_ShakeOffset", new Vector2(shakeOffSet.x * (currentTime.x / speed.x), shakeOffSet.y * (currentTime.y / speed.y) ) );
				shakeMaterial.SetVector("_CenterRadius", new Vector3(center.x, 1f - center.y, radius));
				shakeMaterial.SetFloat("_Intensity", intensity);				
				Graphics.Blit(source, destination, shakeMaterial);
			}

			// Ping-pong timer: with speed.x 0.01 and 0.016 s frames, currentTime.x runs 0, 0.016,
			// 0, -0.016, 0, so currentTime / speed can briefly exceed 1.
			if(currentTime.x > speed.x)
			{
				backH = true;			
			}else if(currentTime.x < -speed.x)
			{			
				backH = false;
			}
			if(backH)
			{
				currentTime.x -= Time.deltaTime;
			}
			else
			{
				currentTime.x += Time.deltaTime;
			}
			
			if(currentTime.y > speed.y)
			{
				backV = true;			
			}else if(currentTime.y < -speed.y)
			{			
				backV = false;
			}
			if(backV)
			{
				currentTime.y-= Time.deltaTime;
			}
			else
			{
				currentTime.y+= Time.deltaTime;
			}
					
		}

		#endregion

		#region Public Functions
		
		/// <summary>
		/// Enables the effect. A positive time restarts the countdown from the full value, while
		/// zero or less leaves the shake running until the component is disabled.
		/// </summary>
		public void ShakeForTime(float time)
		{
			enabled = true;
			if(time > 0f)
			{
				stopShakeTime = time;
				StopCoroutine("ShakeForTimeCo");
				StartCoroutine("ShakeForTimeCo");
			}
		}
		
		#endregion
		
		#region Coroutines
		
		/// <summary>
		/// Counts stopShakeTime down after each fixed update and disables the component when it
		/// reaches zero.
		/// </summary>
		IEnumerator ShakeForTimeCo () {
			while (stopShakeTime>0)
			{
				yield return new WaitForFixedUpdate();
				stopShakeTime-= Time.deltaTime;
			}
			
			enabled = false;
			yield return 0;
		}
		#endregion

	}
}
