// Stand-in for the Unity engine: an orthographic camera that maps between screen and world and draws nothing.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        SolidColor = 2
    }

    public enum TransparencySortMode
    {
        Orthographic = 2
    }

    /// <summary>
    /// Always orthographic. The view fills the screen (Screen.width x Screen.height pixels), or the
    /// target texture when one is set. Screen pixel (0, 0) is the bottom-left corner; the view spans
    /// 2 * orthographicSize world units vertically, centred on the camera. The camera's position and
    /// rotation place the view; its scale is ignored. A screen point's z is the distance in front
    /// of the camera.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        private float size = 5f;
        private Color background = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        private CameraClearFlags clear = CameraClearFlags.SolidColor;
        private TransparencySortMode sortMode;
        private RenderTexture target;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public float orthographicSize
        {
            get { return size; }
            set { size = value; }
        }

        public Color backgroundColor
        {
            get { return background; }
            set { background = value; }
        }

        public CameraClearFlags clearFlags
        {
            get { return clear; }
            set { clear = value; }
        }

        public TransparencySortMode transparencySortMode
        {
            get { return sortMode; }
            set { sortMode = value; }
        }

        public RenderTexture targetTexture
        {
            get { return target; }
            set { target = value; }
        }

        public int pixelWidth
        {
            get { return target != null ? target.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return target != null ? target.height : Screen.height; }
        }

        public float aspect
        {
            get { return pixelHeight == 0 ? 0f : (float)pixelWidth / pixelHeight; }
        }

        /// <summary>Nothing is drawn.</summary>
        public void Render()
        {
        }

        /// <summary>Takes the other camera's settings and its world position and rotation.</summary>
        public void CopyFrom(Camera other)
        {
            size = other.size;
            background = other.background;
            clear = other.clear;
            sortMode = other.sortMode;
            target = other.target;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = size;
            float halfWidth = size * aspect;
            return new Vector3(local.x / halfWidth * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float vx = position.x / pixelWidth;
            float vy = position.y / pixelHeight;
            Vector3 local = new Vector3((vx * 2f - 1f) * size * aspect, (vy * 2f - 1f) * size, position.z);
            return transform.position + transform.rotation * local;
        }
    }
}
