/*
 * Builds a terrain editor and a scene camera, then drives the editor two ways: mouse events go
 * through EngineHost.SceneGUI, and inspector buttons are pressed by name through
 * EngineHost.InspectorGUI. After each step the tests read map cells and counts, the brush preview
 * mesh, the gizmo grid lines, and the baked mesh and colliders. Every paint uses one 3×3 brush: a
 * click on cell (12, 13) fills x 11 to 13 and y 12 to 14, and these are the 9 cells that later
 * tests bake and import. GenerateSquares and MeshTools are also called directly.
 */
using System.Linq;
using Melretra;
using UnityEngine;
using Xunit;

// T1: the terrain editor, started by its custom Editor: the scene view's brush and the inspector's buttons.
public class TerrainEditorTests : EngineTest
{
	MechanicInfantryTerrainEditor terrain;
	Camera sceneCamera;

	public TerrainEditorTests()
	{
		EngineHost.BuildScene(() =>
		{
			terrain = Add<MechanicInfantryTerrainEditor>("Terrain Editor");
			terrain.groundMat = new Material(Shader.Find("Diffuse"));
			sceneCamera = Add<Camera>("SceneCamera");
			// The camera's x and y, (10, 10), are the cell that Mouse maps to pixel (960, 540).
			sceneCamera.transform.position = new Vector3(10, 10, -10);
		});
	}

	// A mouse event in the scene view a little off the centre of cell (x, y): 108 pixels a cell, camera on (10, 10).
	Event Mouse(int x, int y, EventType type = EventType.MouseDown, bool shift = false, int button = 0)
	{
		// Each cell is 108 pixels, and screen y runs opposite to cell y. The +30 and -40 move the
		// point off the cell centre. For example, cell (12, 13) gives x 960 + 216 + 30 = 1206 and
		// y 540 - 324 - 40 = 176.
		Event e = new Event { type = type, shift = shift, button = button, mousePosition = new Vector2(960 + (x - 10) * 108 + 30, 540 - (y - 10) * 108 - 40) };
		EngineHost.SceneGUI(terrain, sceneCamera, e);
		return e;
	}

	static Mesh PreviewMesh() { return Object.FindObjectOfType<BrushPreviewMesh>().GetComponent<MeshFilter>().sharedMesh; }

	/// <summary>
	/// Reads the arguments as (x, y) pairs. An odd last value is ignored.
	/// </summary>
	bool[] Cells(params int[] xy) { return Enumerable.Range(0, xy.Length / 2).Select(i => terrain.map.map[xy[2 * i], xy[2 * i + 1]]).ToArray(); }

	[Fact]
	public void LeftClickPaintsTheBrushAroundTheCellAndBuildsThePreviewMesh()
	{
		// A right button press does not paint.
		Mouse(12, 13, button: 1);
		Assert.Equal(0, terrain.map.nbPaintedCases);

		// A left press marks the event Used and paints the 3×3 block. Cells (11, 12), (12, 13) and
		// (13, 14) fall inside it, while (14, 13) and (12, 15) fall just outside.
		Assert.Equal(EventType.Used, Mouse(12, 13).type);
		Assert.Equal(9, terrain.map.nbPaintedCases);
		Assert.Equal(new[] { true, true, true, false, false }, Cells(11, 12, 13, 14, 12, 13, 14, 13, 12, 15));
		// 36 vertices are 4 for each of the 9 painted cells.
		Assert.Equal(36, PreviewMesh().vertexCount);
	}

