// Stand-in for the Unity engine: renderer components that keep their settings and draw nothing.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool rendererEnabled = true;
        private Material rendererMaterial;

        public bool enabled
        {
            get { return rendererEnabled; }
            set { rendererEnabled = value; }
        }

        public Material sharedMaterial
        {
            get { return rendererMaterial; }
            set { rendererMaterial = value; }
        }

        /// <summary>
        /// The first read copies the shared material into one that belongs to this renderer and
        /// puts it in place; later reads give that same copy.
        /// </summary>
        public Material material
        {
            get
            {
                if (rendererMaterial == null)
                {
                    return null;
                }
                if (rendererMaterial.instanceOwner != this)
                {
                    Material copy = new Material(rendererMaterial);
                    copy.name = rendererMaterial.name + " (Instance)";
                    copy.instanceOwner = this;
                    rendererMaterial = copy;
                }
                return rendererMaterial;
            }
        }

        /// <summary>The world-space box around what this renderer would draw.</summary>
        public Bounds bounds
        {
            get { return GetWorldBounds(); }
        }

        internal virtual Bounds GetWorldBounds()
        {
            Bounds b = new Bounds();
            b.center = transform.position;
            return b;
        }

        /// <summary>The axis-aligned world box around a local box moved by the transform.</summary>
        internal Bounds TransformBounds(Bounds local)
        {
            Vector3 c = local.center;
            Vector3 e = local.size * 0.5f;
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    c.x + ((i & 1) == 0 ? -e.x : e.x),
                    c.y + ((i & 2) == 0 ? -e.y : e.y),
                    c.z + ((i & 4) == 0 ? -e.z : e.z));
                Vector3 p = transform.TransformPoint(corner);
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            Bounds b = new Bounds();
            b.center = (min + max) * 0.5f;
            b.size = max - min;
            return b;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh mesh;

        public Mesh sharedMesh
        {
            get { return mesh; }
            set { mesh = value; }
        }
    }

    /// <summary>Its bounds are the mesh bounds of the MeshFilter beside it, in world space.</summary>
    public class MeshRenderer : Renderer
    {
        internal override Bounds GetWorldBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null)
            {
                return base.GetWorldBounds();
            }
            return TransformBounds(filter.sharedMesh.bounds);
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    /// <summary>A line through world-space points; new lines have two points, (0,0,0) and (0,0,1).</summary>
    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) };
        private Color lineStartColor = Color.white;
        private Color lineEndColor = Color.white;

        public Color startColor
        {
            get { return lineStartColor; }
            set { lineStartColor = value; }
        }

        public Color endColor
        {
            get { return lineEndColor; }
            set { lineEndColor = value; }
        }

        /// <summary>Growing keeps the points there are and adds points at the origin.</summary>
        public int numPositions
        {
            get { return positions.Length; }
            set
            {
                Vector3[] resized = new Vector3[Math.Max(0, value)];
                Array.Copy(positions, resized, Math.Min(resized.Length, positions.Length));
                positions = resized;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            positions[index] = position;
        }

        /// <summary>Sets as many points as both the array and the current count allow.</summary>
        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, this.positions, Math.Min(positions.Length, this.positions.Length));
        }

        internal override Bounds GetWorldBounds()
        {
            if (positions.Length == 0)
            {
                return base.GetWorldBounds();
            }
            Vector3 min = positions[0];
            Vector3 max = positions[0];
            foreach (Vector3 p in positions)
            {
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            Bounds b = new Bounds();
            b.center = (min + max) * 0.5f;
            b.size = max - min;
            return b;
        }
    }
}
