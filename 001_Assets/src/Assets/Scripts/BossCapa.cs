/*
 * Base type for boss abilities; BossBehaviour enables and disables it as capa.
 */
using UnityEngine;

public class BossCapa : MonoBehaviour
{
	void Start ()
	{
	
	}

	void Update ()
	{
	
	}
}
