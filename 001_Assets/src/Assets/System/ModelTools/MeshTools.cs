namespace Melretra
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	
	/// <summary>
	/// Helpers that build quads in the XY plane at z = 0.
	/// </summary>
	public static class MeshTools
	{		
		//-= creates a new mesh piece from arrays =-
		public static Mesh CreateMesh(float xmin, float xmax, float ymin, float ymax, 
									float uvXMax, float uvYMax,
									string name){
			Mesh retVal = new Mesh();
			retVal.name = name;
			retVal.Clear();
			Vector3[] vertices = new Vector3[4];
			int[] triangles = new int[6];
			Vector2[] uvs = new Vector2[4];
			Vector2[] uvs2 = new Vector2[4];
			
			// Both triangles share one winding, so RecalculateNormals gives one flat normal.
			triangles[0] = 0;
			triangles[1] = 1;
			triangles[2] = 2;
			triangles[3] = 2;
			triangles[4] = 1;
			triangles[5] = 3;			
			
			vertices[0] = new Vector3(xmin, ymin, 0);
			uvs[0] = new Vector2(0, 0);
			uvs2[0] = new Vector2(0, 0);
			vertices[1] = new Vector3(xmin, ymax, 0);
			uvs[1] = new Vector2(0, uvYMax);
			uvs2[1] = new Vector2(0, 1);
			vertices[2] = new Vector3(xmax, ymin, 0);
			uvs[2] = new Vector2(uvXMax, 0);
			uvs2[2] = new Vector2(1, 0);
			vertices[3] = new Vector3(xmax, ymax, 0);
			uvs[3] = new Vector2(uvXMax, uvYMax);
			uvs2[3] = new Vector2(1, 1);
			
			retVal.vertices = vertices;
			retVal.uv = uvs;
			retVal.uv2 = uvs2;
			retVal.triangles = triangles;
			retVal.RecalculateNormals();
			
			return retVal;	
		}//-= Mesh CreateMesh
		//-= creates a new mesh piece from arrays with uv2 =-
		public static Mesh CreateMesh(Rect vertexRect, Rect uvRect, string name){
			Mesh retVal = new Mesh();
			retVal.name = name;
			retVal.Clear();
			Vector3[] vertices = new Vector3[4];
			int[] triangles = new int[6];
			Vector2[] uvs = new Vector2[4];
			Vector2[] uvs2 = new Vector2[4];
			
			triangles[0] = 0;
			triangles[1] = 1;
			triangles[2] = 2;
			triangles[3] = 2;
			triangles[4] = 1;
			triangles[5] = 3;			
			
			vertices[0] = new Vector3(vertexRect.xMin, vertexRect.yMin, 0);
			uvs[0] = new Vector2(uvRect.xMin, uvRect.yMin);
			uvs2[0] = new Vector2(0, 0);
			vertices[1] = new Vector3(vertexRect.xMin, vertexRect.yMax, 0);
			uvs[1] = new Vector2(uvRect.xMin, uvRect.yMax);
			uvs2[1] = new Vector2(0, 1);
			vertices[2] = new Vector3(vertexRect.xMax, vertexRect.yMin, 0);
			uvs[2] = new Vector2(uvRect.xMax, uvRect.yMin);
			uvs2[2] = new Vector2(1, 0);
			vertices[3] = new Vector3(vertexRect.xMax, vertexRect.yMax, 0);
			uvs[3] = new Vector2(uvRect.xMax, uvRect.yMax);
			uvs2[3] = new Vector2(1, 1);
			
			retVal.vertices = vertices;
			retVal.uv = uvs;
			retVal.uv2 = uvs2;
			retVal.triangles = triangles;
			retVal.RecalculateNormals();
			
			return retVal;	
		}//-= Mesh CreateMesh
		
		//-= creates a new mesh piece from arrays with uv2 =-
		public static Mesh CreateMesh(float xmin, float xmax, float ymin, float ymax, 
									float uvXMax, float uvYMax,
									float uvXMin2, float uvYMin2,
									float uvXMax2, float uvYMax2,
									string name){
			Mesh retVal = new Mesh();
			retVal.name = name;
			retVal.Clear();
			Vector3[] vertices = new Vector3[4];
			int[] triangles = new int[6];
			Vector2[] uvs = new Vector2[4];
			Vector2[] uvs2 = new Vector2[4];
			
			triangles[0] = 0;
			triangles[1] = 1;
			triangles[2] = 2;
			triangles[3] = 2;
			triangles[4] = 1;
			triangles[5] = 3;			
			
			vertices[0] = new Vector3(xmin, ymin, 0);
			uvs[0] = new Vector2(0, 0);
			uvs2[0] = new Vector2(uvXMin2, uvYMin2);
			vertices[1] = new Vector3(xmin, ymax, 0);
			uvs[1] = new Vector2(0, uvYMax);
			uvs2[1] = new Vector2(uvXMin2, uvYMax2);
			vertices[2] = new Vector3(xmax, ymin, 0);
			uvs[2] = new Vector2(uvXMax, 0);
			uvs2[2] = new Vector2(uvXMax2, uvYMin2);
			vertices[3] = new Vector3(xmax, ymax, 0);
			uvs[3] = new Vector2(uvXMax, uvYMax);
			uvs2[3] = new Vector2(uvXMax2, uvYMax2);
			
			retVal.vertices = vertices;
			retVal.uv = uvs;
			retVal.uv2 = uvs2;
			retVal.triangles = triangles;
			retVal.RecalculateNormals();
			
			return retVal;	
		}//-= Mesh CreateMesh
		
		//-= class with some mesh data =-
		[System.Serializable]
		public class MeshPart{
			public int[] triangles;					//-= array of triangles(6 per mesh)
			public Vector3[] vertices;				//-= x and y positions (4 per mesh)
			public Vector2[] uvs1;					//-= lower left corner of texture
			public Vector2[] uvs2;					//-= lower left corner of texture
			
			//-= empty constructor
			public MeshPart(){}
			//-= copy constructor =-
			public MeshPart (MeshPart o){
				vertices = new Vector3[o.vertices.Length];
				o.vertices.CopyTo(vertices, 0);
				triangles = new int[o.triangles.Length];
				o.triangles.CopyTo(triangles,0);
				uvs1 = new Vector2[o.uvs1.Length];
				o.uvs1.CopyTo(uvs1, 0);
				if(o.uvs2 != null){
					uvs2 = new Vector2[o.uvs2.Length];
					o.uvs2.CopyTo(uvs2, 0);
				}
			}//-= constructor
			
			//-= Construct a new mesh with uvs =-
			public MeshPart(int[] _triangles, Vector3[] _vertices, Vector2[] _uvs){
					triangles = _triangles;
					vertices = _vertices;
					uvs1 = _uvs;
			}//-= MeshPart()
			//-= Construct a new mesh with uvs2 =-
			public MeshPart(int[] _triangles, Vector3[] _vertices, Vector2[] _uvs, Vector2[] _uvs2) : this(_triangles, _vertices, _uvs){
				uvs2 = _uvs2;
			}//-= MeshPart()	
			
			//-= Generate new meshpart from rect =-
			public MeshPart(Rect s, int sizeH, int sizeV, bool counterClockWise){
				//-= Dispose Vars =-
				triangles = new int[6];
				vertices = new Vector3[4];	
				uvs1 = new Vector2[4];	
				
				// Vertex order is UL, LL, LR, UR. The flag swaps the winding and with it the side
				// that faces forward.
				if(counterClockWise){	//-= Triangle order =-
					triangles[0] = 0;
					triangles[1] = 1;
					triangles[2] = 3;
					triangles[3] = 3;
					triangles[4] = 1;
					triangles[5] = 2;
				}else{
					triangles[0] = 0;
					triangles[1] = 3;
					triangles[2] = 1;
					triangles[3] = 3;
					triangles[4] = 2;
					triangles[5] = 1;
				}
				//-= Vertices (space position) =-
				vertices[0] = new Vector3(s.xMin, s.yMax, 0);	//-= Upper Left Vertice =-
				vertices[1] = new Vector3(s.xMin, s.yMin, 0);	//-= Lower Left Vertice =-
				vertices[2] = new Vector3(s.xMax, s.yMin, 0);	//-= Lower Right Vertice =-
				vertices[3] = new Vector3(s.xMax, s.yMax, 0);	//-= Upper Right Vertice =-
				
				//-= UVs (texture pos) =-
				for(int i = 0; i < uvs1.Length; i++){
					uvs1[i] = new Vector2(vertices[i].x / sizeH, vertices[i].y / sizeV);
				}
			}//-= [with rect]
			
			//-= calculate uv defaults =-
			Vector2 uvMinDefault{ get{ return Vector2.zero;}}
			Vector2 uvMaxDefault{ get{ return new Vector2(1,1);}}		
			
			//-= Generate simple meshPart =-
			public void Generate(float xMin,float xMax,float yMin,float yMax, bool counterClockWise = false){
				Generate( xMin, xMax, yMin, yMax, 
							uvMinDefault, uvMaxDefault,
							uvMinDefault, uvMaxDefault,
							counterClockWise		
				);			
			}//-= Generate
			//-= Generate simple uv mesh part =-
			public void Generate(float xMin,float xMax,float yMin,float yMax, Vector2 uvMin, Vector2 uvMax, bool counterClockWise = false){
				Generate( xMin, xMax, yMin, yMax, 
							uvMin, uvMax,
							uvMinDefault, uvMaxDefault,
							counterClockWise		
				);
			}//-= Generate
			//-= Generate simple uv2 mesh part =-
			public void Generate(float xMin,float xMax,float yMin,float yMax, Vector2 uvMin, Vector2 uvMax,
			                     Vector2 uvMin2, Vector2 uvMax2, bool counterClockWise = false){
				//-= Dispose Vars =-
				triangles = new int[6];
				vertices =  new Vector3[4];
				uvs1 = new Vector2[4];
				uvs2 = new Vector2[4];
				
				if(counterClockWise){	//-= Triangle order =-
					triangles[0] = 0;
					triangles[1] = 1;
					triangles[2] = 3;
					triangles[3] = 3;
					triangles[4] = 1;
					triangles[5] = 2;
				}else{
					triangles[0] = 0;
					triangles[1] = 3;
					triangles[2] = 1;
					triangles[3] = 3;
					triangles[4] = 2;
					triangles[5] = 1;
				}
				//-= Vertices (space position) =-
				vertices[0] = new Vector3(xMin, yMax, 0);	//-= Upper Left Vertice =-
				vertices[1] = new Vector3(xMin, yMin, 0);	//-= Lower Left Vertice =-
				vertices[2] = new Vector3(xMax, yMin, 0);	//-= Lower Right Vertice =-
				vertices[3] = new Vector3(xMax, yMax, 0);	//-= Upper Right Vertice =-
					
				//-= UVs (texture pos) =-
				uvs1[0] = new Vector2(uvMin.x, uvMax.y);	//-= Upper Left UV =-
				uvs1[1] = uvMin;							//-= Lower Left UV =-
				uvs1[2] = new Vector2(uvMax.x, uvMin.y);	//-= Lower Right UV =-
				uvs1[3] = uvMax;							//-= Upper Right UV =-
					
				//-= UVs2 (texture pos) =-					same as uv1, but with possible diferences
				uvs2[0] = new Vector2(uvMin2.x, uvMax2.y);	//-= Upper Left UV =-
				uvs2[1] = uvMin2;							//-= Lower Left UV =-
				uvs2[2] = new Vector2(uvMax2.x, uvMin2.y);	//-= Lower Right UV =-
				uvs2[3] = uvMax2;							//-= Upper Right UV =-
			}//-= Generate	with rect
			
			//-= Generate and return a mesh from parts =-
			public static Mesh CreateMeshFromParts(IEnumerable<MeshPart> partsArray){
				Mesh retVal = new Mesh();
				//-= Lists to collect mesh parts =-
				List<Vector3> vertices = new List<Vector3>();
				List<int> triangles = new List<int>();
				List<Vector2> uvs1 = new List<Vector2>();
				List<Vector2> uvs2 = new List<Vector2>();
				//-= Parsing mesh parts =-
				foreach( MeshPart part in partsArray){
					//-= Offsetting triangle pointers by inerting Vertices count =-
					for(int i = 0; i < part.triangles.Length; i++){
						// Offset by the vertices already added. For example, a second 4-vertex
						// part turns indices 0..3 into 4..7.
						triangles.Add(part.triangles[i] + uvs1.Count);
					}
					//-= Adding mesh part to general list =-
					vertices.AddRange(part.vertices);
					uvs1.AddRange(part.uvs1);
					// Parts without uvs2 are padded with zeros so uv2 stays the same length as the
					// vertices.
					uvs2.AddRange(part.uvs2 ?? new Vector2[part.vertices.Length]);
				}
				//-= Finalize Mesh =-
				retVal.Clear();
				retVal.vertices = vertices.ToArray();
				retVal.uv = uvs1.ToArray();
				retVal.uv2 = uvs2.ToArray();
				retVal.triangles = triangles.ToArray();
				retVal.RecalculateNormals();
				
				return retVal;
			}//-= CreateMeshFromParts()
			
		}//-= MeshPart
		
	}//-= MeshTools
	
}//-= namespace
