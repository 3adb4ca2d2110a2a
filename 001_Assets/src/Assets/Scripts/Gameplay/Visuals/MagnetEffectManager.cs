/*
 * Serves as a scene singleton that gives out the two magnet effect materials and scrolls them. The
 * instance is found lazily with FindObjectOfType, and an error is logged if none exists. Each
 * material is cloned on first access so the offset changes do not touch the assets. Every
 * MagnetEffect renderer shares the clone, so one offset update per FixedUpdate scrolls every field
 * of that kind.
 */
using UnityEngine;

public class MagnetEffectManager : MonoBehaviour
{
    [SerializeField]
    private Material _magnetEffectMatIn;

    [SerializeField]
    private Material _magnetEffectMatOut;

    private bool matInInit = false;
    private bool matOutInit = false;

    private static MagnetEffectManager _instance;

    public Material magnetEffectMatIn
    {
        get
        {
            //Clone material to instance it
            if (!matInInit)
            {
                // After this swap, the serialized field holds the clone; the flag stops it from
                // being cloned again.
                _magnetEffectMatIn = new Material(_magnetEffectMatIn);
                matInInit = true;
            }

            return _magnetEffectMatIn;
        }
    }

    public Material magnetEffectMatOut
    {
        get
        {
            if (!matOutInit)
            {
                _magnetEffectMatOut = new Material(_magnetEffectMatOut);
                matOutInit = true;
            }

            return _magnetEffectMatOut;
        }
    }

    public static MagnetEffectManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(MagnetEffectManager)) as MagnetEffectManager;
                if (_instance == null)
                {
                    Debug.LogError("MagnetEffectManager missing in Scene");
                }
            }
            return _instance;
        }
    }

    void FixedUpdate()
    {
        // Reading the properties here also clones both materials if no magnet has asked for them
        // yet.
        magnetEffectMatOut.mainTextureOffset = new Vector2(0, -Time.time);
        magnetEffectMatIn.mainTextureOffset = new Vector2(0, -Time.time);
    }


}
