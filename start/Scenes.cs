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
            Common.MakeMixer();
            Host.SetExecutionOrder(typeof(Uurnog.UpdateManagerFirst), -10000);
            Host.SetExecutionOrder(typeof(Uurnog.UpdateManagerLast), 10000);
            WorldSpawnables.IgnoreLayerCollisions();
            Host.RegisterScene(Boot, FrontScenes.BuildBoot);
            Host.RegisterScene("Launcher", FrontScenes.BuildLauncher);
            Host.RegisterScene("Main Menu", FrontScenes.BuildMainMenu);
            Host.RegisterScene("World", WorldScene.Build);
        }
    }
}
