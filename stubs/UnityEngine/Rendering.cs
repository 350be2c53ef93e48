// Stand-in for Unity's rendering types: they keep the values set on them and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Always makes a new shader with the given name; Unity returns null when no shader has
        /// that name.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _properties = new Dictionary<string, object>(source._properties);
            _keywords = new HashSet<string>(source._keywords);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Vector2 mainTextureScale
        {
            get => _properties.TryGetValue("_MainTex_ST", out var v) ? (Vector2)v : Vector2.one;
            set => _properties["_MainTex_ST"] = value;
        }

        public Vector2 mainTextureOffset
        {
            get => _properties.TryGetValue("_MainTex_Offset", out var v) ? (Vector2)v : Vector2.zero;
            set => _properties["_MainTex_Offset"] = value;
        }

        public bool HasProperty(string propertyName) => _properties.ContainsKey(propertyName);

        public void SetColor(string propertyName, Color value) => _properties[propertyName] = value;

        public Color GetColor(string propertyName) => _properties.TryGetValue(propertyName, out var v) ? (Color)v : Color.white;

        public void SetFloat(string propertyName, float value) => _properties[propertyName] = value;

        public float GetFloat(string propertyName) => _properties.TryGetValue(propertyName, out var v) ? (float)v : 0f;

        public void SetVector(string propertyName, Vector4 value) => _properties[propertyName] = value;

        public Vector4 GetVector(string propertyName) => _properties.TryGetValue(propertyName, out var v) ? (Vector4)v : Vector4.zero;

        public void SetTexture(string propertyName, Texture value) => _properties[propertyName] = value;

        public Texture GetTexture(string propertyName) => _properties.TryGetValue(propertyName, out var v) ? (Texture)v : null;

        public void SetTextureOffset(string propertyName, Vector2 value) => _properties[propertyName + "_Offset"] = value;

        public void SetTextureScale(string propertyName, Vector2 value) => _properties[propertyName + "_ST"] = value;

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);

        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
    }

    public class Renderer : Component
    {
        private Material[] _materials = { new Material(new Shader { name = "Standard" }) };

        public bool enabled { get; set; } = true;

        public bool receiveShadows { get; set; } = true;

        public Material material
        {
            // Returns the stored material itself, so changes reach sharedMaterial too; Unity's
            // getter gives the renderer its own copy of the material.
            get => _materials.Length > 0 ? _materials[0] : null;
            set => _materials = new[] { value };
        }

        public Material sharedMaterial
        {
            get => material;
            set => material = value;
        }

        public Material[] materials
        {
            // Hands out the stored array; Unity returns a copy, so writing an element of it there
            // does not change the renderer.
            get => _materials;
            set => _materials = value;
        }

        public Material[] sharedMaterials
        {
            get => _materials;
            set => _materials = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }

        public Mesh sharedMesh
        {
            get => mesh;
            set => mesh = value;
        }
    }

    public sealed class Mesh : Object
    {
        private readonly List<int[]> _subMeshes = new List<int[]>();

        public Vector3[] vertices { get; set; } = new Vector3[0];

        public Vector3[] normals { get; set; } = new Vector3[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                while (_subMeshes.Count < value)
                {
                    _subMeshes.Add(new int[0]);
                }

                _subMeshes.RemoveRange(value, _subMeshes.Count - value);
            }
        }

        public int[] triangles
        {
            get => _subMeshes.Count == 0 ? new int[0] : _subMeshes[0];
            set
            {
                subMeshCount = 1;
                _subMeshes[0] = value;
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            _subMeshes[submesh] = triangles;
        }

        public int[] GetTriangles(int submesh)
        {
            return _subMeshes[submesh];
        }

        /// <summary>
        /// Leaves normals as they are; Unity computes them from the vertices and triangles.
        /// </summary>
        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
        }
    }
}
