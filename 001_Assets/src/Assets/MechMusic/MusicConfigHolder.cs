/*
 * ScriptableObject asset holding a list of music clip entries, each with its own volume, plus a
 * global music volume factor.
 */
using System.Collections.Generic;
using UnityEngine;
 
[System.Serializable]
public class MusicConfig
{
	public AudioClip clip;
	public bool foldout;
	public float volume = 1;
}
 
public class MusicConfigHolder : ScriptableObject
{
	public List<MusicConfig> Items = new List<MusicConfig>();
	public float musicVolumeFactor = 8;
}
