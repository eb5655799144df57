using UnityEngine;

namespace Start
{
    /// <summary>
    /// One builder per scene that the code loads: each creates what that scene holds.
    /// </summary>
    public static class Scenes
    {
        public const string Boot = "Initialization";

        public static void Register()
        {
            Host.RegisterScene(Boot, () => { });
        }
    }
}
