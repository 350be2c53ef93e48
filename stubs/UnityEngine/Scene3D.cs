// Stand-in for Unity's camera, lights, physics queries, animation and audio: nothing is rendered, hit or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Depth = 3,
    }

    public class Camera : Behaviour
    {
        private static Camera _main;

        /// <summary>
        /// Takes the first Camera found and keeps it; Unity looks for an enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => _main != null ? _main : _main = Object.FindObjectOfType<Camera>();

        public float aspect { get; set; } = 16f / 9f;

        public CameraClearFlags clearFlags { get; set; }

        public RenderTexture targetTexture { get; set; }

        public void Render()
        {
        }

        public void ResetAspect()
        {
        }

        /// <summary>
        /// Starts at the screen point itself and points along world forward; Unity projects the
        /// point through the camera.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray(position, Vector3.forward);
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;

        public Color color { get; set; } = Color.white;
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }

        public Vector3 origin { get; }

        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }

        public Transform transform => collider?.transform;

        public Vector3 point { get; set; }

        public float distance { get; set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Never hits; Unity tests the ray against the colliders in the scene.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            return false;
        }

        public static RaycastHit[] RaycastAll(Ray ray) => new RaycastHit[0];
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint;
            return true;
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();

        /// <summary>
        /// Uses string.GetHashCode, which can differ between runs, unlike Unity's hash, which is
        /// fixed for a given name.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        public bool GetBool(string name) => GetBool(StringToHash(name));

        public bool GetBool(int id) => _bools.TryGetValue(id, out var value) && value;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public void SetBool(int id, bool value) => _bools[id] = value;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public bool playOnAwake { get; set; }

        public void Play()
        {
        }
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }

        public static float volume { get; set; } = 1f;
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }
}
