using System;
using UnityEngine;

/// <summary>
/// Orbits the camera by rotating this transform around Y while the camera sits at -_distance on
/// local Z. The last instance to wake becomes instance.
/// </summary>
public class SofaMoveController : MonoBehaviour
{
    public static SofaMoveController instance { get; private set; }
    public static bool AutoRotate = true;

    public bool updateWait;

    [SerializeField] private Transform _camera;
    [SerializeField] private float _rotateSpeed = 10f;
    [SerializeField] private float _zoomSpeed = 1f;
    [SerializeField] private Vector2 _distanceLimits = new Vector2(2f, 10f);
    [SerializeField] private float _distance = 5f;

    private float _angle;
    private float _savedAngle;
    private float _savedDistance;
    private float _startDistance;
    private Func<bool> _checkBlock;

    private void Awake()
    {
        instance = this;
        _startDistance = _distance;
    }

    private void Update()
    {
        // While updateWait is set or the handler returns true, auto-rotation stops; zoom, reset
        // and return still apply.
        if (updateWait || _checkBlock?.Invoke() == true)
        {
            return;
        }

        if (AutoRotate)
        {
            _angle += _rotateSpeed * Time.deltaTime;
        }

        Apply();
    }

    public void SetCheckBlockHandler(Func<bool> checkBlock)
    {
        _checkBlock = checkBlock;
    }

    public void ZoomFromPanel(float delta)
    {
        // Distance 5, delta 4 and speed 1 give 1, which is clamped to 2.
        _distance = Mathf.Clamp(_distance - delta * _zoomSpeed, _distanceLimits.x, _distanceLimits.y);
        Apply();
    }

    public void SaveCameraPosition()
    {
        _savedAngle = _angle;
        _savedDistance = _distance;
    }

    public void ResetPosition()
    {
        _angle = 0f;
        _distance = _startDistance;
        Apply();
    }

    /// <summary>
    /// SaveCameraPosition must be called first. Otherwise both values are 0 and the camera ends at
    /// distance 0, outside the limits.
    /// </summary>
    public void ReturnCameraPosition()
    {
        _angle = _savedAngle;
        _distance = _savedDistance;
        Apply();
    }

    private void Apply()
    {
        transform.rotation = Quaternion.Euler(0f, _angle, 0f);
        if (_camera != null)
        {
            _camera.localPosition = new Vector3(0f, 0f, -_distance);
        }
    }
}
