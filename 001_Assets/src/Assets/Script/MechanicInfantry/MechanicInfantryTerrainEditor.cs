/*
 * A scene component for painting a bool cell grid (levelCreationMap) with a square brush and
 * baking it into a static terrain. Painting and erasing change map.map, keep nbPaintedCases in
 * step, and feed each changed cell to a child BrushPaintingPreview. Bake works on a copy of the
 * grid. GenerateSquares splits the full grid into rectangles for box colliders. AnglePatern then
 * clears lone corner cells, the remaining cells are split into rectangles again, and those
 * rectangles plus the corner pieces become one mesh, with four border quads around it. Cell (x, y)
 * is centred on world (x, y, 0), so geometry is shifted by half a cell.
 */
using UnityEngine;
using System.Collections.Generic;

public class MechanicInfantryTerrainEditor : MonoBehaviour 
{
    //Texture of the terrain
    private Material m_groundMat;
    /// <summary>
    /// groundMat is the material chosen in the inspector. m_groundMat keeps the one last pushed to
    /// the preview by RefreshMaterial, so matChanged is true until RefreshMaterial is called again.
    /// </summary>
    public Material groundMat;

    public bool matChanged
    {
        get
        {
            return groundMat != m_groundMat;
        }
    }

    //Gawing class for the preview of the terrain
    [SerializeField]
    [HideInInspector]
    private BrushPaintingPreview m_drawPreview;

    //When it is baked, it put here the new created terrain
    public MechanicInfantryEditorBakedTerrain bakedTerrain;

    /// <summary>
    /// Parent object of the box colliders made by the latest Bake. Bake reassigns it only when the
    /// collider pass finds at least one rectangle, then parents it under the new baked terrain.
    /// </summary>
    public GameObject brushMapColliders;

    //Option used for the brush
    public bool drawEnable = true;
    /// <summary>
    /// Brush radius in cells: DrawAt and EraseAt cover a filled square of side 2 * brushSize - 1
    /// centred on the clicked cell, so 2 gives 3x3 and 1 gives a single cell.
    /// </summary>
    public int brushSize = 2;
    /// <summary>
    /// Width in cells of each of the four quads that AddBorders lays around the baked map.
    /// </summary>
    public int borderSize = 30;

    //The Texture size use for the terrain
    public int fullImageSizeH = 48;
    /// <summary>
    /// Together with fullImageSizeH, the number of cells one copy of the ground texture spans. They
    /// are used as the U and V divisors for terrain and border UVs, so the texture repeats every 48
    /// by 27 cells with these defaults.
    /// </summary>
    public int fullImageSizeV = 27;

    //the layer of the terrain
    public string terrainColliderLayer = "Terrain";

    //Dimension of the current map
    public levelCreationMap map = new levelCreationMap(50, 50); 

    //the grid
    public int gridScale = 5;

    /// <summary>
    /// Colour of every gridScale-th grid line. The other lines use gridLineColor.
    /// </summary>
    public Color gridBorderColor = new Color(0, 255, 0, 0.24f);
    public Color gridLineColor = new Color(255, 255, 255, 0.10f);

    //use for test directly in the editor, is the game
    private GameObject TerrainInGameForTest;

    //patern control if used
    public bool anglePaternActive = true;

    /// <summary>
    /// Hiding only flips the preview flag. Showing first rebuilds the preview mesh with groundMat,
    /// so cells painted while hidden (for example by importTerrain) appear at once. Nothing happens
    /// when the value is unchanged.
    /// </summary>
    public bool hidden
    {
        set
        {
            if (drawPreview.hidden != value)
            {
                if (!value)
                {
                    drawPreview.RefreshMesh(groundMat);
                }

                drawPreview.hidden = value;
            }
        }
        get
        {
            return drawPreview.hidden;
        }
    }
    /// <summary>
    /// Lazily creates the preview as a child GameObject named "Draw Preview" and gives it a back
    /// reference to this editor. m_drawPreview is serialized though hidden from the inspector, so
    /// the same preview is found again instead of a new one being made each time.
    /// </summary>
    private BrushPaintingPreview drawPreview
    {
        get
        {
            if (m_drawPreview == null)
            {
                GameObject newObj = new GameObject("Draw Preview");
                m_drawPreview = newObj.AddComponent<BrushPaintingPreview>();
                m_drawPreview.terrainEditor = this;
                newObj.transform.parent = this.transform;
                
            }
            return m_drawPreview;
        }
    }
    void Start () 
    {

    }

    void OnDestroy()
    {
    }
	
    
	/// <summary>
	/// Draws one line per cell edge, offset by half a cell so lines fall between the integer cell
	/// centres. A map of width w gets w + 1 vertical lines from x = -0.5 to w - 0.5. Lines whose
	/// index is a multiple of gridScale use the border colour. Nothing is drawn while drawing is
	/// disabled or the preview is hidden, and the gizmo colour is restored at the end.
	/// </summary>
	void OnDrawGizmos()
    {
        if (!drawEnable || hidden)
        {
            return;
        }
        Color originalColor = Gizmos.color;

        float hMap = map.map.width;
        float vMap = map.map.height;

        for (float y = 0; y < vMap + 1; ++y)//Horizontal
        {
            if (y % gridScale == 0)
            {
                Gizmos.color = gridBorderColor;
            }
            else
            {
                Gizmos.color = gridLineColor;
            }

            Gizmos.DrawLine(new Vector3(-1, y - 0.5f, 0), new Vector3(hMap, y - 0.5f, 0));
        }

        for (float x = 0; x < hMap + 1; ++x)//Vertical
        {
            if (x % gridScale == 0)
            {
                Gizmos.color = gridBorderColor;
            }
            else
            {
                Gizmos.color = gridLineColor;
            }
            Gizmos.DrawLine(new Vector3(x - 0.5f, -1, 0), new Vector3(x - 0.5f, vMap, 0));
        }
        Gizmos.color = originalColor;
    }

    /**
     * Clear the map
     */
    public void EraseAll()
    {
        // Clears every cell inside w by h, resets the painted count to zero and calls DestroyMe on
        // the preview, so the preview is rebuilt from nothing on later paints.
        for (int y = 0; y < map.h; y++)
        {
            for (int x = 0; x < map.w; x++)
            {
                map.map[x, y] = false;
            }
        }
        map.nbPaintedCases = 0;
        drawPreview.DestroyMe();
    }

    /// <summary>
    /// Paints the centre cell and then, for each ring radius i below brushSize, the four sides of
    /// the square ring of that radius. DrawAtIntern ignores cells already set or outside the map,
    /// so overlaps between rings never double count. The preview mesh is rebuilt once after all
    /// cells are added.
    /// </summary>
    public void DrawAt(int posX, int posY)
    {
        DrawAtIntern(posX, posY);

        // For i = 0 the top and bottom rows are both the centre cell and the side columns run from
        // posY + 1 to posY - 1, which is empty. For i = 1 the ring is the eight cells around the
        // centre. Rings 0..brushSize-1 together fill the square.
        for (int i = 0; i < brushSize; ++i)
        {
            int x = posX - i;
            int y = posY - i;
            for (; x <= posX + i; ++x)
            {
                DrawAtIntern(x, y);
            }
            x = posX - i;
            y = posY + i;
            for (; x <= posX + i; ++x)
            {
                DrawAtIntern(x, y);
            }
            // j = i - 1 keeps the side columns off the rows already covered by the top and bottom
            // edges, so each ring cell is visited once.
            int j = i - 1;
            x = posX - i;
            y = posY - j;
            for (; y <= posY + j; ++y)
            {
                DrawAtIntern(x, y);
            }
            x = posX + i;
            y = posY - j;
            for (; y <= posY + j; ++y)
            {
                DrawAtIntern(x, y);
            }
        }
        drawPreview.RefreshMesh(groundMat);
    }
    /// <summary>
    /// Sets one cell, counts it and hands it to the preview. Out-of-range coordinates and cells
    /// already set return early, which keeps nbPaintedCases equal to the number of set cells.
    /// </summary>
    private void DrawAtIntern(int x, int y)
    {
        if (x < 0 || y < 0 || x >= map.w || y >= map.h)
        {
            return;
        }
        if (map.map[x, y])
        {
            return;
        }
        map.map[x, y] = true;
        map.nbPaintedCases++;
        drawPreview.AddPoint(x, y);
    }

