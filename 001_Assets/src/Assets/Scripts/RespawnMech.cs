/*
 * Forwards Respawn to the assigned mech controller when one is set, and clears the sprite
 * renderer's sprite.
 */
using UnityEngine;

public class RespawnMech : MonoBehaviour
{
    public MechController mechController;
    public SpriteRenderer spriteRenderer;

    public void Respawn() {
        if(mechController != null) {
            mechController.Respawn();
        }
    }

    public void noSprite() {
        spriteRenderer.sprite = null;
    }
}
