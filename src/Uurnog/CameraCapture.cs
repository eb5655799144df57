/*
 * Renders this object's camera view into an off-screen texture and, on the screenshot input, saves
 * it as a PNG in the settings file's folder. On a press, Update sizes a texture from the settings
 * and Capture fills it through a temporary render texture. The PNG then goes to the first free
 * numbered name, and a release logs a message and reveals the folder.
 */
using UnityEngine;
using DravaVia;
using System.IO;

namespace Uurnog
{
    public class CameraCapture : MonoBehaviour
    {
        FunctionInputManager functionInputManager;
        InitializationManager initializationManager;
        DebugFeedManager debugFeedManager;
        SettingsManager settingsManager;

        public Camera captureCamera;

        void Awake()
        {
            initializationManager = Octopus.GetManager<InitializationManager>();
            functionInputManager = Octopus.GetManager<FunctionInputManager>();
            debugFeedManager = Octopus.GetManager<DebugFeedManager>();
            settingsManager = Octopus.GetManager<SettingsManager>();
        }

        public void Capture(Texture2D targetTexture)
        {
            // captureCamera takes on all of this object's camera settings, so the capture matches
            // the on-screen view but renders to its own target.
            captureCamera.CopyFrom(GetComponent<Camera>());

            RenderTexture renderTexture = new RenderTexture(targetTexture.width, targetTexture.height, 24);

            // ReadPixels below reads from RenderTexture.active, so it must be set before
            // rendering; the 24 gives the render texture a 24-bit depth buffer.
            RenderTexture.active = renderTexture;
            captureCamera.targetTexture = renderTexture;
            captureCamera.Render();

            targetTexture.ReadPixels(new Rect(0, 0, targetTexture.width, targetTexture.height), 0, 0);
            targetTexture.Apply();
            // Both references are cleared before Destroy so neither the camera nor the active slot
            // is left pointing at the freed texture.
            captureCamera.targetTexture = null;
            RenderTexture.active = null;

            Destroy(renderTexture);
        }

        void Update()
        {
            if(functionInputManager.PressedScreenShot())
            {
                SettingsManager.Settings settings = settingsManager.settings;
                Texture2D tex = new Texture2D(settings.screenshotWidth, settings.screenshotHeight, TextureFormat.RGB24, false);
                Capture(tex);

                byte[] bytes = tex.EncodeToPNG();
                Destroy(tex);

                int i = 0;
                var directory = Path.GetDirectoryName(initializationManager.GetSettingsPath());

                // Counts up from 0 until a name is unused: with Screen Shot 0 and 1 present, the
                // new file is Screen Shot 2.png.
                while(System.IO.File.Exists(directory + "/Screen Shot " + i + ".png"))
                {
                    i += 1;
                }

                using(var stream = new FileStream(directory + "/Screen Shot " + i + ".png", FileMode.Create))
                {
                    using(BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write(bytes);
                    }
                }
            }

            if(functionInputManager.ReleasedScreenShot())
            {
                debugFeedManager.LogSpecial("Capture complete!");
                var directory = Path.GetDirectoryName(initializationManager.GetSettingsPath());
                Toolbox.SystemTools.RevealInExplorer(directory);
            }
        }
    }
}
