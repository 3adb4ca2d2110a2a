namespace Melretra.ImageEffect.StencilTools
{
	using UnityEngine;
	
	/// <summary>
	/// Builds a quad of the BoxCollider's X/Y size and shows it only while the stencil pass
	/// renders.
	/// </summary>
	public class StencilBoxCollider : MonoBehaviour
	{
		//-= Material shortcut  =-
		private static Material _mat;
		private static Material material{
			get{ 
				if(_mat == null){
					_mat = new Material(Shader.Find("Melretra/Stencil/stencilOpaque"));
					_mat.hideFlags = HideFlags.HideAndDontSave;
					_mat.SetColor("_Outline", Color.green);
				}
				return _mat;
			}
		}

		private GameObject MeshGO;
		
		//-= OnEnable =-
		protected void OnEnable()
		{
			//-= get BoxCollider =-
			BoxCollider box = GetComponent<BoxCollider>();
			if(box == null){					
				Debug.LogWarning("StencilBoxCollider: No BoxCollider found. Disabling.");
				enabled = false;
				return;							
			}			
			
			//-= create child gameObject with mesh to render =-
			GameObject go = new GameObject();
			go.hideFlags = HideFlags.HideAndDontSave;			
						
			//-= create our collider mesh =-
			float width = box.size.x/2;
			float height = box.size.y/2;
			MeshFilter filter = go.AddComponent<MeshFilter>();
			filter.mesh = MeshTools.CreateMesh(-width, width, -height, height, 1, 1, "stencilMesh");
			
			//-= add meshRenderer =-
			MeshRenderer m = go.AddComponent<MeshRenderer>();
			m.sharedMaterial = material;
			
			//-= set collider layer to stencic buffer =-
			go.layer = 1;
			go.transform.parent = transform;
			go.transform.localPosition = box.center;
			go.transform.localEulerAngles = Vector3.zero;
			
			//-= add to stencil event =-
			StencilBuffer.stencilEvent += this.StencilHandle;
			
			MeshGO = go;
		}//-= void()
		
		//-= OnDisable =-
		protected void OnDisable()
		{
			// Unsubscribe before destroying, so StencilHandle is not raised for a destroyed child.
			StencilBuffer.stencilEvent -= this.StencilHandle;
			if(MeshGO != null)
				Destroy(MeshGO.GetComponent<MeshFilter>().sharedMesh);
			Destroy(MeshGO);
		}//-= void()
		
		//-= Stencil Event Hndler =-
		protected void StencilHandle(bool e)
		{
			// Raised with true before the stencil render and false after it.
			MeshGO.SetActive(e);
		}
		
	}//-= class
	
}//-= namespace
