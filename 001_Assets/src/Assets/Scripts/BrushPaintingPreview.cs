/*
 * Keeps a preview of painted points split into 25x25 chunks, each a child GameObject with a
 * BrushPreviewMesh, held in a 2D grid that grows as needed. AddPoint and RemovePoint send a
 * coordinate to its chunk, creating the chunk on demand, and mark the preview stale. RefreshMesh
 * then rebuilds every chunk, and destroys the whole preview once no chunk is left. New chunks copy
 * the current hidden flag and terrain editor, so terrainEditor must be set before points are
 * added. Separately, GenerateColliders replaces a set of child BoxColliders built from rectangles,
 * whose enabled state follows ToggleColliders.
 */
using System;
using UnityEngine;

public class BrushPaintingPreview : MonoBehaviour
{
    /// <summary>
    /// Backing value for hidden; getPreviewMesh also copies it into each chunk it creates.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    bool m_hidden = false;

    /// <summary>
    /// Current collider enabled state; GenerateColliders applies it to colliders it builds later.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    bool collidersToggle = false;

    [HideInInspector]
    [SerializeField]
    MechanicInfantryTerrainEditor m_terrainEditor;

    /// <summary>
    /// Chunk grid indexed by coordinate divided by 25; cells may be null, and the grid grows but
    /// never shrinks.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    previewMeshTabWrapper previewMeshTab = new previewMeshTabWrapper(0, 0);

    /// <summary>
    /// Cleared by any add or remove and set again by RefreshMesh, so unchanged previews skip
    /// rebuilding.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    bool updated = true;

    [HideInInspector]
    [SerializeField]
    GameObject[] colliderTab = new GameObject[0];

    [Serializable]
    class previewMeshTabWrapper : tab2DWrapper<BrushPreviewMesh>
    {
        public previewMeshTabWrapper(int w, int h) : base(w, h) { }
    }

    /// <summary>
    /// Reaches only chunks that already exist; RefreshMesh later sets each chunk's shared material
    /// from its own argument.
    /// </summary>
    public Material previewMaterial
    {
        set
        {
            for (int y = 0; y < previewMeshTab.height; y++)
            {
                for (int x = 0; x < previewMeshTab.width; x++)
                {
                    if (previewMeshTab[x, y] != null)
                    {
                        previewMeshTab[x, y].meshRenderer.material = value;
                    }
                }
            }
        }
    }

    public bool hidden
    {
        get
        {
            return m_hidden;
        }
        // Stores the flag and pushes it to every existing chunk, which clears or restores its
        // mesh.
        set
        {
            m_hidden = value;

            for (int y = 0; y < previewMeshTab.height; y++)
            {
                for (int x = 0; x < previewMeshTab.width; x++)
                {
                    if (previewMeshTab[x, y] != null)
                    {
                        previewMeshTab[x, y].hidden = value;
                    }
                }
            }
        }
    }

    public MechanicInfantryTerrainEditor terrainEditor
    {
        // Only stored; chunks created earlier keep the reference they were given.
        set
        {
            m_terrainEditor = value;
        }
    }

    /// <summary>
    /// Absolute coordinates are passed on because chunk quads and UVs use them directly, not
    /// offsets within the chunk.
    /// </summary>
    public void AddPoint(int x, int y)
    {
        BrushPreviewMesh p = getPreviewMesh(x, y);
        p.AddPoint(x, y);
        updated = false;
    }

