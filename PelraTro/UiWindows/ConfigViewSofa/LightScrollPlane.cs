/*
 * Lets the user drag a light marker across a bounded plane with the right mouse button and aims a
 * light from there. Each frame the marker turns to face pointLightLook, and lightRoot takes that
 * rotation plus an extra X tilt. The marker's local position is stored in ConfigurationSave, and
 * its world position is raised through OnWorldPointInBoundPlane.
 */
using System;
using PelraTro.SelteVelCore.Sdk;
using UnityEngine;

namespace PelraTro.UiWindows.ConfigViewSofa
{
public class LightScrollPlane : MonoBehaviour
{
    [SerializeField] private Transform lightRoot;
    [SerializeField] private Camera screenCamera;
    [SerializeField] private Renderer colliderPlane;
    [SerializeField] private Collider colliderBound;
    [SerializeField] private Transform pointLightLook;
    [SerializeField] private Transform pointLightInPanel;
    [SerializeField] private DistanceToPoint _distanceToPoint;
    public Action<Vector3> OnWorldPointInBoundPlane;

    [SerializeField, Range(-100f, 100f)] private float localRotation;

    #region Debug
    [Header("Debug")]
    [SerializeField] private float radiusGizmos = 1f;
    
    public void DebugSetRotation(float angle)
    {
        localRotation = angle;
        UpdateLookAt();
    }
    #endregion

    public void SetDistanceLight(float distance)
    {
        _distanceToPoint.SetDistance(distance);
        UpdateLookAt();
    }

    public void SetPointToPlane(Vector3 point)
    {
        pointLightInPanel.localPosition = point;
        UpdateLookAt();
    }

    public void Reset()
    {
        SetPointToPlane(Vector3.zero);
        UpdateLookAt();
    }

    void Update()
    {
        if (Input.GetMouseButton(1))
        {
            // The first hit on colliderPlane's object wins. Its point is pulled into colliderBound
            // with ClosestPoint, so the marker cannot leave the bound.
            var rayCasts = Physics.RaycastAll(screenCamera.ScreenPointToRay(Input.mousePosition));
            if (rayCasts != null)
            {
                foreach (var hitInfo in rayCasts)
                {
                    if (hitInfo.collider.gameObject == colliderPlane.gameObject)
                    {
                        pointLightInPanel.position = colliderBound.ClosestPoint(hitInfo.point);
                        break;
                    }
                }
            }
        }

        // Runs even without input, so the aim follows changes to the target or the tilt.
        UpdateLookAt();
    }

    public void ForceUpdateLookAt()
    {
        UpdateLookAt();
    }

    void UpdateLookAt()
    {
        pointLightInPanel.LookAt(pointLightLook);
        UpdateRotation(pointLightInPanel.rotation);
        ConfigurationSave.ConfigurationData.pointInLightPlan = pointLightInPanel.localPosition;
        OnWorldPointInBoundPlane?.Invoke(pointLightInPanel.position);
    }

    void UpdateRotation(Quaternion quaternion)
    {
        // The tilt is multiplied on the left, so it is applied about the world X axis after the
        // look rotation.
        lightRoot.rotation = Quaternion.Euler(new Vector3(localRotation, 0, 0)) * quaternion;
    }
    
    void OnDrawGizmos()
    {
        Gizmos.DrawSphere(pointLightInPanel.position, radiusGizmos);
    }
}
}
