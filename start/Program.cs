using System;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The host's part: registers the scenes, opens the first one and runs the frame loop on typed commands.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--data")
                    Host.SetDataPath(args[++i]);
                else if (args[i] == "--scene")
                    scene = args[++i];
            }

            Scenes.Register();
            Host.LoadScene(scene ?? Scenes.Boot);
            Host.Run(Console.In);
            return 0;
        }
    }
}
