// Stand-in for Unity's cameras, renderers, materials and meshes (state only, nothing is drawn), written for these scripts; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>
        /// With no enabled camera tagged MainCamera, this stub returns the first enabled camera it
        /// finds, unlike Unity, which returns null in that case.
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                    if (c.enabled && first == null)
                    {
                        first = c;
                    }
                }
                return first;
            }
        }

        float PixelsPerUnit { get { return Screen.height / (2f * (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f)); } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Quaternion r = transform.rotation;
            Vector3 p = new Quaternion(-r.x, -r.y, -r.z, r.w) * (position - transform.position);
            float s = PixelsPerUnit / p.z;
            return new Vector3(Screen.width / 2f + p.x * s, Screen.height / 2f + p.y * s, p.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float s = position.z / PixelsPerUnit;
            var p = new Vector3((position.x - Screen.width / 2f) * s, (position.y - Screen.height / 2f) * s, position.z);
            return transform.position + transform.rotation * p;
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null || cam.gameObject == null)
            {
                return worldPoint;
            }
            return cam.WorldToScreenPoint(worldPoint);
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Every name gives a new Shader here, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
        }

        public void SetFloat(string name, float value) { floats[name] = value; }

        public float GetFloat(string name)
        {
            float v;
            floats.TryGetValue(name, out v);
            return v;
        }
    }

    public class Mesh : Object
    {
        Vector3[] v = new Vector3[0];
        Vector3[] n = new Vector3[0];
        int[] t = new int[0];

        public Vector3[] vertices { get { return (Vector3[])v.Clone(); } set { v = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])n.Clone(); } set { n = (Vector3[])value.Clone(); } }
        public int[] triangles { get { return (int[])t.Clone(); } set { t = (int[])value.Clone(); } }

        internal Mesh Copy()
        {
            return new Mesh { v = v, n = n, t = t, name = name + " Instance" };
        }
    }

    public class MeshFilter : Component
    {
        Mesh own;

        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && !ReferenceEquals(own, sharedMesh))
                {
                    own = sharedMesh = sharedMesh.Copy();
                }
                return sharedMesh;
            }
            set { own = sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        Material own;
        public int sortingOrder;

        public Material sharedMaterial { get; set; }

        public Material material
        {
            get
            {
                if (sharedMaterial != null && !ReferenceEquals(own, sharedMaterial))
                {
                    own = sharedMaterial = new Material(sharedMaterial);
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float startWidth = 1f;

        /// <summary>
        /// Empty in this stub, unlike Unity, whose Clear removes every point of the trail.
        /// </summary>
        public void Clear() { }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class Animator : Behaviour { }

    public class ParticleSystem : Component
    {
        float shapeRadius = 1f;

        public ShapeModule shape { get { return new ShapeModule(this); } }

        public struct ShapeModule
        {
            ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float radius { get { return system.shapeRadius; } set { system.shapeRadius = value; } }
        }
    }
}
