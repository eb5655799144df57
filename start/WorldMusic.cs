using UnityEngine;

namespace Start
{
    /// <summary>
    /// The World's music system: managers, voices and the music editor.
    /// </summary>
    public static class WorldMusic
    {
        public static void Build(Transform octopus, Transform canvas)
        {
        }
    }
}