    /// <summary>
    /// Mirror of DrawAt: the same ring walk over the brush square, clearing instead of setting,
    /// then one preview rebuild.
    /// </summary>
    public void EraseAt(int posX, int posY)
    {
        EraseAtIntern(posX, posY);

        for (int i = 0; i < brushSize; ++i)
        {
            int x = posX - i;
            int y = posY - i;
            for (; x <= posX + i; ++x)
            {
                EraseAtIntern(x, y);
            }
            x = posX - i;
            y = posY + i;
            for (; x <= posX + i; ++x)
            {
                EraseAtIntern(x, y);
            }
            int j = i - 1;
            x = posX - i;
            y = posY - j;
            for (; y <= posY + j; ++y)
            {
                EraseAtIntern(x, y);
            }
            x = posX + i;
            y = posY - j;
            for (; y <= posY + j; ++y)
            {
                EraseAtIntern(x, y);
            }
        }
        
        drawPreview.RefreshMesh(groundMat);
    }
    /// <summary>
    /// Only set cells inside the map are removed. The preview point is removed before the cell is
    /// cleared, and the count is decremented but never taken below zero.
    /// </summary>
    private void EraseAtIntern(int x, int y)
    {
        if (x < 0 || y < 0 || x >= map.w || y >= map.h)
        {
            return;
        }
        if (!map.map[x, y])
        {
            return;
        }
        drawPreview.RemovePoint(x, y);
        map.nbPaintedCases += (map.nbPaintedCases > 0) ? -1 : 0;
        map.map[x, y] = false;
    }

    /*Refresh the map with new changes*/
    public void RefreshMap()
    {
        // Rebuilds the preview and the painted count from the grid contents alone. ResizeMap
        // relies on this because map.Resize does not update nbPaintedCases.
        drawPreview.DestroyMe();
        map.nbPaintedCases = 0;
        for (int y = 0; y < map.h; y++)
        {
            for (int x = 0; x < map.w; x++)
            {
                if (map.map[x, y])
                {
                    map.nbPaintedCases += 1;
                    drawPreview.AddPoint(x, y);
                }
            }
        }
        drawPreview.RefreshMesh(groundMat);
    }

    /**Resize map while it is lossless*/
    public void ResizeMap(int w, int h)
    {
        // map.Resize keeps cells that fall outside the new size in its greatestMap, so shrinking
        // and then growing back restores them. RefreshMap then recounts and redraws the preview.
        map.Resize(w, h);
        RefreshMap();
    }

    /**
     * Change material afte inspector call
     */ 
    public void RefreshMaterial()
    {
        // Records the applied material, which clears matChanged, and pushes it to the preview.
        m_groundMat = groundMat;
        this.drawPreview.previewMaterial = m_groundMat;
    }

    /// <summary>
    /// Creates one static child GameObject with a BoxCollider per rectangle, on the layer named by
    /// terrainColliderLayer and named Collider1, Collider2 and so on.
    /// </summary>
    private void AddColliders(GameObject levelBrush, List<mySquare> squares)
    {
        int i = 0;
        squares.ForEach((s) => 
        { 
            GameObject colliderSquare = new GameObject("Collider" + (++i));
            colliderSquare.transform.parent = levelBrush.transform;
            colliderSquare.layer = LayerMask.NameToLayer(terrainColliderLayer);
            colliderSquare.isStatic = true;
            // Rectangle bounds are cell edges and cells are centred on integers, so the centre is
            // xmin + (width - 1) / 2. For xmin = 2 and xmax = 5 this gives x = 3, the middle of
            // cells 2, 3 and 4, and the box is 3 wide and 1 deep.
            colliderSquare.transform.position = new Vector3(s.xmin + (s.xmax - s.xmin - 1) / 2, s.ymin + (s.ymax - s.ymin - 1) / 2, 0);
            var boxCollider = colliderSquare.AddComponent<BoxCollider>();
            boxCollider.size = new Vector3(s.xmax - s.xmin, s.ymax - s.ymin, 1);
        });
    }

    /**
     * Create a real terrain with the paintable material
     */ 
    public void Bake(bool keepOldTerrain = true)
    {
        // Works on a copy so the painted grid stays untouched. GenerateSquares makes its own copy
        // again, so this copy still holds every painted cell when the pattern search runs.
        levelCreationMap map = new levelCreationMap(this.map);
        GenerateSquares squaresGenerator = new GenerateSquares(map);
        
        // Colliders come from the full grid, before angle cells are removed, so corner cells keep
        // a full square collider even though their visual mesh is cut.
        if(squaresGenerator.GenerateLevel())
        {
            brushMapColliders = new GameObject("Colliders");
            AddColliders(brushMapColliders, squaresGenerator.squareList);
        }

        //Special patern
        List<TerrainPatern> terrainPatern = FindPaterns(map.map);
        // Clears each accepted angle cell from the bake copy so the second rectangle pass leaves
        // it out and its shape comes only from the pattern mesh.
        terrainPatern.ForEach((patern) => { patern.RemoveFromMap(map.map); });


        // Second split, without the angle cells; these rectangles form the visual mesh.
        squaresGenerator = new GenerateSquares(map);
        if(squaresGenerator.GenerateLevel())
        {
            // The name is read before the old terrain is renamed, so the new object takes over the
            // previous baked terrain's name, or "BakedTerrain" on the first bake.
            GameObject terrainObj = new GameObject((bakedTerrain != null) ? bakedTerrain.name : "BakedTerrain");
           
            //delete old bake
            if (bakedTerrain != null)
            {
                // The previous bake is renamed with an "Old" suffix. It stays in the scene when
                // keepOldTerrain is true and is destroyed at once otherwise.
                bakedTerrain.name += "Old";
            }
            if (!keepOldTerrain && bakedTerrain != null)
            {
                DestroyImmediate(bakedTerrain.gameObject);
            }

            MeshFilter meshFilter = terrainObj.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = CreateTerrainMesh(squaresGenerator.squareList, terrainPatern, fullImageSizeH, fullImageSizeV);

            MeshRenderer renderer = terrainObj.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = groundMat;

            bakedTerrain = terrainObj.AddComponent<MechanicInfantryEditorBakedTerrain>();

            terrainObj.isStatic = true;

            // The collider parent moves under the new terrain, so moving or deleting the baked
            // terrain carries its colliders with it.
            brushMapColliders.transform.parent = terrainObj.transform;
            
            AddBorders();
        }
        // After a bake, painting is turned off and the preview hidden, so only the baked terrain
        // is visible.
        drawEnable = false;
        hidden = true;
    }

