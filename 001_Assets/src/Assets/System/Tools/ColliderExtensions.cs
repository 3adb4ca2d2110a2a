/*
 * Writes collider.enabled only when it differs from the requested value.
 */
using UnityEngine;

public static class ColliderExtensions
{
    public static void SecureEnable(this Collider collider, bool enabled)
    {
        if (collider.enabled != enabled)
        {
            collider.enabled = enabled;
        }
    }
}
