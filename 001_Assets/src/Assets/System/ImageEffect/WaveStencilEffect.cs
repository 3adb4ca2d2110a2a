namespace Melretra.ImageEffect
{
	using UnityEngine;
	//-= add this namespace
	using Melretra.ImageEffect.StencilTools;
	
	/// <summary>
	/// Camera image effect that blits through the wave shader and passes it noise, the stencil
	/// texture and the camera offset.
	/// </summary>
	public class WaveStencilEffect : MonoBehaviour
	{
		public Texture NoiseTexture;
		[Range(0.1F, 100F)]
		public float spread = 5;					//-= distance between waves crests
		[Range(0.1F, 100F)]
		public float speed = 5;						//-= speed of wave crests
		[Range(0.1F, 100F)]
		public float disto = 5;						//-= distortion amount
		
		//-= properties for correct work with nex platforms =-
		public float test = 50;
		private Vector3 startPos;
		
		//-= Material shortcut =-
		private static Material _waveMaterial;
		/// <summary>
		/// The shader and material are static, so every instance shares them. They are created on
		/// first access and kept out of scene saving.
		/// </summary>
		private static Shader _myShader = null;
		private static Shader myShader{
			get{ 
				if(_myShader == null)
					_myShader = Shader.Find("Hidden/WaveStencilEffect");
				return _myShader;
			}
		}
		private static Material waveMaterial{
			get{
				if(_waveMaterial == null){
					_waveMaterial = new Material(myShader);
					_waveMaterial.hideFlags = HideFlags.HideAndDontSave;
				}			
				return _waveMaterial;
			}
		}
		
		//-= check if this effect is supported =-
		protected void Start(){
			// Any failed check disables the component, so OnRenderImage no longer runs. In that
			// case startPos stays unset.
			if(!SystemInfo.supportsImageEffects){
				Debug.LogWarning("WaveEffect : Image effects is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}	
			if(!SystemInfo.supportsRenderTextures){
				Debug.LogWarning("WaveEffect : RenderTextures is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}
			if(!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32)){
				Debug.LogWarning("WaveEffect : RenderTextureFormat.ARGB32 is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}
			if (!Shader.Find("Hidden/WaveStencilEffect").isSupported){
				Debug.LogWarning("WaveEffect : ShakeEffectShader is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}
			
			startPos = transform.position;
		}//-= void start()
		
		//-= on enable - share noise texture =-
		protected void OnEnable(){
			// OnEnable runs before Start, so the material can be created before the support
			// checks.
			waveMaterial.SetTexture("_NoiseTex", NoiseTexture);
		}//-= void()
		
		//-= clear materials and textures =-
		protected void OnDisable(){
			if(_myShader){
				_myShader = null;
			}
			if(_waveMaterial){
				DestroyImmediate(_waveMaterial);
				_waveMaterial = null;
			}
		}//-= void OnDisable()
		
		//-= add our effect =-
		protected void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			//-= Note that OnRenderImage will not be called if
			//-= this script is not attached to the camera.
			if(waveMaterial == null){
				Graphics.Blit(source, destination);
				return;
			}
			//-= some shader properties =-
			waveMaterial.SetTexture("_NoiseTex", NoiseTexture);
			waveMaterial.SetTexture("_StencilTex", StencilBuffer.stencilBuffer);
			waveMaterial.SetFloat("_Spread", spread);
			waveMaterial.SetFloat("_Distortion", disto);
			waveMaterial.SetFloat("_Speed", speed);
			// Camera displacement since Start, with x and y divided by test and z left as is.
			// Moving 100 units in x with test 50 gives 2.
			Vector3 pos = transform.position - startPos;
			pos.x /= test;
			pos.y /= test;
			waveMaterial.SetVector("_OffSet", pos);
			Graphics.Blit(source, destination, waveMaterial);
		}//-= void OnRenderImage()
		
	}//-= class
}//-= namespace