    /*Find pattern for special case (like opposite)*/
    private List<TerrainPatern> FindPaterns(boolTab2DWrapper map)
    {
        // Collects the special corner cells to cut from the rectangle mesh. With anglePaternActive
        // false the list is empty and Bake meshes every cell as part of a rectangle.
        List<TerrainPatern> paternList = new List<TerrainPatern>();
        if (anglePaternActive)
        {
            AnglePatern AnglePatern = new AnglePatern();
            paternList.AddRange(AnglePatern.FindPaternInMap(map));
        }

        return paternList;
    }

    /**
     *  Generate mesh for terrain bake
     */ 
    private Mesh CreateTerrainMesh(List<mySquare> squares, List<TerrainPatern> paternList, int textureSizeH, int textureSizeV)
    {
		// An empty rectangle list gives a null mesh. Pattern pieces are added after the rectangle
		// pieces, and every vertex is then moved by -0.5 in x and y so cell edges line up with the
		// grid lines and colliders. UVs are computed before this shift, from unshifted positions.
		if (squares.Count == 0) {
			return null;
		}
		bool counterClockWise = false;	//not work well
		float xOffSet = -0.5f;
		float yOffSet = -0.5f;
		List<MeshPart> meshPartList = new List<MeshPart>();
		meshPartList.AddRange(getSquaresMeshParts(squares, textureSizeH, textureSizeV, counterClockWise));

		// Each pattern builds its own mesh piece from its cell position and model.
		paternList.ForEach((p) => { meshPartList.Add(p.GetMeshPart(textureSizeH, textureSizeV, counterClockWise)); });
		
		meshPartList.ForEach((part) => 
		{
			for (int i = 0; i < part.vertices.Length; i++) 
			{
				part.vertices[i].x += xOffSet;
				part.vertices[i].y += yOffSet;
			}
		} );
		// Merges all pieces into one mesh. CreateMeshFromParts rebases each part's triangle
		// indices in place.
		return MeshPart.CreateMeshFromParts(meshPartList);
    }

    /**
     * Convert squares to squaresPart and return it
     */ 
	private MeshPart[] getSquaresMeshParts(List<mySquare> squares, int sizeH, int sizeV, bool counterClockWise)
	{
		// One MeshPart per rectangle, in list order, with UVs taken from the rectangle's own
		// corner positions.
		MeshPart[] parts = new MeshPart[squares.Count];
		int i = 0;
		squares.ForEach((s) => { parts[i++] = new MeshPart(s, sizeH, sizeV, counterClockWise);});
		return parts;
	}

	/**
	 * Generate textures for sizes when map > 0 = repeated
	 */ 
    private void AddBorders()
    {
        // Finds where the texture repeat stands at the map's far edges. The subtraction keeps the
        // result in (0, size], so a width of 50 with fullImageSizeH 48 gives 2, while 96 gives 48
        // rather than 0.
        GameObject[] borders = new GameObject[4];
        float sizeH = map.w;
        float sizeV = map.h;

        while(sizeH > fullImageSizeH)
        {
            sizeH -= fullImageSizeH;
        }
        while(sizeV > fullImageSizeV)
        {
            sizeV -= fullImageSizeV;
        }

        // The four quads wrap the map like a pinwheel. Top spans from the left edge past the right
        // edge, right spans from below the bottom up to the top edge, bottom spans from left of
        // the map to the right edge, and left spans from the bottom edge to above the top. Each
        // quad therefore owns one outer corner and the ring has no gaps or overlaps.
        for (int i = 0; i < borders.Length; ++i)
        {
            borders[i] = new GameObject("TerrainSide");

            Mesh mesh = null;
            switch (i)
            {
                // UV offsets are chosen so each border continues the terrain texture. Top starts
                // at v = sizeV (the terrain's top edge), and u = 0 at x = -0.5 matches the
                // terrain's left edge.
                case 0:
                    mesh = CreateMesh(-0.5f, map.w + borderSize - 0.5f, map.h - 0.5f, map.h + borderSize - 0.5f, 0, sizeV, fullImageSizeH, fullImageSizeV, "top");
                    break;
                case 1:
                    // For the right border the u offset is sizeH, the terrain's right edge. The v
                    // offset -(borderSize - 1) makes v reach map.h at y = map.h - 0.5, the
                    // terrain's top edge. For example, with borderSize 30 and map.h 50, v runs
                    // from -29 to 50 before division by fullImageSizeV.
                    mesh = CreateMesh(map.w - 0.5f, map.w + borderSize - 0.5f, -borderSize + 0.5f, map.h - 0.5f, sizeH, -(borderSize - 1), fullImageSizeH, fullImageSizeV, "right");
                    break;
                case 2:
                    mesh = CreateMesh(-borderSize + 0.5f, map.w - 0.5f, -borderSize + 0.5f, -0.5f, -(borderSize - 1), -borderSize + 1, fullImageSizeH, fullImageSizeV, "bottom");
                    break;
                case 3:
                    mesh = CreateMesh(-borderSize + 0.5f, -0.5f, -0.5f, map.h + borderSize - 0.5f, -(borderSize - 1), 0, fullImageSizeH, fullImageSizeV, "left");
                    break;
                default:
                    break;
            }
            
            MeshFilter meshFilter = borders[i].AddComponent<MeshFilter>();
            meshFilter.sharedMesh = mesh;

            MeshRenderer renderer = borders[i].AddComponent<MeshRenderer>();
            renderer.sharedMaterial = groundMat;

            // Border quads are parented to the terrain created by this Bake, so they are replaced
            // or destroyed with it.
            borders[i].transform.parent = bakedTerrain.transform;
        }
    }

    /**
     * generate meshs for the borders
     */ 
    private Mesh CreateMesh(float xmin, float xmax, float ymin, float ymax, float uvXOffset, float uvYOffset, float repeatX, float repeatY, string name)
    {
        // Builds one axis-aligned quad from xmin..xmax by ymin..ymax. UV0 starts at the given
        // offsets and grows by the quad's own width and height, all divided by the repeat size, so
        // texture density matches the terrain. A second UV set spans 0..1 across the quad.
        Mesh mesh = new Mesh();
        mesh.name = name;
        mesh.Clear();
        Vector3[] vertices = new Vector3[4];
        int[] triangles = new int[6];
        Vector2[] uvs = new Vector2[4];
        Vector2[] uv1 = new Vector2[4];

        float uvOffX = uvXOffset;
        float uvOffY = uvYOffset;
        // Far-edge UV before scaling is extent plus offset. For the left border, the extent is
        // borderSize - 1 and the offset is -(borderSize - 1), so u is 0 at x = -0.5, matching the
        // terrain's left edge.
        float uvImageX = (xmax - xmin) + uvOffX;
        float uvImageY = (ymax - ymin) + uvOffY;

        // Dividing by the repeat size turns cell units into texture repeats. For example, 2 cells
        // with a 48-cell repeat gives u = 2/48.
        uvOffX = uvOffX / repeatX;
        uvOffY = uvOffY / repeatY;
        uvImageX = uvImageX / repeatX;
        uvImageY = uvImageY / repeatY;

        
        // Vertex layout by position: 0 = (xmin, ymin), 1 = (xmin, ymax), 2 = (xmax, ymin), 3 =
        // (xmax, ymax). The triangles are 0-1-2 and 2-1-3.
        triangles[0] = 0;
        triangles[1] = 1;
        triangles[2] = 2;
        triangles[3] = 2;
        triangles[4] = 1;
        triangles[5] = 3;
        //Vertice Index :
        //2   3
        //0   1
        //top left
        vertices[0] = new Vector3(xmin, ymin, 0);
        uvs[0] = new Vector2(uvOffX, uvOffY);
        uv1[0] = new Vector2(0, 0);

        //top right
        vertices[1] = new Vector3(xmin, ymax, 0);
        uvs[1] = new Vector2(uvOffX, uvImageY);
        uv1[1] = new Vector2(0, 1);

        //bottom left
        vertices[2] = new Vector3(xmax, ymin, 0);
        uvs[2] = new Vector2(uvImageX, uvOffY);
        uv1[2] = new Vector2(1, 0);

        //bottom right
        vertices[3] = new Vector3(xmax, ymax, 0);
        uvs[3] = new Vector2(uvImageX, uvImageY);
        uv1[3] = new Vector2(1, 1);

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.uv1 = uv1;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();

        return mesh;
    }

