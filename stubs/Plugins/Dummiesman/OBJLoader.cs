// Replacement for Dummiesman's OBJ importer: parses an OBJ file into a GameObject with one child
// (MeshFilter and MeshRenderer) for each object or group of the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Dummiesman
{
    /// <summary>
    /// Parse negates x in positions and normals and fans each face into triangles in reversed
    /// corner order, so "f 1 2 3 4" gives corners (0,2,1) and (0,3,2). Each object or group keeps
    /// its own vertex lists and reuses a vertex when the same corner text repeats, and parts
    /// without faces are dropped. Face indices are 1-based, or count back from the end when
    /// negative. Lines such as mtllib and usemtl are ignored, and each renderer's material only
    /// takes the part's name.
    /// </summary>
    public class OBJLoader
    {
        public GameObject Load(string path)
        {
            return Build(Path.GetFileNameWithoutExtension(path), Parse(File.ReadAllLines(path)));
        }

        internal static List<ObjPart> Parse(IEnumerable<string> lines)
        {
            var positions = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var parts = new List<ObjPart>();
            var current = new ObjPart("default");
            parts.Add(current);
            foreach (var raw in lines)
            {
                var tokens = raw.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0)
                {
                    continue;
                }

                switch (tokens[0])
                {
                    case "v":
                        positions.Add(new Vector3(-Float(tokens[1]), Float(tokens[2]), Float(tokens[3])));
                        break;
                    case "vn":
                        normals.Add(new Vector3(-Float(tokens[1]), Float(tokens[2]), Float(tokens[3])));
                        break;
                    case "vt":
                        uvs.Add(new Vector2(Float(tokens[1]), Float(tokens[2])));
                        break;
                    case "o":
                    case "g":
                        current = new ObjPart(tokens.Length > 1 ? tokens[1] : "default");
                        parts.Add(current);
                        break;
                    case "f":
                        var corners = tokens.Skip(1).Select(corner => current.AddCorner(corner, positions, normals, uvs)).ToList();
                        for (var i = 1; i + 1 < corners.Count; i++)
                        {
                            current.Triangles.AddRange(new[] { corners[0], corners[i + 1], corners[i] });
                        }

                        break;
                }
            }

            return parts.Where(part => part.Triangles.Count > 0).ToList();
        }

        internal static GameObject Build(string name, List<ObjPart> parts)
        {
            var root = new GameObject(name);
            foreach (var part in parts)
            {
                var child = new GameObject(part.Name);
                child.transform.SetParent(root.transform);
                var mesh = new Mesh
                {
                    name = part.Name,
                    vertices = part.Vertices.ToArray(),
                    normals = part.Normals.ToArray(),
                    uv = part.Uvs.ToArray(),
                    triangles = part.Triangles.ToArray(),
                };
                child.AddComponent<MeshFilter>().mesh = mesh;
                child.AddComponent<MeshRenderer>().material.name = part.Name;
            }

            return root;
        }

        private static float Float(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        internal sealed class ObjPart
        {
            private readonly Dictionary<string, int> _corners = new Dictionary<string, int>();

            public ObjPart(string name)
            {
                Name = name;
            }

            public string Name { get; }
            public List<Vector3> Vertices { get; } = new List<Vector3>();
            public List<Vector3> Normals { get; } = new List<Vector3>();
            public List<Vector2> Uvs { get; } = new List<Vector2>();
            public List<int> Triangles { get; } = new List<int>();

            public int AddCorner(string corner, List<Vector3> positions, List<Vector3> normals, List<Vector2> uvs)
            {
                if (_corners.TryGetValue(corner, out var index))
                {
                    return index;
                }

                var refs = corner.Split('/');
                Vertices.Add(positions[Index(refs[0], positions.Count)]);
                Uvs.Add(refs.Length > 1 && refs[1].Length > 0 ? uvs[Index(refs[1], uvs.Count)] : Vector2.zero);
                Normals.Add(refs.Length > 2 && refs[2].Length > 0 ? normals[Index(refs[2], normals.Count)] : Vector3.zero);
                _corners[corner] = Vertices.Count - 1;
                return Vertices.Count - 1;
            }

            private static int Index(string text, int count)
            {
                var value = int.Parse(text, CultureInfo.InvariantCulture);
                return value < 0 ? count + value : value - 1;
            }
        }
    }
}
