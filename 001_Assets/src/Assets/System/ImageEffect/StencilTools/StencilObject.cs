namespace Melretra.ImageEffect.StencilTools
{
	using UnityEngine;
	
	/// <summary>
	/// During the stencil pass, moves the object to layer 7 and swaps in a single-colour material;
	/// afterwards it restores both.
	/// </summary>
	public class StencilObject : MonoBehaviour
	{
		public Color color;
		private Material sourceMaterial;
		private Material replacementMaterial;
		private Renderer targetRenderer;			
		private int oldLayer;
	
		//-= OnEnable =-
		protected void OnEnable(){
			// Subscribed before the renderer check, so OnDisable unsubscribes on every path.
			StencilBuffer.stencilEvent += this.OnStencilBuffering;
			//-= get some components =-	
			targetRenderer = GetComponent<MeshRenderer>();	
			if(targetRenderer == null){
				targetRenderer = GetComponent<SkinnedMeshRenderer>();
			}
			if(targetRenderer == null){
				Debug.LogWarning("StencilObject: No Renderer found. Disabling.");
				enabled = false;
				return;				
			}
			
			//-= replace affected object material =-
			GenerateReplacementMaterial();
		}//-= void OnEnable()
		
		//-= OnDisable =-
		protected void OnDisable(){
			StencilBuffer.stencilEvent -= this.OnStencilBuffering;
			targetRenderer = null;
			DestroyImmediate(replacementMaterial);
			replacementMaterial = null;
		}//-= void OnDisable()
		
		//-= generate our material which will render all object in single color, except occluders =-
		protected void GenerateReplacementMaterial(){
			// Only the renderer's first shared material is kept and restored.
			sourceMaterial = targetRenderer.sharedMaterial;

			string renderTypeTag = sourceMaterial.GetTag("RenderType", true);
			//-= use transparent stencilBuffer material? or opaque? =-
			if(renderTypeTag == "Transparent" || renderTypeTag == "TransparentCutout"){
				GenerateTransparentMaterial();
			}else{ 
				GenerateOpaqueMaterial();
			}
		}//-= void GenerateReplacementMaterial()
		
		//-= generate transparent material =-
		protected void GenerateTransparentMaterial(){
			replacementMaterial = new Material(Shader.Find("Melretra/Stencil/stencilTransparent"));
			replacementMaterial.hideFlags = HideFlags.HideAndDontSave;
			replacementMaterial.SetColor("_Outline", color);				
			//-= copy some properties from source material =-
			replacementMaterial.SetFloat("_Cutoff", 0.2F);	
			replacementMaterial.SetTexture("_MainTex", sourceMaterial.mainTexture);
			replacementMaterial.SetTextureOffset("_MainTex", sourceMaterial.mainTextureOffset);
			replacementMaterial.SetTextureScale("_MainTex",sourceMaterial.mainTextureScale);
		}//-= void GenerateTransparentMaterial()
		
		//-= generate opaque material =-
		protected void GenerateOpaqueMaterial(){
			replacementMaterial = new Material(Shader.Find("Melretra/Stencil/stencilOpaque"));
			replacementMaterial.hideFlags = HideFlags.HideAndDontSave;
			replacementMaterial.SetColor("_Outline", color);	
		}//-= void GenerateOpaqueMaterial()
		
		//-= OnStencilBuffring event =- 
		protected void OnStencilBuffering(bool hightlighing){
			if(hightlighing){
				// Store the layer so the false event can put it back.
				oldLayer = gameObject.layer;
				gameObject.layer = 7;
				targetRenderer.sharedMaterial = replacementMaterial;	
			}else{
				gameObject.layer = oldLayer;
				targetRenderer.sharedMaterial = sourceMaterial;
			}
		}//-= void OnStencilBuffering()
		
	}//-= class
}//-= namespace