	// The scene view repaints the grid after an event: a line a row and a column, border colour every gridScale.
	[Fact]
	public void SceneViewDrawsTheMapGridWhileDrawingIsOnAndTheMapShown()
	{
		// On a 6×3 map, a right click paints nothing, but the repaint still draws the grid. First
		// come 4 row lines at y -0.5 to 2.5, spanning x -1 to 6. Then come 7 column lines at x
		// -0.5 to 5.5, spanning y -1 to 3. The border colour falls on the first row line, the
		// first column line, and the column line at x 4.5.
		terrain.map = new MechanicInfantryTerrainEditor.levelCreationMap(6, 3);
		Mouse(1, 1, button: 1);
		Assert.Equal("BLLLBLLLLBL", string.Concat(Gizmos.lines.Select(l => l.color == terrain.gridBorderColor ? "B" : l.color == terrain.gridLineColor ? "L" : "?")));
		Assert.Equal((new Vector3(-1, -0.5f, 0), new Vector3(6, -0.5f, 0), terrain.gridBorderColor), Gizmos.lines[0]);
		Assert.Equal((new Vector3(-1, 2.5f, 0), new Vector3(6, 2.5f, 0), terrain.gridLineColor), Gizmos.lines[3]);
		Assert.Equal((new Vector3(5.5f, -1, 0), new Vector3(5.5f, 3, 0), terrain.gridLineColor), Gizmos.lines[10]);

		// Turning drawEnable off, or setting hidden, leaves the repaint with no lines.
		terrain.drawEnable = false;
		Mouse(1, 1, button: 1);
		Assert.Empty(Gizmos.lines);
		terrain.drawEnable = true;
		terrain.hidden = true;
		Mouse(1, 1, button: 1);
		Assert.Empty(Gizmos.lines);
	}

	[Fact]
	public void ShiftDragErasesTheBrushAreaOnly()
	{
		Mouse(12, 13);
		// The drag paints a second block at x 14 to 16. It does not overlap the first, so the
		// count reaches 18.
		Mouse(15, 13, EventType.MouseDrag);
		Assert.Equal(18, terrain.map.nbPaintedCases);

		// A shift-drag over the first block erases only those 9 cells. Cells (14, 12) and (16, 14)
		// from the second block stay painted.
		Mouse(12, 13, EventType.MouseDrag, shift: true);
		Assert.Equal(9, terrain.map.nbPaintedCases);
		Assert.Equal(new[] { false, false, true, true }, Cells(11, 12, 13, 14, 14, 12, 16, 14));
		// The preview is rebuilt for the 9 cells that remain.
		Assert.Equal(36, PreviewMesh().vertexCount);
	}

	[Fact]
	public void BakeMakesTheTerrainMeshItsBordersAndTerrainCollidersCoveringTheBlock()
	{
		Mouse(12, 13);
		EngineHost.InspectorGUI(terrain, "Bake");

		GameObject baked = GameObject.Find("BakedTerrain");
		Assert.Same(terrain.bakedTerrain, baked.GetComponent<MechanicInfantryEditorBakedTerrain>());
		Assert.Equal(32, baked.GetComponent<MeshFilter>().sharedMesh.vertexCount);
		// The four 4-vertex TerrainSide children are one quad for each side of the block.
		Assert.Equal(4, baked.transform.Cast<Transform>().Count(t => t.name == "TerrainSide" && t.GetComponent<MeshFilter>().sharedMesh.vertexCount == 4));
		BoxCollider[] boxes = baked.transform.Find("Colliders").GetComponentsInChildren<BoxCollider>();
		Assert.All(boxes, b => Assert.Equal(LayerMask.NameToLayer("Terrain"), b.gameObject.layer));
		// The box areas add up to the 9 painted cells. Each cell spans ±0.5 around its index, so
		// cells 11 to 13 cover x 10.5 to 13.5, and the boxes are one unit deep around z 0.
		Assert.Equal(9, boxes.Sum(b => b.bounds.size.x * b.bounds.size.y));
		Assert.Equal(new Vector3(10.5f, 11.5f, -0.5f), new Vector3(boxes.Min(b => b.bounds.min.x), boxes.Min(b => b.bounds.min.y), boxes.Min(b => b.bounds.min.z)));
		Assert.Equal(new Vector3(13.5f, 14.5f, 0.5f), new Vector3(boxes.Max(b => b.bounds.max.x), boxes.Max(b => b.bounds.max.y), boxes.Max(b => b.bounds.max.z)));

		// The preview hides and the brush stops once baked.
		Assert.Null(PreviewMesh());
		// Once baked, a click on (20, 20) leaves that cell unpainted.
		Mouse(20, 20);
		Assert.False(terrain.map.map[20, 20]);
	}