    /// <summary>
    /// For example, (60, 10) maps to cell (2, 0); on a 1x1 grid the grid grows to 3x1 with the old
    /// cell copied over.
    /// </summary>
    BrushPreviewMesh getPreviewMesh(int x, int y)
    {
        x = x / 25;
        y = y / 25;
        // Each axis grows only as far as needed, and the larger of the old and required sizes is
        // kept.
        if (x + 1 > previewMeshTab.width || y + 1 > previewMeshTab.height)
        {
            previewMeshTabWrapper newPreviewMeshTab = new previewMeshTabWrapper(x + 1 > previewMeshTab.width ? x + 1 : previewMeshTab.width, y + 1 > previewMeshTab.height ? y + 1 : previewMeshTab.height);
            for (int i = 0; i < newPreviewMeshTab.height; i++)
            {
                for (int j = 0; j < newPreviewMeshTab.width; j++)
                {
                    if (j < previewMeshTab.width && i < previewMeshTab.height)
                    {
                        newPreviewMeshTab[j, i] = previewMeshTab[j, i];
                    }
                }
            }
            previewMeshTab = newPreviewMeshTab;
        }
        // Chunks are created lazily and parented to this object, so they move with it and are
        // destroyed with it.
        if (previewMeshTab[x, y] == null)
        {
            GameObject go = new GameObject("brush_preview_Mesh");
            previewMeshTab[x, y] = go.AddComponent<BrushPreviewMesh>();
            previewMeshTab[x, y].terrainEditor = m_terrainEditor;
            previewMeshTab[x, y].hidden = m_hidden;
            go.transform.parent = transform;
        }

        return previewMeshTab[x, y];
    }


    /// <summary>
    /// If no chunk exists, one is created and then destroys itself at once because it has no
    /// points. Unity's destroyed-object null check then makes the cell read as null.
    /// </summary>
    public void RemovePoint(int x, int y)
    {
        BrushPreviewMesh p = getPreviewMesh(x, y);
        p.RemovePoint(x, y);
        updated = false;
    }

    public void RefreshMesh(Material mat)
    {
        // A refresh with nothing added or removed since the last one does nothing.
        if (updated)
        {
            return;
        }
        bool allNull = true;
        for (int i = 0; i < previewMeshTab.height; i++)
        {
            for (int j = 0; j < previewMeshTab.width; j++)
            {
                if (previewMeshTab[j, i] != null)
                {
                    allNull = false;
                    previewMeshTab[j, i].RefreshMesh(mat);
                }
            }
        }

        // Every cell being null means all chunks removed themselves, so the whole preview object
        // is destroyed.
        if (allNull)
        {
            DestroyMe();
        }

        updated = true;
    }

    /// <summary>
    /// Destroys each chunk first; each chunk's OnDestroy frees its mesh before this GameObject
    /// goes.
    /// </summary>
    public void DestroyMe()
    {
        for (int i = 0; i < previewMeshTab.height; i++)
        {
            for (int j = 0; j < previewMeshTab.width; j++)
            {
                if (previewMeshTab[j, i] != null)
                {
                    previewMeshTab[j, i].DestroyMe();
                }
            }
        }

        GameObject.DestroyImmediate(gameObject);
    }

    /// <summary>
    /// Discards all previous colliders, then creates one child BoxCollider for each square in
    /// gs.squareList.
    /// </summary>
    public void GenerateColliders(MechanicInfantryTerrainEditor.GenerateSquares gs)
    {
        int index = 0;
        for (index = 0; index < colliderTab.Length; index++)
        {
            GameObject.DestroyImmediate(colliderTab[index]);
        }

        colliderTab = new GameObject[gs.squareList.Count];
        index = 0;

        gs.squareList.ForEach(s =>
        {

            GameObject obj = new GameObject("Collider" + (index + 1));
            obj.transform.parent = transform;
            // Treats xmax as exclusive and centres on pixel centres: xmin 2 and xmax 6 give 2 +
            // 3/2 = 3.5. A size of 4 then spans 1.5 to 5.5, matching pixel quads 2 to 5.
            obj.transform.position = new Vector3(s.xmin + (s.xmax - s.xmin - 1f) / 2f, s.ymin + (s.ymax - s.ymin - 1f) / 2f, 0);
            BoxCollider col = obj.AddComponent<BoxCollider>();
            col.size = new Vector3(s.xmax - s.xmin, s.ymax - s.ymin, 1);
            col.enabled = collidersToggle;
            colliderTab[index++] = obj;
            obj.transform.parent = transform;
        });
    }

    public void ToggleColliders(bool b)
    {
        // When the state is unchanged, the collider loop is skipped.
        if(collidersToggle == b)
        {
            return;
        }

        collidersToggle = b;

        for (int i = 0; i < colliderTab.Length; i++)
        {
            colliderTab[i].GetComponent<BoxCollider>().enabled = b;
        }
    }

}
