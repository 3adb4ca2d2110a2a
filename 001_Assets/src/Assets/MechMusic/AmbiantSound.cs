/*
 * On start, parses the string field as a sound enum name and plays that sound at this object's
 * transform; an empty string plays nothing.
 */
using UnityEngine;

public class AmbiantSound : MonoBehaviour {
    public string sound = "";
    void Start()
    {
        if (sound != "")
        {
            MechSoundsManager.Instance.AddSoundAt((MechSoundsManager.mechSounds)System.Enum.Parse(typeof(MechSoundsManager.mechSounds), sound), transform).Play();
        }
    }
}
