/*
 * Fills the sibling WorldMenu's levelsItems, in the editor and at runtime, with the 20 children of
 * its "Levels" child. Child "0i" or "i" goes into slot i−1, so "01" ends up at index 0.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AssignLevelsToWorldMenu : MonoBehaviour {

    void OnEnable()
    {
        WorldMenu worldMenu = GetComponent<WorldMenu>();

        if (worldMenu != null)
        {
            worldMenu.levelsItems = new GameObject[20];
            for (int i = 1; i < worldMenu.levelsItems.Length + 1; i++)
            {
                worldMenu.levelsItems[i - 1] = (i < 10) ? worldMenu.transform.FindChild("Levels").FindChild("0" + i).gameObject : worldMenu.transform.FindChild("Levels").FindChild(i.ToString()).gameObject;
            }
        }
    }
}