	[Fact]
	public void ImportPaintsTheMapBackFromTheTerrainLayerColliders()
	{
		Mouse(12, 13);
		EngineHost.InspectorGUI(terrain, "Bake");
		// A BoxCollider outside the Terrain layer, at (20, 20), must be skipped by the import.
		// Erase All clears the painted map first.
		Add<BoxCollider>("Not terrain").transform.position = new Vector3(20, 20, 0);
		EngineHost.InspectorGUI(terrain, "Erase All");
		Assert.Equal(0, terrain.map.nbPaintedCases);

		// The import repaints the 9 cells from the colliders on the Terrain layer. It leaves (20,
		// 20) empty and turns the baked terrain's object off.
		EngineHost.InspectorGUI(terrain, "Import Terrain");
		Assert.Equal(9, terrain.map.nbPaintedCases);
		Assert.Equal(new[] { true, true, false }, Cells(11, 12, 13, 14, 20, 20));
		Assert.False(terrain.bakedTerrain.gameObject.activeSelf);
	}

	[Fact]
	public void ResizeMapShrinksAndGrowsTheMapWithoutLosingCells()
	{
		// The brush at (45, 45) fills cells 44 to 46. Shrinking the map to 40 leaves none of them
		// counted, and growing it to 60 brings back all 9.
		Mouse(45, 45);
		terrain.map.w = terrain.map.h = 40;
		EngineHost.InspectorGUI(terrain, "Resize Map");
		Assert.Equal(40, terrain.map.map.width);
		Assert.Equal(0, terrain.map.nbPaintedCases);

		terrain.map.w = terrain.map.h = 60;
		EngineHost.InspectorGUI(terrain, "Resize Map");
		Assert.Equal(60, terrain.map.map.height);
		Assert.Equal(9, terrain.map.nbPaintedCases);
		Assert.True(terrain.map.map[46, 46]);
	}

	[Fact]
	public void GenerateSquaresSplitsTheMapIntoRectanglesStoppingAtWidthChangesDiagonalsAndTheMapEdge()
	{
		//  . X X .
		//  X X X X
		//  . X X X
		//  . X X X   (y = 0)
		MechanicInfantryTerrainEditor.levelCreationMap map = new MechanicInfantryTerrainEditor.levelCreationMap(4, 4);
		// Each pair is (x, y), laid out as the drawing above shows.
		foreach (int[] c in new[] { new[] { 1, 0 }, new[] { 2, 0 }, new[] { 3, 0 }, new[] { 1, 1 }, new[] { 2, 1 }, new[] { 3, 1 }, new[] { 0, 2 }, new[] { 1, 2 }, new[] { 2, 2 }, new[] { 3, 2 }, new[] { 1, 3 }, new[] { 2, 3 } })
			map.map[c[0], c[1]] = true;
		MechanicInfantryTerrainEditor.GenerateSquares squares = new MechanicInfantryTerrainEditor.GenerateSquares(map);

		// Rectangles use an exclusive max. Rows 0 and 1 both span x 1 to 3, so they form "1 4 0
		// 2". Row 2 is wider and starts "0 4 2 3", and row 3 is narrower and starts "1 3 3 4".
		// GenerateLevel leaves the map unchanged, as the check on (1, 0) confirms.
		Assert.True(squares.GenerateLevel());
		Assert.Equal(new[] { "1 4 0 2", "0 4 2 3", "1 3 3 4" }, squares.squareList.Select(s => s.xmin + " " + s.xmax + " " + s.ymin + " " + s.ymax));
		Assert.Equal("0 4 0 4", squares.limits.xmin + " " + squares.limits.xmax + " " + squares.limits.ymin + " " + squares.limits.ymax);
		Assert.True(map.map[1, 0]);
	}

