/*
 * Keeps the object at a fixed viewport point of the main camera, including in the editor. It sets
 * x and y, keeps z, and recomputes only when the camera's aspect changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ViewportPositioning : MonoBehaviour {
    public Vector2 viewportPos = new Vector2(0.5f,0.5f);

    float oldAspect;

    void OnEnable(){
        // Set one below the real aspect so the first Update always sees a change and positions the
        // object.
        oldAspect = Camera.main.aspect - 1f;
    }
    void OnDisable(){

    }

    void Update()
    {
        if (oldAspect != Camera.main.aspect)
        {
            Vector3 result = Camera.main.ViewportToWorldPoint(new Vector3(viewportPos.x, viewportPos.y,0));
            transform.position = new Vector3(result.x,result.y,transform.position.z);
            oldAspect = Camera.main.aspect;
        }
    }

}
