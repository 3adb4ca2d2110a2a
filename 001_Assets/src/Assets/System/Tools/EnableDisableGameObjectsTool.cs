/*
 * Stores an inspector-set array of game objects and one enabled flag, and declares no methods that
 * read them.
 */
using UnityEngine;

public class EnableDisableGameObjectsTool : MonoBehaviour
{
	[SerializeField]
	private GameObject[] enableDisableTargets;
	/// <summary>
	/// One flag covers every target in the array.
	/// </summary>
	[SerializeField]
	private bool objectsEnabled;
}
