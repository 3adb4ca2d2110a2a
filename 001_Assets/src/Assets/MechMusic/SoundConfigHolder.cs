/*
 * ScriptableObject asset holding a list of sound clip entries, each with volume, range and a 3D
 * flag, plus the divisor that MechSoundsManager applies to the saved sound volume.
 */
using System.Collections.Generic;
using UnityEngine;
 
[System.Serializable]
public class SoundConfig
{
	public AudioClip clip;
	public bool foldout;
	public float volume = 1;
	public float range = 35;
	public bool sound3D = true;
}
 
public class SoundConfigHolder : ScriptableObject
{
	public List<SoundConfig> Items = new List<SoundConfig>();
	public float soundsVolumeFactor = 12;
}
