namespace Melretra.ImageEffect
{
	using UnityEngine;
	using System.Collections;
	//-= add this namespace
	using Melretra.ImageEffect.StencilTools;
	
	/// <summary>
	/// Camera image effect that shifts the frame by an offset swinging back and forth over time,
	/// masked by StencilBuffer.stencilBuffer. It needs a Camera on the same GameObject.
	/// </summary>
	public class ShakeStencilEffect : MonoBehaviour
	{
		//-= Shader Properties =-
		public Vector2 shakeOffSet = new Vector2(0.006F, 0.01F);	//-= effect horizontal and vertical displacement
		public bool blurEffect = false;								//-= if FALSE, the shake effect works as rolling,
																	//-= otherwise, frames blend to create motion blur.
		public float blurAmount = 0.4F;								//-= only work if blur == TRUE
		public Vector2 speed = new Vector2(0.01F, 0.01F);			//-= effect horizontal and vertical velocity
		private Vector2 currentTime = Vector2.zero;					//-= current shake time
		private bool backH = false;									//-= inverse horizontal direction
		private bool backV = false;									//-= inverse vertical direction
		//-= end of shader properties
		private float stopShakeTime = 0;							//-= for ShakeForTime method
		private RenderTexture accumTexture;							//-= required to store previous frames (used for blurry effect);
		private Camera refCam;										//-= reference to camera component
		
		//-= Shader shortcut =-
		private static Shader _myShader;
		/// <summary>
		/// The shader and the material are static, so every instance shares them.
		/// </summary>
		private static Shader myShader{
			get{ 
				if(!_myShader)
					_myShader = Shader.Find("Hidden/ShakeBlurStencilEffect");
				return _myShader;
			}
		}
		//-= Material shortcut =-
		private static Material _shakeMaterial;
		private static Material shakeMaterial{
			get{
				if(_shakeMaterial == null){
					_shakeMaterial = new Material(myShader);
					_shakeMaterial.hideFlags = HideFlags.HideAndDontSave;
				}			
				return _shakeMaterial;
			}
		}
		
		//-= get the camera reference =-
		protected void Awake(){
			refCam = GetComponent<Camera>();
		}
		
		//-= check if this effect is supported =-
		protected void Start(){
			if(!SystemInfo.supportsImageEffects){
				Debug.LogWarning("ShakeEffect : Image effects is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}	
			if(!SystemInfo.supportsRenderTextures){
				Debug.LogWarning("ShakeEffect : RenderTextures is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}
			if(!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32)){
				Debug.LogWarning("ShakeEffect : RenderTextureFormat.ARGB32 is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}
			if (!myShader.isSupported){
				Debug.LogWarning("ShakeEffect : ShakeEffectShader is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}
		}//-= void start()
		
		//-= clear materials and textures =-
		protected void OnDisable(){
			// Disabling any one instance destroys the shared material for all instances. The
			// getters recreate it on next use.
			if(_myShader){
				_myShader = null;
			}
			if(_shakeMaterial){
				DestroyImmediate(_shakeMaterial);
				_shakeMaterial = null;
			}
			DestroyImmediate(accumTexture);
		}//-= void OnDisable()
		
		//-= add our effect =-
		protected void OnRenderImage(RenderTexture source, RenderTexture destination){
			//-= Note that OnRenderImage will not be called if
			//-= this script is not attached to the camera.
			if(shakeMaterial == null){
				Graphics.Blit(source, destination);
				return;
			}
			//-= create new accumTexture if required
			if(blurEffect){
				// Rebuild the accumulation texture when the camera's pixel size changes. Seeding
				// it with the current frame keeps the first blend from mixing with an empty
				// texture.
				if(accumTexture == null || accumTexture.width != refCam.pixelWidth || accumTexture.height != refCam.pixelHeight){	
					DestroyImmediate(accumTexture);
					accumTexture = new RenderTexture((int)refCam.pixelWidth,(int) refCam.pixelHeight,0);
					accumTexture.hideFlags = HideFlags.HideAndDontSave;
					Graphics.Blit(source, accumTexture);
				}
				// The clamp is written back to the field. With the 0.92 cap, _AccumOrig never
				// falls below 0.08.
				blurAmount = Mathf.Clamp(blurAmount,0,0.92F);
				shakeMaterial.SetTexture("_StencilTex", StencilBuffer.stencilBuffer);
				shakeMaterial.SetTexture("_MainTex", accumTexture);
				shakeMaterial.SetFloat("_AccumOrig", 1F-blurAmount);
				// Offset = shakeOffSet * (currentTime / speed). For example, 0.006 * (0.005 /
				// 0.01) = 0.003. currentTime swings around ±speed, so the ratio stays near -1..1.
				shakeMaterial.SetVector("_ShakeOffset", new Vector2(shakeOffSet.x*(currentTime.x/ speed.x),shakeOffSet.y*(currentTime.y/ speed.y)));
				
				// Blend into accumTexture first, then copy it out, so accumTexture holds this
				// frame for the next blend.
				Graphics.Blit(source, accumTexture, shakeMaterial);
				Graphics.Blit(accumTexture, destination);
			}else{
				shakeMaterial.SetTexture("_StencilTex", StencilBuffer.stencilBuffer);
				shakeMaterial.SetVector("_ShakeOffset", new Vector2(shakeOffSet.x*(currentTime.x/ speed.x),shakeOffSet.y*(currentTime.y/ speed.y)));
				Graphics.Blit(source,destination, shakeMaterial);
			}
			
			//-= inverse horizontal direction =-
			if(currentTime.x > speed.x){
				backH = true;
			}else if(currentTime.x < -speed.x){
				backH = false;
			}
			if(backH){
				currentTime.x -= Time.deltaTime;
			}else{
				currentTime.x += Time.deltaTime;
			}
			
			//-= inverse vertical direction =-	
			if(currentTime.y > speed.y){
				backV = true;
			}else if(currentTime.y < -speed.y){
				backV = false;
			}
			if(backV){
				currentTime.y -= Time.deltaTime;
			}else{
				currentTime.y += Time.deltaTime;
			}
			
		}//-= void OnRenderImage()
		
		//-= shake screen for some time =-
		public void ShakeForTime(float time){
			// With time <= 0 the effect is enabled and no countdown runs, so it stays on until
			// disabled.
			enabled = true;
			if(time > 0){
				stopShakeTime = time;
				// Stopping first makes a new call restart the countdown instead of running two at
				// once.
				StopCoroutine("ShakeForTimeCo");
				StartCoroutine("ShakeForTimeCo");
			}
		}//-= void ShakeForTime()
		
		//-= coroutine to actually shake for time =-
		private IEnumerator ShakeForTimeCo(){
			while(stopShakeTime > 0){
				yield return new WaitForFixedUpdate();
				stopShakeTime -= Time.deltaTime;
			}			
			// Disabling runs OnDisable, which destroys the shared material and accumTexture.
			enabled = false;
			yield return 0;
		}//-= IEnumerator
		
	}//-= class
}//-= namespace
