/*
 * Eases this transform toward a target's position and rotation on every physics step, closing a
 * fraction Time.deltaTime * speed of the remaining gap each time.
 */
using UnityEngine;

public class CameraFollowing : MonoBehaviour
{
    [SerializeField] private Transform FollowTarget;
    Quaternion lastRotation;
    Vector3 lastPosition;

    [SerializeField] private float RotationSpeed = 1f;
    [SerializeField] private float MoveSpeed = 1f;
    private void Start()
    {
        lastRotation = transform.rotation;
        lastPosition = transform.position;
    }

    private void FixedUpdate()
    {
        // In FixedUpdate, deltaTime equals the fixed step, so at 0.02 with MoveSpeed 1 the camera
        // covers 2% of the gap per step.
        transform.position = Vector3.Lerp(lastPosition, FollowTarget.transform.position, Time.deltaTime * MoveSpeed);
        transform.rotation = Quaternion.Lerp(lastRotation, FollowTarget.transform.rotation, Time.deltaTime * RotationSpeed);

        lastRotation = transform.rotation;
        lastPosition = transform.position;
    }
}
