// Stand-in for the Unity engine: drawing calls, which draw nothing here.
namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>Draws nothing; the destination becomes the active render target.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            RenderTexture.active = dest;
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            RenderTexture.active = dest;
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
        {
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }

    /// <summary>Editor drawing aids: the colour and matrix are kept, lines and cubes are not drawn.</summary>
    public static class Gizmos
    {
        private static Color gizmoColor = Color.white;
        private static Matrix4x4 gizmoMatrix = Matrix4x4.identity;

        public static Color color
        {
            get { return gizmoColor; }
            set { gizmoColor = value; }
        }

        public static Matrix4x4 matrix
        {
            get { return gizmoMatrix; }
            set { gizmoMatrix = value; }
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}