	[Fact]
	public void BakeCutsTheBlockCornersButNotTheEndsOfAThinLine()
	{
		Mouse(12, 13);
		EngineHost.InspectorGUI(terrain, "Bake");
		Mesh mesh = terrain.bakedTerrain.GetComponent<MeshFilter>().sharedMesh;
		// Every triangle index must point at an existing vertex.
		Assert.True(mesh.triangles.Max() < mesh.vertexCount);
		// No vertex sits on an outer corner of the block. The top corners move in by 0.25, and the
		// bottom corners by about a third.
		Assert.DoesNotContain(mesh.vertices, v => (v.x == 10.5f || v.x == 13.5f) && (v.y == 11.5f || v.y == 14.5f));
		Assert.Contains(mesh.vertices, v => Vector3.Distance(v, new Vector3(13.25f, 14.5f, 0)) < 1e-3f);	// top corners: broken
		Assert.Contains(mesh.vertices, v => Vector3.Distance(v, new Vector3(10.8333f, 11.5f, 0)) < 1e-3f);	// bottom corners: heavy broken

		// A one-cell-high line of three cells bakes to a single 4-vertex quad, so its ends are not
		// cut.
		terrain.map = new MechanicInfantryTerrainEditor.levelCreationMap(50, 50);
		terrain.map.map[10, 10] = terrain.map.map[11, 10] = terrain.map.map[12, 10] = true;
		EngineHost.InspectorGUI(terrain, "Bake");
		Assert.Equal(4, terrain.bakedTerrain.GetComponent<MeshFilter>().sharedMesh.vertexCount);
	}

	[Fact]
	public void MeshToolsBuildQuadsAndJoinPartsWithShiftedTriangles()
	{
		// With these arguments the quad spans x 1 to 3 and y 2 to 5, and its UVs span 0 to 0.5 and
		// 0 to 2. The vertices run (min, min), (min, max), (max, min), (max, max), and the two
		// triangles share vertices 1 and 2.
		Mesh quad = MeshTools.CreateMesh(1, 3, 2, 5, 0.5f, 2, "quad");
		Assert.Equal(new[] { new Vector3(1, 2, 0), new Vector3(1, 5, 0), new Vector3(3, 2, 0), new Vector3(3, 5, 0) }, quad.vertices);
		Assert.Equal(new[] { new Vector2(0, 0), new Vector2(0, 2), new Vector2(0.5f, 0), new Vector2(0.5f, 2) }, quad.uv);
		Assert.Equal(new[] { 0, 1, 2, 2, 1, 3 }, quad.triangles);
		// uv[3] is the top-right corner of the UV rect: (0.25 + 0.5, 0.5 + 0.25) = (0.75, 0.75).
		Assert.Equal(new Vector2(0.75f, 0.75f), MeshTools.CreateMesh(new Rect(0, 0, 1, 1), new Rect(0.25f, 0.5f, 0.5f, 0.25f), "r").uv[3]);

		MeshTools.MeshPart a = new MeshTools.MeshPart(), b = new MeshTools.MeshPart();
		a.Generate(0, 1, 0, 1);
		b.Generate(1, 2, 0, 1, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.one);
		Mesh joined = MeshTools.MeshPart.CreateMeshFromParts(new[] { a, b });
		// b's triangles are a's pattern shifted by 4, which is a's vertex count. So 0, 3, 1
		// becomes 4, 7, 5.
		Assert.Equal(new[] { 0, 3, 1, 3, 2, 1, 4, 7, 5, 7, 6, 5 }, joined.triangles);
		Assert.Equal(new Vector3(2, 1, 0), joined.vertices[7]);
		Assert.Equal(new Vector2(0.5f, 0.5f), joined.uv2[5]);

		// Joined again, with a rect part (no second UVs) and a copy of b: the same shifts, and the copy keeps b's second UVs.
		Mesh again = MeshTools.MeshPart.CreateMeshFromParts(new[] { a, b, new MeshTools.MeshPart(new Rect(0, 0, 1, 1), 4, 4, false), new MeshTools.MeshPart(b) });
		Assert.Equal(joined.triangles, again.triangles.Take(12));
		// Four parts of 4 vertices give 16 second-UV entries, including entries for the rect part.
		// Index 13 is vertex 1 of the copy of b.
		Assert.Equal(16, again.uv2.Length);
		Assert.Equal(new Vector2(0.5f, 0.5f), again.uv2[13]);
	}
}
