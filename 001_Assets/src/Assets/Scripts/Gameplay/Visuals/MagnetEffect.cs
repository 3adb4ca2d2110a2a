/*
 * Builds a scrolling visual for a magnet platform when enabled. It makes a child object whose mesh
 * covers the object's BoxCollider and gives it the shared in or out material from
 * MagnetEffectManager, chosen by the sign of MagnetPlatScript.power on the same object. OnDisable
 * destroys the generated mesh and the child again. Without a BoxCollider it logs a warning and
 * disables itself.
 */
using UnityEngine;
using Melretra;

public class MagnetEffect : MonoBehaviour
{
    void OnEnable()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null)
        {
            Debug.LogWarning("MagnetEffect: No BoxCollider found. Disabling.");
            this.enabled = false;
            return;
        }
        GameObject go = new GameObject("Magnet Effect Mesh");
        MeshFilter meshFilter = go.AddComponent<MeshFilter>();
        meshFilter.mesh = CreateMeshForMagnetEffect();
        go.transform.parent = transform;
        // The child is placed at the box center, raised by 0.35 and pushed to z 3.
        go.transform.localPosition = new Vector3(box.center.x, box.center.y + 0.35f, 3f);
        if(GetComponent<MagnetPlatScript>().power < 0f)
        {
            go.transform.localEulerAngles = Vector3.zero;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = MagnetEffectManager.instance.magnetEffectMatIn;
        }
        else
        {
            go.transform.localEulerAngles = Vector3.zero;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = MagnetEffectManager.instance.magnetEffectMatOut;
        }
        MeshGO = go;
    }
    GameObject MeshGO;

    Mesh CreateMeshForMagnetEffect()
    {
        MeshTools.MeshPart[] parts = new MeshTools.MeshPart[2];
        BoxCollider box = GetComponent<BoxCollider>();
        // The mesh height is the box height minus 0.35, split into a main part and a top strip one
        // unit tall, running from halfHeight - 1 to halfHeight.
        float halfWidth = box.size.x / 2;
        float halfHeight = (box.size.y - 0.35f) / 2f;
        float mul = 3.0f / 5.0f;

        Vector2 uv;
        Vector2 uv2;
        uv = box.size;
        uv2 = box.size;
        uv.y -= 1;
        uv2.y = 1;
        // UVs are the box size divided by 5. uv covers the main part, with one unit taken off its
        // height, and uv2 covers the 1-unit strip. Example: a box of 10 by 6 gives uv (2, 1) and
        // uv2 (2, 0.2).
        uv /= 5;
        uv2 /= 5;

        parts[0] = new MeshTools.MeshPart();
        parts[1] = new MeshTools.MeshPart();


        if(GetComponent<MagnetPlatScript>().power < 0f)
        {
            parts[0].Generate(-halfWidth, halfWidth, -halfHeight, halfHeight - 1, new Vector2(uv.x, uv.y), new Vector2(0, uv2.y), new Vector2(mul, mul), new Vector2(mul, mul));
            parts[1].Generate(-halfWidth, halfWidth, halfHeight - 1, halfHeight, new Vector2(uv2.x, uv2.y), new Vector2(0, 0), new Vector2(mul, mul), new Vector2(mul, 1));
        }
        else
        {
            parts[0].Generate(-halfWidth, halfWidth, -halfHeight, halfHeight - 1, Vector2.zero, new Vector2(uv.x, Mathf.Abs(uv.y - uv2.y)), new Vector2(mul, mul), new Vector2(mul, mul));
            parts[1].Generate(-halfWidth, halfWidth, halfHeight - 1, halfHeight, new Vector2(0, uv.y - uv2.y), new Vector2(uv2.x, uv.y), new Vector2(mul, mul), new Vector2(mul, 1));
        }

        return MeshTools.MeshPart.CreateMeshFromParts(parts);

    }

    void OnDisable()
    {
        if (MeshGO != null)
            Destroy(MeshGO.GetComponent<MeshFilter>().sharedMesh);
        Destroy(MeshGO);
    }
}
