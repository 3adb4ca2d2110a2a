using UnityEngine;

/// <summary>
/// basic mouvement behaviour for the big Tv Screens in the options menu
/// </summary>
public class BigTVOptionBehaviour : MonoBehaviour
{
    public Vector3 targetPosition = new Vector3(0, 0, 0); // target position
    public float speed = 0f; // mouvement speed
    private Transform _transform;

    private void Awake()
    {
        _transform = transform;
        // Starts at rest: the target is the current position until something else sets it.
        targetPosition = _transform.position;
    }

    private void Update()
    {
        // Eases toward the target, scaled by frame time; a speed of 0 leaves the screen where it
        // is.
        _transform.position = Vector3.Lerp(_transform.position, targetPosition, speed * Time.deltaTime);
    }
}
