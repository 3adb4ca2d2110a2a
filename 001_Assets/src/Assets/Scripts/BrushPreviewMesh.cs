/*
 * Builds one mesh for a chunk of painted points, each drawn as a unit quad centred on its integer
 * coordinate. UVs map each quad to its pixel in an image sized by the terrain editor's
 * fullImageSizeH and fullImageSizeV. Add and remove mark the chunk stale. RefreshMesh rebuilds
 * only when it is stale, has points and has an editor, and removing the last point destroys the
 * GameObject. Hiding clears the filter while keeping currentMesh, so unhiding restores it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BrushPreviewMesh : MonoBehaviour
{
    [Serializable]
    class point
    {
        [SerializeField]
        public int x;
        [SerializeField]
        public int y;
        [SerializeField]
        public Vector3[] vertices = new Vector3[4];
        /// <summary>
        /// Corner order is bottom-left, top-left, bottom-right, top-right; RefreshMesh's triangle
        /// indices depend on it.
        /// </summary>
        public point(int x, int y)
        {
            this.x = x;
            this.y = y;
            vertices[0] = new Vector3(x - 0.5f, y - 0.5f, 0);
            vertices[1] = new Vector3(x - 0.5f, y + 0.5f, 0);
            vertices[2] = new Vector3(x + 0.5f, y - 0.5f, 0);
            vertices[3] = new Vector3(x + 0.5f, y + 0.5f, 0);
        }
    }

    [HideInInspector]
    [SerializeField]
    MeshFilter _meshFilter;

    [HideInInspector]
    [SerializeField]
    MeshRenderer _meshRenderer;

    [SerializeField]
    [HideInInspector]
    bool m_hidden = false;

    /// <summary>
    /// Mesh owned by this component; it is destroyed when replaced and in OnDestroy.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    Mesh currentMesh;

    [SerializeField]
    [HideInInspector]
    MechanicInfantryTerrainEditor m_terrainEditor;

    [SerializeField]
    [HideInInspector]
    bool updated = true;

    /// <summary>
    /// Duplicates are allowed: AddPoint does no check, each copy gets its own quad, and RemovePoint
    /// removes all matches.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    List<point> pointList = new List<point>();

    public MeshFilter meshFilter
    {
        // Finds or adds the component on first use, so callers never get null.
        get
        {
            if (_meshFilter == null)
            {
                _meshFilter = gameObject.GetComponent<MeshFilter>();
                if (_meshFilter == null)
                {
                    _meshFilter = gameObject.AddComponent<MeshFilter>();
                }
            }
            return _meshFilter;
        }
    }

    public MeshRenderer meshRenderer
    {
        get
        {
            if (_meshRenderer == null)
            {
                _meshRenderer = gameObject.GetComponent<MeshRenderer>();
                if (_meshRenderer == null)
                {
                    _meshRenderer = gameObject.AddComponent<MeshRenderer>();
                }
            }
            return _meshRenderer;
        }
    }

    public bool hidden
    {
        get
        {
            return m_hidden;
        }
        set
        {
            // currentMesh is kept while hidden, so setting false shows the last built mesh again.
            m_hidden = value;
            if (m_hidden)
            {
                meshFilter.sharedMesh = null;
            }
            else
            {
                meshFilter.sharedMesh = currentMesh;
            }
        }
    }

    public MechanicInfantryTerrainEditor terrainEditor
    {
        set
        {
            m_terrainEditor = value;
        }
    }

    void OnDestroy()
    {
        GameObject.DestroyImmediate(currentMesh);
    }

    public void AddPoint(int x, int y)
    {
        point p = new point(x, y);
        pointList.Add(p);
        updated = false;
    }

    /// <summary>
    /// Marks the chunk stale only if a point matched. It returns false once the chunk is empty and
    /// destroyed.
    /// </summary>
    public bool RemovePoint(int x, int y)
    {
        pointList.RemoveAll(p =>
        {
            if (p.x == x && p.y == y)
            {
                updated = false;
                return true;
            }
            return false;
        });
        if (pointList.Count == 0)
        {
            DestroyMe();
            return false;
        }
        return true;
    }

    public void RefreshMesh(Material mat)
    {
        // Without an editor the chunk stays stale, so a later refresh retries.
        if (pointList.Count == 0 || updated || m_terrainEditor == null)
        {
            return;
        }

        Mesh mesh = new Mesh();

        mesh.Clear();

        // Each point uses 4 vertices, 4 UVs and 6 triangle indices.
        Vector3[] vertices = new Vector3[pointList.Count * 4];

        int[] triangles = new int[pointList.Count * 6];

        Vector2[] uvs = new Vector2[pointList.Count * 4];

        int index = 0;
        int t = 0;
        pointList.ForEach(p =>
        {
            // Two triangles per quad, (0,1,2) and (2,1,3) relative to its first vertex. The second
            // point, at index 4 and t 6, gives 4,5,6,6,5,7.
            triangles[t] = index; triangles[t + 1] = index + 1; triangles[t + 2] = index + 2;
            triangles[t + 3] = index + 2; triangles[t + 4] = index + 1; triangles[t + 5] = index + 3;
            t += 6;


            vertices[index] = p.vertices[0];
            // UVs span pixel x to x+1: with fullImageSizeH 100, x 10 maps to u 0.1 through 0.11.
            Vector2 uv1 = new Vector2((float)p.x / m_terrainEditor.fullImageSizeH, (float)p.y / m_terrainEditor.fullImageSizeV);
            Vector2 uv2 = new Vector2((float)(p.x + 1) / m_terrainEditor.fullImageSizeH, (float)(p.y + 1) / m_terrainEditor.fullImageSizeV);
            uvs[index] = uv1;
            index++;
            vertices[index] = p.vertices[1];
            uvs[index] = new Vector2(uv1.x, uv2.y);
            index++;
            vertices[index] = p.vertices[2];
            uvs[index] = new Vector2(uv2.x, uv1.y);
            index++;
            vertices[index] = p.vertices[3];
            uvs[index] = uv2;
            index++;
        });

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.Optimize();
        // The new mesh is swapped in before the old one is destroyed, so a visible filter never
        // points at a destroyed mesh.
        Mesh oldMesh = currentMesh;
        currentMesh = mesh;
        if (!hidden)
        {
            meshFilter.sharedMesh = mesh;
        }
        GameObject.DestroyImmediate(oldMesh);
        meshRenderer.sharedMaterial = mat;
        updated = true;
    }

    /// <summary>
    /// Destroying the GameObject triggers OnDestroy, which frees currentMesh.
    /// </summary>
    public void DestroyMe()
    {
        GameObject.DestroyImmediate(gameObject);
    }

    
}
