// Stand-in for the Unity engine: Screen, Resolution, QualitySettings, Cursor and CursorLockMode (values kept).
namespace UnityEngine
{
    public struct Resolution
    {
        private int m_Width;
        private int m_Height;

        internal Resolution(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }
    }

    /// <summary>
    /// A 1920x1080 display. The game window starts full screen at the display size, and
    /// SetResolution changes the window size and mode.
    /// </summary>
    public sealed class Screen
    {
        private static readonly Resolution display = new Resolution(1920, 1080);

        // The sizes the display offers, in ascending order as the engine lists them.
        private static readonly Resolution[] displayResolutions = new Resolution[]
        {
            new Resolution(640, 480),
            new Resolution(800, 600),
            new Resolution(1024, 768),
            new Resolution(1280, 720),
            new Resolution(1280, 1024),
            new Resolution(1366, 768),
            new Resolution(1600, 900),
            new Resolution(1920, 1080),
        };

        private static int s_Width = display.width;
        private static int s_Height = display.height;
        private static bool s_FullScreen = true;

        private Screen()
        {
        }

        /// <summary>Width of the game window in pixels.</summary>
        public static int width
        {
            get { return s_Width; }
        }

        /// <summary>Height of the game window in pixels.</summary>
        public static int height
        {
            get { return s_Height; }
        }

        public static bool fullScreen
        {
            get { return s_FullScreen; }
        }

        /// <summary>The display mode in use: the window size when full screen, else the desktop.</summary>
        public static Resolution currentResolution
        {
            get { return s_FullScreen ? new Resolution(s_Width, s_Height) : display; }
        }

        /// <summary>A copy of the list of sizes the display offers.</summary>
        public static Resolution[] resolutions
        {
            get { return (Resolution[])displayResolutions.Clone(); }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (width <= 0 || height <= 0)
            {
                return;
            }
            s_Width = width;
            s_Height = height;
            s_FullScreen = fullscreen;
        }
    }

    public sealed class QualitySettings
    {
        private static int s_AntiAliasing;
        private static int s_VSyncCount = 1;

        private QualitySettings()
        {
        }

        /// <summary>Multisample count (0, 2, 4 or 8).</summary>
        public static int antiAliasing
        {
            get { return s_AntiAliasing; }
            set { s_AntiAliasing = value; }
        }

        /// <summary>Vertical blanks to wait per frame (0 = no wait).</summary>
        public static int vSyncCount
        {
            get { return s_VSyncCount; }
            set { s_VSyncCount = value; }
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
    }

    public sealed class Cursor
    {
        private static bool s_Visible = true;
        private static CursorLockMode s_LockState = CursorLockMode.None;

        private Cursor()
        {
        }

        public static bool visible
        {
            get { return s_Visible; }
            set { s_Visible = value; }
        }

        public static CursorLockMode lockState
        {
            get { return s_LockState; }
            set { s_LockState = value; }
        }
    }
}
