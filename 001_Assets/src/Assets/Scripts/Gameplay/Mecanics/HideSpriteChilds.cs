/*
 * Collects the Renderer of this object and of all its descendants into sprites, then toggles them
 * together. Hide only affects what the last collection, or the inspector, put into the array.
 */
using UnityEngine;
using System.Collections.Generic;

public class HideSpriteChilds : MonoBehaviour {
	public Renderer[] sprites;

	public void GetSpriteRendererInChilds(){
		sprites = getRenderers(transform).ToArray();
	}

	/// <summary>
	/// Depth-first: each child's descendants are added before the parent's own renderer.
	/// </summary>
	List<Renderer> getRenderers(Transform parent){
		List<Renderer> renderers = new List<Renderer>();
		for(int i=0;i<parent.childCount;i++){
			renderers.AddRange(getRenderers(parent.GetChild(i)));
		}
		if(parent.renderer != null){
			renderers.Add(parent.renderer);
		}
		return renderers;
	}

	public void Hide(bool hide){
		foreach(Renderer r in sprites){
			r.enabled = !hide;
		}
	}
}
