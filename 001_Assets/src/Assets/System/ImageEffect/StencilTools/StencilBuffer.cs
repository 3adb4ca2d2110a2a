namespace Melretra.ImageEffect.StencilTools
{
	using UnityEngine;
	
	//-= stencil buffering event =-
	public delegate void stencilTimeDelegate(bool b);
	
	/// <summary>
	/// Before each render of its camera, renders the listening layers into the static
	/// stencilBuffer, which other effects read.
	/// </summary>
	public class StencilBuffer : MonoBehaviour
	{
		/// <summary>
		/// Static, so one buffer is shared. It is reacquired every frame and is null while
		/// disabled.
		/// </summary>
		public static RenderTexture stencilBuffer;
		public LayerMask listeningLayers;				//-= layers to use for stenciling
		public bool debug = false;						//-= show the buffer
		private Camera refCam;
		private GameObject shaderCameraGO;
		private Camera shaderCamera;
		private bool _stencilUpdated = false;			//-= tells if buffer is updated
		public bool stencilUpdated{ get{ return _stencilUpdated;}}
		
		public static event stencilTimeDelegate stencilEvent;
		
		//-= get the camera reference =-
		protected void Awake(){
			refCam = GetComponent<Camera>();
		}
		
		//-= check if system support this effect =-
		protected void Start()
		{			
			if(!SystemInfo.supportsRenderTextures){
				Debug.LogWarning("stencilBuffer : RenderTextures is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}
			if(!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32)){
				Debug.LogWarning("stencilBuffer : RenderTextureFormat.ARGB32 is not supported on this platform! Disabling.");
				enabled = false;
				return;
			}
			if (!Shader.Find("Melretra/Stencil/stencilOpaque").isSupported){
				Debug.LogWarning("stencilBuffer : stencilOpaque shader is not supported on this platform! Disabling.");
				enabled = false;
				return;				
			}
		}//-= Start()
		
		//-= refresh listening layers =-
		protected void OnEnable(){
			listeningLayers = listeningLayers.value;			
		}

		
		//-= release the buffer and the shader camera =-
		protected void OnDisable(){
			if(stencilBuffer != null){
				RenderTexture.ReleaseTemporary(stencilBuffer);
				stencilBuffer = null;
			}
			DestroyImmediate(shaderCameraGO);
		}
		
		//-= occour before all scene is renered =-
		protected void OnPreRender(){
			// Reset so that OnRenderImage shows the buffer only if it was rendered this frame.
			_stencilUpdated = false;
			//-= Note that OnRenderImage will not be called if
			//-= this script is not attached to the camera.
			if(enabled && gameObject.activeInHierarchy){
				//-= clear buffers if required =-
				if(stencilBuffer != null){
					// Released and reacquired each frame so its size follows the camera's current
					// pixel size.
					RenderTexture.ReleaseTemporary(stencilBuffer);
					stencilBuffer = null;
				}
				stencilBuffer = RenderTexture.GetTemporary((int)GetComponent<Camera>().pixelWidth, (int)GetComponent<Camera>().pixelHeight, 0, RenderTextureFormat.ARGB32);
				
				//-= create a shader camera =-
				if(!shaderCameraGO){
					// The helper camera is disabled so it renders only through the explicit Render
					// call.
					shaderCameraGO = new GameObject(string.Empty, typeof(Camera));
					shaderCameraGO.camera.enabled = false;
					shaderCameraGO.hideFlags = HideFlags.HideAndDontSave;
				}
				if(!shaderCamera){
					 shaderCamera =  shaderCameraGO.GetComponent<Camera>();
				}
				
				//-= send event to hide all but this object =-
				if(stencilEvent != null){
					stencilEvent(true);
				}else{
					// With no subscribers, the buffer is allocated but not rendered, and
					// stencilUpdated stays false.
					return;
				}				
				
				
				//-= copy camera parameters to the shaderCamera =-
				shaderCamera.CopyFrom(refCam);
				
				//-= overwrite basic shader camera properties to render only occluders =-
				shaderCamera.cullingMask = listeningLayers;
				// Override the copied settings: full viewport, VertexLit, no HDR, no occlusion
				// culling. Clearing to transparent black leaves 0 wherever nothing is drawn.
				shaderCamera.rect = new Rect(0F, 0F, 1F,1F);
				shaderCamera.renderingPath = RenderingPath.VertexLit;
				shaderCamera.hdr = false;
				shaderCamera.useOcclusionCulling = false;
				shaderCamera.backgroundColor = new Color(0,0,0,0);
				shaderCamera.clearFlags = CameraClearFlags.Color; 
				shaderCamera.targetTexture = stencilBuffer;
				//-= render the buffer =-
				shaderCamera.Render();
				
				_stencilUpdated = true;
				
				//-= send event to return everything to normal =-
				if(stencilEvent != null){
					// Subscribers restore their layers and materials here.
					stencilEvent(false);
				}
				
			}//-= if(enable)
		}//-= void OnPreRender()
		
		//-= apply our effect =-
		protected void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			// Debug mode shows the stencil buffer in place of the scene.
			if(stencilUpdated && debug){
				Graphics.Blit(stencilBuffer, destination);
			}else{
				Graphics.Blit(source, destination);
			}
			_stencilUpdated = false;		
		}//-= OnRenderImage()
		
	}//-= class
}//-= namespace
