/*
 * Blends an overlay texture over the camera image. The chosen BlendMode value is used as the
 * shader pass index and intensity is sent as _Intensity. With no shader assigned, the frame is
 * copied unchanged.
 */
using UnityEngine;

namespace Melretra.ImageEffect {
	[ExecuteInEditMode]
	public class ImageOverlayEffect : MonoBehaviour {
	
		#region Variables

		[Range(0.0f, 100.0f)]
		public float intensity;
				
		public BlendMode pass = BlendMode.Multiply;
		
		public Texture overlayTexture;

		public Shader overlayShader;

		private Material _material;
		
		#endregion
		
		#region Properties

		private Material material {
			get {
				if (_material == null && overlayShader != null) {
					_material = new Material(overlayShader);
					_material.hideFlags = HideFlags.HideAndDontSave;
				}
				return _material;
			}
		}


		#endregion

		#region Monobehaviour Functions
		void OnEnable() {

			// The overlay texture is pushed only here, so a new texture takes effect on the next
			// enable.
			if (material != null)
				material.SetTexture ("_OverlayTex", overlayTexture);

		}
	
		void OnDisable() {
			DestroyImmediate(material);
		}

		void OnRenderImage (RenderTexture source, RenderTexture destination){

			if (material == null) {		//If no shader present just copy it
				Graphics.Blit (source, destination);
				return;
			}

			material.SetFloat ("_Intensity", intensity);

			// Pass indices follow the enum order, so AlphaBlend uses pass 4.
			Graphics.Blit (source, destination, material, (int)pass);
		}
	
		#endregion

		public enum BlendMode
		{
			Multiply = 0,
			Divide = 1,
			Substract = 2,
			Add = 3,
			AlphaBlend = 4
		}


	}
}
