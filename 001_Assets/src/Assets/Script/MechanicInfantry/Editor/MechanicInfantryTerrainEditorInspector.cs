using UnityEngine;
using UnityEditor;

//Custom editor of the terrain editor : its buttons, and the brush in the scene view
[CustomEditor(typeof(MechanicInfantryTerrainEditor))]
public class MechanicInfantryTerrainEditorInspector : Editor
{
    public override void OnInspectorGUI()
    {
        MechanicInfantryTerrainEditor terrain = (MechanicInfantryTerrainEditor)target;
        DrawDefaultInspector();

        if (terrain.map.sizeChanged && GUILayout.Button("Resize Map"))
        {
            terrain.ResizeMap(terrain.map.w, terrain.map.h);
        }
        if (terrain.matChanged && GUILayout.Button("Refresh Material"))
        {
            terrain.RefreshMaterial();
        }
        if (GUILayout.Button("Refresh Map"))
        {
            terrain.RefreshMap();
        }
        if (GUILayout.Button("Erase All"))
        {
            terrain.EraseAll();
        }
        if (GUILayout.Button(terrain.hidden ? "Show" : "Hide"))
        {
            terrain.hidden = !terrain.hidden;
        }
        if (GUILayout.Button("Bake"))
        {
            terrain.Bake();
        }
        if (GUILayout.Button("Import Terrain"))
        {
            terrain.importTerrain(1 << LayerMask.NameToLayer(terrain.terrainColliderLayer));
        }
    }

    //Left click or drag paints the cell under the mouse, shift erases
    void OnSceneGUI()
    {
        MechanicInfantryTerrainEditor terrain = (MechanicInfantryTerrainEditor)target;
        Event e = Event.current;
        if (!terrain.drawEnable || e.button != 0 || (e.type != EventType.MouseDown && e.type != EventType.MouseDrag))
        {
            return;
        }
        Ray ray = HandleUtility.GUIPointToWorldRay(e.mousePosition);
        Vector3 point = ray.GetPoint(-ray.origin.z / ray.direction.z);
        int x = Mathf.RoundToInt(point.x);
        int y = Mathf.RoundToInt(point.y);
        if (e.shift)
        {
            terrain.EraseAt(x, y);
        }
        else
        {
            terrain.DrawAt(x, y);
        }
        e.Use();
    }
}