    /**
     *  Import terrain from game
     */ 
    public void importTerrain(LayerMask layer)
    {
        // Rebuilds the painted grid from existing scene geometry. Each cell centre is probed with
        // a ray starting at z = -10 and pointing along +z for 100 units, filtered by layer. Cells
        // with a hit are painted without rebuilding the preview per cell.
        EraseAll();
        GameObject terrain = null;
        for (int i = 0; i < map.h; ++i)
        {
            for (int j = 0; j < map.w; ++j)
            {
                //its going to hit something, we are seeking any collision in direction OUT. But in this case, is IN (because camera z>0)
                RaycastHit hit;
                // Each hit remembers the object it hit, so after the loops terrain holds the last
                // hit object in row-major order.
                if (Physics.Raycast(new Ray(new Vector3(j, i, -10), new Vector3(0, 0, 1)), out hit, 100, layer))
                {
                    terrain = hit.transform.gameObject;
                    DrawAtIntern(j, i);
                }
            }
        }
        // The preview mesh is rebuilt only when visible; the hidden setter rebuilds it later when
        // shown.
        if (!hidden)
        {
            drawPreview.RefreshMesh(groundMat);
        }

        if (terrain == null)
        {
            return;
        }

        //use for bake
        while (terrain.transform.parent != null)
        {
            terrain = terrain.transform.parent.gameObject;
        }
        // Walks from the hit object up to its root. If that root carries the baked terrain
        // component, it becomes bakedTerrain and is deactivated so the next Bake can rename or
        // replace it. If no ray hit anything, bakedTerrain is left unchanged.
        bakedTerrain = terrain.GetComponent<MechanicInfantryEditorBakedTerrain>();
        if (bakedTerrain != null)
        {
            bakedTerrain.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A piece of mesh with parallel vertex and UV arrays and triangle indices local to the piece.
    /// CreateMeshFromParts concatenates pieces and rebases the indices.
    /// </summary>
    [System.Serializable]
    private class MeshPart
    {
        public int[] triangles;
        public Vector3[] vertices;
        public Vector2[] uvs;

        public MeshPart()
        {
        }

        /// <summary>
        /// Deep copy: all three arrays are duplicated, so changes to the copy leave the source
        /// alone.
        /// </summary>
        public MeshPart(MeshPart o)
        {
            vertices = new Vector3[o.vertices.Length];
            o.vertices.CopyTo(vertices, 0);
            triangles = new int[o.triangles.Length];
            o.triangles.CopyTo(triangles, 0);
            uvs = new Vector2[o.uvs.Length];
            o.uvs.CopyTo(uvs, 0);
        }

        /// <summary>
        /// Keeps the given arrays by reference without copying.
        /// </summary>
        public MeshPart(int[] _triangles, Vector3[] _vertices, Vector2[] _uvs)
        {
            vertices = _vertices;
            triangles = _triangles;
            uvs = _uvs;
        }


        /// <summary>
        /// Quad for one rectangle with vertices 0 = (xmin, ymax), 1 = (xmin, ymin), 2 = (xmax,
        /// ymin), 3 = (xmax, ymax). The flag only picks which of the two triangle index orders is
        /// used.
        /// </summary>
        public MeshPart(mySquare s, int sizeH, int sizeV, bool counterClockWise)
        {
            triangles = new int[6];
            vertices = new Vector3[4];
            uvs = new Vector2[4];

			if (counterClockWise) {
				triangles [0] = 0;
				triangles [1] = 1;
				triangles [2] = 3;
				triangles [3] = 3;
				triangles [4] = 1;
				triangles [5] = 2;
			} else {
				triangles [0] = 0;
				triangles [1] = 3;
				triangles [2] = 1;
				triangles [3] = 3;
				triangles [4] = 2;
				triangles [5] = 1;
			}

            // Positions are in cell units, not yet shifted by the half-cell offset that
            // CreateTerrainMesh applies later.
            vertices[0] = new Vector3(s.xmin, s.ymax, 0);
            vertices[1] = new Vector3(s.xmin, s.ymin, 0);
            vertices[2] = new Vector3(s.xmax, s.ymin, 0);
            vertices[3] = new Vector3(s.xmax, s.ymax, 0);

            // UVs are world position divided by the repeat size, so adjacent rectangles sample one
            // continuous tiled texture. For example, x = 24 with sizeH = 48 gives u = 0.5.
            for (int i = 0; i < this.uvs.Length; ++i)
            {
                uvs[i] = new Vector2(vertices[i].x / sizeH, vertices[i].y / sizeV);
            }
        }

        /// <summary>
        /// Concatenates pieces in enumeration order. Before a part is appended, its indices are
        /// shifted by the count of vertices already collected (the UV count, which grows in step
        /// with the vertices), so index 0 of the second part points past the first part's vertices.
        /// </summary>
        public static Mesh CreateMeshFromParts(IEnumerable<MeshPart> partsArray)
        {
            Mesh mesh = new Mesh();

            //get total lenghts
            List<Vector3> verticesTogether = new List<Vector3>();
            List<int> trianglesTogether = new List<int>();
            List<Vector2> uvTogether = new List<Vector2>();

            var enumerator = partsArray.GetEnumerator();
            while (enumerator.MoveNext())
            {
                MeshPart part = enumerator.Current;

                for (int i = 0; i < part.triangles.Length; ++i)
                {
					// Rebasing writes into the part's own triangle array, so a MeshPart passed
					// here should not be merged a second time.
					part.triangles[i] += uvTogether.Count;
                }

                verticesTogether.AddRange(part.vertices);
                uvTogether.AddRange(part.uvs);
                trianglesTogether.AddRange(part.triangles);
            }

            mesh.Clear();
            mesh.vertices = verticesTogether.ToArray();
            mesh.uv = uvTogether.ToArray();
            mesh.triangles = trianglesTogether.ToArray();
            mesh.RecalculateNormals();
            return mesh;
        }
    }

    /// <summary>
    /// Axis-aligned rectangle in cell-edge coordinates, with max bounds exclusive: xmin 2 and xmax
    /// 5 covers cells 2, 3 and 4. width and height are filled only by the two non-default
    /// constructors.
    /// </summary>
    [System.Serializable]
    public class mySquare
    {
        [SerializeField]
        public float xmin;
        [SerializeField]
        public float xmax;
        [SerializeField]
        public float ymin;
        [SerializeField]
        public float ymax;
        [SerializeField]
        public float width;
        [SerializeField]
        public float height;

        public mySquare()
        {
        }

        /// <summary>
        /// Stores the bounds and derives width and height from them.
        /// </summary>
        public mySquare(float xmin, float xmax, float ymin, float ymax)
        {
            this.xmin = xmin;
            this.xmax = xmax;
            this.ymin = ymin;
            this.ymax = ymax;
            this.width = this.xmax - this.xmin;
            this.height = this.ymax - this.ymin;
        }

        /// <summary>
        /// Copy constructor. A null source leaves every field at zero.
        /// </summary>
        public mySquare(mySquare s)
        {
            if (s == null)
            {
                return;
            }
            this.xmin = s.xmin;
            this.xmax = s.xmax;
            this.ymin = s.ymin;
            this.ymax = s.ymax;
            this.width = this.xmax - this.xmin;
            this.height = this.ymax - this.ymin;
        }
    }

    /**
     * Use to Generate a complete level squares
     */ 
    [System.Serializable]
    public class GenerateSquares
    {
        //delegate use for matching brush
        private delegate bool matchBrush(int brush);
        /// <summary>
        /// Cell coordinate of the current rectangle's bottom-left corner.
        /// </summary>
        private struct pos_t
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Rectangles found by the last GenerateLevel, in discovery order; limits is their combined
        /// bounding box, or null when none was found.
        /// </summary>
        public List<mySquare> squareList = new List<mySquare>();
        public mySquare limits;

        private levelCreationMap map;
        private pos_t origin;
        private int oldLenght;
        private int upCount;
        private matchBrush match;
        
        /// <summary>
        /// Takes a copy of the map because CloseSquare clears cells as rectangles are cut out,
        /// which leaves the caller's grid intact.
        /// </summary>
        public GenerateSquares(levelCreationMap mapSource)
        {
            this.map = new levelCreationMap(mapSource);
        }
        
        /*
         * Find and generate Squares
         */ 
        public bool GenerateLevel()
        {
            // Greedy split: take the lowest-row, leftmost set cell, measure its run to the right,
            // grow upward while each row's run from the same x has the same length, then cut that
            // rectangle out and repeat. Each pass clears at least the origin cell, so the loop
            // ends.
            squareList.Clear();
            this.limits = null;
            while (FindOrigin())
            {
                upCount = 0;
                oldLenght = -1;
                // The first row's run length becomes oldLenght; later rows are compared against
                // it.
                GetLenght();
                // Rows 0 1 1 1, 0 1 1 1, 0 1 1 0 from the bottom: origin (1,0) with length 3; row
                // 1 also has 3, so it is added; row 2 has 2, so the rectangle closes at x 1..4, y
                // 0..2. The next pass starts at (1,2) with length 2.
                while (StepUp())
                {
                    if (GetLenght() == false)
                    {
                        break;
                    }
                }
                // When the loop stops, upCount equals the number of accepted rows, whether StepUp
                // or GetLenght ended it.
                CloseSquare();
            }
            // False only when the map had no set cell.
            return (squareList.Count != 0);
        }

        /// <summary>
        /// Row-major scan from y = 0 and x = 0, so origins are found bottom-up and left to right.
        /// </summary>
        private bool FindOrigin()
        {
            for (int y = 0; y < map.h; y++)
            {
                for (int x = 0; x < map.w; x++)
                {
                    if (map.map[x, y])
                    {
                        this.origin.x = x;
                        this.origin.y = y;
                        return true;
                    }                    
                }
            }
            return false;
        }

        /// <summary>
        /// Counts consecutive set cells from origin.x in row origin.y + upCount, up to the map
        /// edge. It returns false without updating oldLenght when the count differs, so the closed
        /// rectangle keeps the width of the rows already accepted.
        /// </summary>
        private bool GetLenght()
        {
            int leghtCount = 0;
            for (int x = this.origin.x; x < map.w; x++)
            {
                if (map.map[x, this.origin.y + this.upCount] == false)
                {
                    break;
                }
                leghtCount++;
            }
            if (oldLenght != -1 && oldLenght != leghtCount)
            {
                return false;
            }
            oldLenght = leghtCount;
            return true;
        }

        /// <summary>
        /// Advances one row and refuses it if it lies past the map top, if the cell above the
        /// origin is empty, or if the cell just left of the origin in that row is set. In the last
        /// case the row continues leftwards, and it is left for a later rectangle whose origin lies
        /// further left.
        /// </summary>
        private bool StepUp()
        {
            upCount++;            
            if (this.origin.y + upCount >= map.h || //fin de map
                map.map[this.origin.x, this.origin.y + upCount] == false ||    //vers le haut
                ((this.origin.x != 0) && (map.map[this.origin.x - 1, this.origin.y + upCount]))) //Test diagonales
            {
                return false;
            }
            return true;
        }

        /**
         *  Add a level square to list and delete it from the map
         */ 
        private void CloseSquare()
        {
            // Rectangle bounds: width is the agreed run length and height the number of accepted
            // rows, with the max values exclusive.
            mySquare s = new mySquare();
            s.xmin = this.origin.x;
            s.xmax = s.xmin + this.oldLenght;
            s.ymin = this.origin.y;
            s.ymax = s.ymin + this.upCount;
            // limits starts as a copy of the first rectangle and then widens to include each later
            // one.
            if (this.limits == null)
            {
                this.limits = new mySquare(s);
            }
            else
            {
                this.limits.xmin = (this.limits.xmin > s.xmin) ? s.xmin : this.limits.xmin;
                this.limits.xmax = (this.limits.xmax < s.xmax) ? s.xmax : this.limits.xmax;
                this.limits.ymin = (this.limits.ymin > s.ymin) ? s.ymin : this.limits.ymin;
                this.limits.ymax = (this.limits.ymax < s.ymax) ? s.ymax : this.limits.ymax;
            }
            // Clears the rectangle's cells in this class's private copy so FindOrigin moves on to
            // the next uncovered cell.
            for (int y = (int)s.ymin; y < s.ymax; ++y)
            {
                for (int x = (int)s.xmin; x < s.xmax; ++x)
                {
                    map.map[x, y] = false;
                }
            }
            squareList.Add(s);
        }
    }

    /// <summary>
    /// A special cell shape found in the grid. Implementations locate instances, clear their cells
    /// before the rectangle pass and supply a replacement mesh piece.
    /// </summary>
    private interface TerrainPatern
    {
        MeshPart GetMeshPart(int textureSizeH, int textureSizeV, bool counterClockWise);
        List<TerrainPatern> FindPaternInMap(boolTab2DWrapper map);
        void RemoveFromMap(boolTab2DWrapper map); //remove cases from map
    }

    /*
     Patern like
     1 0    0|1
     0 1    1|0
     */
    private class AnglePatern : TerrainPatern
    {
        /// <summary>
        /// Shape of the cut corner. broken and heavybroken are straight cuts of different depth;
        /// round builds an arc.
        /// </summary>
        private enum angleType
        {
            broken,
            heavybroken,
            round,
        } ;
        
        //model in the 4 orientation
        private class AnglePaternModel
        {
            /// <summary>
            /// A 2x2 window stored as [x,y], [x+1,y], [x,y+1], [x+1,y+1], with the cut type for
            /// that window layout.
            /// </summary>
            public angleType type;
            public bool[] patern = new bool[0];

            public AnglePaternModel(angleType _type, bool[] _patern)
            {
                type = _type;
                patern = _patern;
            }

            /// <summary>
            /// Element-wise equality of two windows; different lengths never match.
            /// </summary>
            public bool hasSamePatern(AnglePaternModel o)
            {
                if (this.patern.Length != o.patern.Length)
                {
                    return false;
                }
                for (int i = 0; i < patern.Length; ++i)
                {
                    if (this.patern[i] != o.patern[i])
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Four reference windows, each with exactly one set cell: index 0 has it at [x,y+1], 1 at
        /// [x+1,y+1], 2 at [x,y] and 3 at [x+1,y]. The first two use the heavy cut and the last two
        /// the light cut.
        /// </summary>
        private static AnglePaternModel[] paternModels = {new AnglePaternModel(angleType.heavybroken, new bool[] { false, false, true, false}),       //model1 : +X -X -X +X  ?0 00 11 0?   |\    |/
                                                                new AnglePaternModel(angleType.heavybroken, new bool[] { false, false, false, true}),       //model2 : -X +X +X -X  00 ?0 0? 11      /|  \|
                                                                new AnglePaternModel(angleType.broken, new bool[] { true, false, false, false}),            //model1 : +X -X -X +X  +0 00 00 0+     -|    |-
                                                                new AnglePaternModel(angleType.broken, new bool[] { false, true, false, false})};           //model2 : -X +X +X -X  00 +0 0+ 00    |- -|
        /// <summary>
        /// Rotation in degrees applied to a piece built for the default orientation, indexed by
        /// modelIndex. Model 2, whose set cell is at [x,y], uses 0 and needs no rotation.
        /// </summary>
        private static int[] rotationVerticesByModel = { -90, 180, 0, 90 };  //rotation use by GetMeshPart to set good model positions

        /// <summary>
        /// Grid cell of the angle; set only through the private constructor and read by the mesh
        /// builders and RemoveFromMap.
        /// </summary>
        public int x;
        public int y;
        /// <summary>
        /// Number of windows in which this cell was the single set cell. FindPaternInMap discards
        /// any cell counted more than once.
        /// </summary>
        public int nbAngles = 1;        //how many detected time
        public int modelIndex;  //in Generator, indexes of the model
        private delegate MeshPart GetMeshPartDelegate(int textureSizeH, int textureSizeV, bool counterClockWise);
        private GetMeshPartDelegate[] _meshPartConstructors;
        /// <summary>
        /// Table from angleType value to its mesh builder, sized by the number of enum names and
        /// built on first use for each instance.
        /// </summary>
        private GetMeshPartDelegate[] meshPartConstructors
        {
            get
            {
                if (_meshPartConstructors == null)
                {
                    _meshPartConstructors = new GetMeshPartDelegate[System.Enum.GetNames(typeof(angleType)).Length];
                    _meshPartConstructors[(int)angleType.broken] = GetMeshPartBroken;           
                    _meshPartConstructors[(int)angleType.heavybroken] = GetMeshPartHeavyBroken;
                    _meshPartConstructors[(int)angleType.round] = GetMeshPartRound;
                }
                return _meshPartConstructors;
            }
        }

        /**
         *  Round angle method for paterns
         */ 
        private MeshPart GetMeshPartRound(int textureSizeH, int textureSizeV, bool counterClockWise)
        {
            // The round corner uses five arc points and a random inset between 0.4 and 0.7, so
            // every round corner differs and the result changes on each bake.
            int nbPointGeneration = 5;
            float rand = Random.Range(0.4f, 0.7f);

            MeshPart mesh = new MeshPart();

            mySquare s = new mySquare(x, x + 1, y, y + 1);

            Vector3 pointCenter = new Vector3(s.xmin + rand, s.ymin + rand);

            // Triangle count: two triangles for the square body plus nbPointGeneration + 1 fan
            // triangles around vertex 2, 8 triangles and 24 indices in all. There are 10 vertices:
            // the 5 fixed ones plus 5 arc points.
            mesh.triangles = new int[(2 + nbPointGeneration + 1) * 3];
            mesh.vertices = new Vector3[5 + nbPointGeneration];
            mesh.uvs = new Vector2[mesh.vertices.Length];

            mesh.triangles[0] = 1;
            mesh.triangles[1] = 0;
            mesh.triangles[2] = 2;
            mesh.triangles[3] = 2;
            mesh.triangles[4] = 4;
            mesh.triangles[5] = 3;

            int j = 6;
            int indexToRotate = 4;
            // Builds the fan around vertex 2: (5,4,2), (6,5,2) up to (9,8,2), and a last triangle
            // (0,9,2) that closes the arc back to vertex 0.
            for (int i = 0; i < nbPointGeneration + 1; ++i)
            {
                mesh.triangles[j++] = (i == nbPointGeneration) ? 0 : indexToRotate + 1; 
                mesh.triangles[j++] = indexToRotate++;
                
                mesh.triangles[j++] = 2;
            }
            

            if (counterClockWise)
            {
                for (int i = 0; i < mesh.triangles.Length; i += 3)
                {
                    int tmp = mesh.triangles[i + 2];
                    mesh.triangles[i + 2] = mesh.triangles[i + 1];
                    mesh.triangles[i + 1] = tmp;
                }
            }
            mesh.vertices[0] = new Vector3(s.xmin + rand, s.ymax, 0);//top left
            mesh.vertices[1] = new Vector3(s.xmin, s.ymax, 0);//top right
            mesh.vertices[2] = new Vector3(s.xmin, s.ymin, 0);//bottom right
            mesh.vertices[3] = new Vector3(s.xmax, s.ymin, 0);//bottom left  
            mesh.vertices[4] = new Vector3(s.xmax, s.ymin + rand, 0);//middle right
            // 90 / 5 is integer division giving 18, so the arc points lie at 0, 18, 36, 54 and 72
            // degrees from vertex 4 around pointCenter. Point 5 equals vertex 4, and the last fan
            // triangle joins the 72-degree point to vertex 0.
            float angleRotate = 90 / nbPointGeneration;
            for (int i = 0; i < nbPointGeneration; ++i)
            {
                mesh.vertices[5 + i] = Melretra.MathUtilities.RotateAround2D(mesh.vertices[4], pointCenter, angleRotate * i);
            }

            // Pieces are built for model 2's orientation and then rotated about the cell centre by
            // that model's angle.
            if (rotationVerticesByModel[modelIndex] != 0)
            {
                //realign depending of pattern model
                Vector3 center = new Vector3(s.xmin + 0.5f, s.ymin + 0.5f, 0);
                for (int i = 0; i < mesh.vertices.Length; ++i)
                {
                    mesh.vertices[i] = Melretra.MathUtilities.RotateAround2D(mesh.vertices[i], center, rotationVerticesByModel[modelIndex]);
                }
            }
            //generate UV
            for (int i = 0; i < mesh.uvs.Length; ++i)
            {
                // UVs are taken after rotation from world cell positions, as for rectangles, so
                // the corner matches the surrounding texture.
                mesh.uvs[i] = new Vector2(mesh.vertices[i].x / textureSizeH, mesh.vertices[i].y / textureSizeV);
            }
            Debug.Log(x + " " + y);
            return mesh;
        }

        /**
         *  Hard cut angle method for paterns
         */ 
        private MeshPart GetMeshPartBroken(int textureSizeH, int textureSizeV, bool counterClockWise)
        {
            // Unit cell with the corner at (x+1, y+1) cut along the line from (x+0.75, y+1) to
            // (x+1, y+0.75), so a quarter of each edge is removed.
            float sizeB = 0.75f;

            MeshPart mesh = new MeshPart();

            mySquare s = new mySquare(x, x + 1, y, y + 1);
            mesh.triangles = new int[9];
            mesh.vertices = new Vector3[5];
            mesh.uvs = new Vector2[5];
            // Three triangles (1,0,2), (2,4,3) and (0,4,2) fan from vertex 2 to cover the
            // five-sided shape.
            mesh.triangles[0] = 1;
            mesh.triangles[1] = 0;
            mesh.triangles[2] = 2;

            mesh.triangles[3] = 2;
            mesh.triangles[4] = 4;
            mesh.triangles[5] = 3;

            mesh.triangles[6] = 0;
            mesh.triangles[7] = 4;
            mesh.triangles[8] = 2;

            if (counterClockWise)
            {
                for (int i = 0; i < mesh.triangles.Length; i += 3 )
                {
                    int tmp = mesh.triangles[i + 2];
                    mesh.triangles[i + 2] = mesh.triangles[i + 1];
                    mesh.triangles[i + 1] = tmp;
                }
            }

            // Unrotated vertex layout: 0 is where the cut meets the top edge, 1 is (x, y+1), 2 is
            // (x, y), 3 is (x+1, y), and 4 is where the cut meets the right edge.
            mesh.vertices[0] = new Vector3(s.xmin + sizeB, s.ymax, 0);//top left
            mesh.vertices[1] = new Vector3(s.xmin, s.ymax, 0);//top right
            mesh.vertices[2] = new Vector3(s.xmin, s.ymin, 0);//bottom right
            mesh.vertices[3] = new Vector3(s.xmax, s.ymin, 0);//bottom left  
            mesh.vertices[4] = new Vector3(s.xmax, s.ymin + sizeB, 0);//middle right


            // Rotation about the cell centre turns the cut toward the corner that fits the matched
            // model.
            if (rotationVerticesByModel[modelIndex] != 0)
            {
                //realign depending of pattern model
                Vector3 center = new Vector3(s.xmin + 0.5f, s.ymin + 0.5f, 0);
                for (int i = 0; i < mesh.vertices.Length; ++i)
                {
                    mesh.vertices[i] = Melretra.MathUtilities.RotateAround2D(mesh.vertices[i], center, rotationVerticesByModel[modelIndex]);
                }
            }
            //generate UV
            for (int i = 0; i < mesh.uvs.Length; ++i)
            {
                mesh.uvs[i] = new Vector2(mesh.vertices[i].x / textureSizeH, mesh.vertices[i].y / textureSizeV);
            }

            return mesh;
        }

        /**
         *  Heavy hard cut angle method for paterns
         */ 
        private MeshPart GetMeshPartHeavyBroken(int textureSizeH, int textureSizeV, bool counterClockWise)
        {
            // Same shape as the light cut, but the cut starts at two thirds of each edge, so a
            // third of each edge is removed.
            float sizeB = 0.6666667f;

            MeshPart mesh = new MeshPart();

            mySquare s = new mySquare(x, x + 1, y, y + 1);
            mesh.triangles = new int[9];
            mesh.vertices = new Vector3[5];
            mesh.uvs = new Vector2[5];
            mesh.triangles[0] = 1;
            mesh.triangles[1] = 0;
            mesh.triangles[2] = 2;

            mesh.triangles[3] = 2;
            mesh.triangles[4] = 4;
            mesh.triangles[5] = 3;

            mesh.triangles[6] = 0;
            mesh.triangles[7] = 4;
            mesh.triangles[8] = 2;

            if (counterClockWise)
            {
                for (int i = 0; i < mesh.triangles.Length; i += 3)
                {
                    int tmp = mesh.triangles[i + 2];
                    mesh.triangles[i + 2] = mesh.triangles[i + 1];
                    mesh.triangles[i + 1] = tmp;
                }
            }

            // Same vertex order and triangles as GetMeshPartBroken; only the cut depth differs.
            mesh.vertices[0] = new Vector3(s.xmin + sizeB, s.ymax, 0);//top left
            mesh.vertices[1] = new Vector3(s.xmin, s.ymax, 0);//top right
            mesh.vertices[2] = new Vector3(s.xmin, s.ymin, 0);//bottom right
            mesh.vertices[3] = new Vector3(s.xmax, s.ymin, 0);//bottom left  
            mesh.vertices[4] = new Vector3(s.xmax, s.ymin + sizeB, 0);//middle right

            if (rotationVerticesByModel[modelIndex] != 0)
            {
                //realign depending of pattern model
                Vector3 center = new Vector3(s.xmin + 0.5f, s.ymin + 0.5f, 0);
                for (int i = 0; i < mesh.vertices.Length; ++i)
                {
                    mesh.vertices[i] = Melretra.MathUtilities.RotateAround2D(mesh.vertices[i], center, rotationVerticesByModel[modelIndex]);
                }
            }
            //generate UV
            for (int i = 0; i < mesh.uvs.Length; ++i)
            {
                mesh.uvs[i] = new Vector2(mesh.vertices[i].x / textureSizeH, mesh.vertices[i].y / textureSizeV);
            }

            return mesh;
        }

        /**
         *  Get a Pattern at X and Y or null if limit exceded
         */ 
        private AnglePaternModel getPatern(boolTab2DWrapper tab, int x, int y)
        {
            // Returns null when the 2x2 window at (x, y) would pass the last column or row, so the
            // scan stops one short of the far edges.
            if (tab.width < x + 2 || tab.height < y + 2)
            {
                return null;
            }
            // The type given here is a placeholder; the window is used only to compare cell
            // layouts against paternModels.
            AnglePaternModel ret = new AnglePaternModel(angleType.broken, new bool[4]);
            ret.patern[0] = tab[x, y];          //upper left
            ret.patern[1] = tab[x + 1, y];      //upper right
            ret.patern[2] = tab[x, y + 1];      //bottom left
            ret.patern[3] = tab[x + 1, y + 1];  //bottom right
            return ret;
        }

        public AnglePatern()
        {
        }

        private AnglePatern(int _x, int _y, int _nbAngles = 1)
        {
            this.x = _x;
            this.y = _y;
            this.nbAngles = _nbAngles;
        }

        public MeshPart GetMeshPart(int textureSizeH, int textureSizeV, bool counterClockWise)
        {
            // Picks the builder for the cut type of the model this angle matched.
            return meshPartConstructors[(int)paternModels[modelIndex].type](textureSizeH, textureSizeV, counterClockWise);
        }

        public void RemoveFromMap(boolTab2DWrapper map)
        {
            // Clears only the angle cell itself; the rest of the window was already empty.
            map[x, y] = false;
        }

        /**
         * Find all patern instance in the current map an return list
         */ 
        public List<TerrainPatern> FindPaternInMap(boolTab2DWrapper map)
        {
            // Slides a 2x2 window over every position, and where it matches a model, records its
            // single set cell as an angle with that model's index.
            List<TerrainPatern> anglesFounds = new List<TerrainPatern>();
            for (int y = 0; y < map.height; ++y)
            {
                for (int x = 0; x < map.width; ++x)
                {
                    // Windows that run past the edge come back null and are skipped.
                    AnglePaternModel patern = getPatern(map, x, y);
                    if (patern != null)
                    {
                        // A window can match at most one model, since all four layouts differ.
                        for (int i = 0; i < paternModels.Length; ++i)
                        {
                            if (patern.hasSamePatern(paternModels[i]))
                            {
                                int angleX = 0;
                                int angleY = 0;
                                // Every model has exactly one set cell, so this chain always finds
                                // a corner and sets angleX and angleY.
                                if (patern.patern[0])       //upper left
                                {
                                    angleX = x;
                                    angleY = y;
                                }
                                else if (patern.patern[1])  //upper right
                                {
                                    angleX = x + 1;
                                    angleY = y;
                                }
                                else if (patern.patern[2])  //bottom left
                                {
                                    angleX = x;
                                    angleY = y + 1;
                                }
                                else if (patern.patern[3])  //bottom right
                                {
                                    angleX = x + 1;
                                    angleY = y + 1;
                                }




                                // A cell already recorded is not added again; its count goes up
                                // instead. The model index stays that of the first window that
                                // found it.
                                bool angleAlreadyDefined = false;
                                anglesFounds.ForEach((a) => 
                                {
                                    AnglePatern ap = a as AnglePatern;
                                    if (ap.x == angleX && ap.y == angleY)   //check if contain same x and y
                                    {
                                        angleAlreadyDefined = true;
                                        ap.nbAngles += 1;
                                    }
                                });


                                if (angleAlreadyDefined == false)
                                {
                                    AnglePatern newAngle = new AnglePatern(angleX, angleY) { modelIndex = i };
                                    anglesFounds.Add(newAngle);
                                }
                            }
                        }
                    }
                }
            }

            // Only cells seen as the lone set cell in exactly one window are kept. A fully
            // isolated cell away from the edges appears in four windows and is dropped.
            List<AnglePatern> angleToRemove = new List<AnglePatern>();
            anglesFounds.ForEach((a) =>
            {
                AnglePatern ap = a as AnglePatern;
                if (ap.nbAngles > 1)
                {
                    angleToRemove.Add(ap);
                }
            });
            angleToRemove.ForEach((a) => { anglesFounds.Remove(a); });
            return anglesFounds;
        }
    }

    /*
     * Class of texture, used only for custom editor 
     */
    [System.Serializable]
    public class Brush
    {
        /// <summary>
        /// Plain data holder pairing a display name with a texture, a material and an optional
        /// preview.
        /// </summary>
        public Texture2D texture;
        public Material material;
        public BrushPaintingPreview preview;
        public string name;
        public Brush(string name, Texture2D tex, Material mat)
        {
            this.name = name;
            this.texture = tex;
            this.material = mat;
        }
    }

    /// <summary>
    /// Painted grid with its size. map holds the current cells, greatestMap is at least as large as
    /// every size the grid has had and keeps cells cut off by shrinking, and nbPaintedCases is
    /// maintained by the editor rather than by this class.
    /// </summary>
    [System.Serializable]
    public class levelCreationMap
    {
        [HideInInspector]
        public boolTab2DWrapper map;
        /// <summary>
        /// Grows in UpdateGreatestMap but never shrinks, so Resize can restore cells when the map
        /// is enlarged again.
        /// </summary>
        [HideInInspector]
        public boolTab2DWrapper greatestMap;
        /// <summary>
        /// w and h are reset to the allocated size by Realocate, while sizeChanged reports when
        /// they no longer match the array, for example after an edit in the inspector.
        /// </summary>
        public int nbPaintedCases;
        public int w;
        public int h;

        public levelCreationMap()
        {
        }

        /// <summary>
        /// New cleared grid with an equally sized, separately allocated greatestMap.
        /// </summary>
        public levelCreationMap(int _w, int _h)
        {
            this.Realocate(_w, _h);
            this.greatestMap = new boolTab2DWrapper(_w, _h);
        }

        /* Copy another level and create a new identical instance */
        public levelCreationMap(levelCreationMap mapSource)
        {
            // Deep copy: new arrays are allocated and filled from the source. w and h come from
            // the source array size, and a null source greatestMap stays null here.
            this.Realocate(mapSource.map.width, mapSource.map.height);
            this.CopyMap(this.map, mapSource.map);
            if (mapSource.greatestMap != null)
            {
                this.greatestMap = new boolTab2DWrapper(mapSource.greatestMap.width, mapSource.greatestMap.height);
                this.CopyMap(this.greatestMap, mapSource.greatestMap);
            }            
            this.nbPaintedCases = mapSource.nbPaintedCases;
        }

        /// <summary>
        /// True when w or h differ from the allocated map dimensions.
        /// </summary>
        public bool sizeChanged
        {
            get
            {
                return (w != map.width || h != map.height);
            }
        }

        /* Copy one map to another*/
        private void CopyMap(boolTab2DWrapper dst, boolTab2DWrapper src)
        {
            // Copies only the region that fits in both grids, so a smaller source overwrites the
            // lower-left corner and leaves the rest of dst untouched.
            int minW = src.width;
            int minH = src.height;

            if (minW > dst.width)
            {
                minW = dst.width;
            }
            if (minH > dst.height)
            {
                minH = dst.height;
            }

            int wMax = src.width;
            int hMax = src.height;
            for (int j = 0; j < minH; ++j)
            {
                for (int i = 0; i < minW; ++i)
                {
                    dst[i, j] = (i < wMax && j < hMax) ? src[i, j] : dst[i, j];
                }
            }
        }

        /*
         * Reset and allocate the map
         * call when create map or constructor
         */
        private void Realocate(int _w, int _h)
        {
            // Reallocating to the current size is skipped entirely, which keeps the existing
            // cells. Any other size gives a new cleared array and updates w and h.
            if (map != null && map.width == _w && map.height == _h)
            {
                return;
            }
            this.map = new boolTab2DWrapper(_w, _h);
            
            for (int y = 0; y < _h; y++)
            {
                for (int x = 0; x < _w; x++)
                {
                    map[x, y] = false;
                }
            }
            this.w = _w;
            this.h = _h;
        }

        /*
         * Change dimentions of the map and save greatest lossless size
         */ 
        public void Resize(int _w, int _h)
        {
            // Example: shrinking 50x50 to 40x40 first copies the old 50x50 cells into greatestMap,
            // then fills the new map from greatestMap's lower-left 40x40. Growing back to 50x50
            // reads cells 40..49 from greatestMap again.
            levelCreationMap copy = new levelCreationMap(this);
            Realocate(_w, _h);
            // Writes the current cells into greatestMap before reading from it, so recent edits
            // inside the overlap replace older stored values.
            CopyMap(greatestMap, copy.map);
            CopyMap(map, greatestMap);
            // Grows greatestMap if the new size exceeds it in either direction.
            UpdateGreatestMap();
        }

        public void RestoreMap(levelCreationMap oldMap)
        {
            // Grows to cover both this map and oldMap, copies oldMap's cells into the overlap and
            // takes its painted count.
            int newW = (this.w > oldMap.w) ? this.w : oldMap.w;
            int newH = (this.h > oldMap.h) ? this.h : oldMap.h;

            this.Realocate(newW, newH);
            this.CopyMap(this.map, oldMap.map);
            this.UpdateGreatestMap();
            this.nbPaintedCases = oldMap.nbPaintedCases;
        }

        private void UpdateGreatestMap()
        {
            // Target size is the larger of the current size and greatestMap in each dimension.
            // When either grows, contents move into a fresh array through a temporary copy, and
            // cells outside the old extent start cleared or as the wrapper allocates them.
            int cumuledW = (w > greatestMap.width) ? w : greatestMap.width;
            int cumuledH = (h > greatestMap.height) ? h : greatestMap.height;
            if (cumuledW != greatestMap.width || cumuledH != greatestMap.height)
            {
                boolTab2DWrapper tmpMap = new boolTab2DWrapper(greatestMap.width, greatestMap.height);
                CopyMap(tmpMap, greatestMap);
                greatestMap = new boolTab2DWrapper(cumuledW, cumuledH);
                CopyMap(greatestMap, tmpMap);
            }
        }
    }
}
