/*
 * Recovers a screenshot with per-pixel transparency by rendering the main camera over solid black,
 * then over solid white, and comparing the two readings. capture merges the result into the
 * white-pass texture and restores the camera's clear flags and background; captureScreenshot
 * covers the whole screen, and its file overload writes a PNG and destroys the texture.
 */
using System.IO;

using UnityEngine;    

public class zzTransparencyCapture
{

    public zzTransparencyCapture() {
    }

    public static Texture2D capture(Rect pRect) {
        Camera lCamera = Camera.main;
        // Saved so the camera's settings can be restored after both renders.
        CameraClearFlags lSaveClearFlags = lCamera.clearFlags;
        Color lSaveBackground = lCamera.backgroundColor;
        
        // Solid-colour clearing makes empty background read exactly black, then exactly white.
        lCamera.clearFlags = CameraClearFlags.SolidColor;
        
        lCamera.backgroundColor = Color.black;
        lCamera.Render();
        
        Texture2D lScreenShotWhenBlack = captureView(pRect);
        
        lCamera.backgroundColor = Color.white;
        lCamera.Render();
        
        Texture2D lScreenShotWhenWhite = captureView(pRect);
        
        for(int i = 0; i < lScreenShotWhenWhite.width; i++) {
            for(int j = 0; j < lScreenShotWhenWhite.height; j++) {
                Color lColorWhenBlack = lScreenShotWhenBlack.GetPixel(i, j);
                Color lColorWhenWhite = lScreenShotWhenWhite.GetPixel(i, j);
                
                // Pixels equal to Color.clear in the black pass keep their white-pass value.
                if(lColorWhenBlack != Color.clear) {
                    lScreenShotWhenWhite.SetPixel(i, j, getColor(lColorWhenBlack, lColorWhenWhite));
                }
            }
        }
        
        lScreenShotWhenWhite.Apply();
        
        Texture2D lReturn = lScreenShotWhenWhite;
        
        // Only the white texture is returned, so the black one is freed here.
        GameObject.DestroyImmediate(lScreenShotWhenBlack);

        lCamera.backgroundColor = lSaveBackground;

        lCamera.clearFlags = lSaveClearFlags;
        
        return lReturn;
    }
    
    public static Texture2D captureScreenshot() {
        return capture(new Rect(0, 0, Screen.width, Screen.height));
    }
    
    public static void captureScreenshot(string pFileName) {
        Texture2D lImage = captureScreenshot();
        
        try {
            using (FileStream lFileStream = new FileStream(pFileName, FileMode.Create)) {
                BinaryWriter lBinaryWriter = new BinaryWriter(lFileStream);
                
                lBinaryWriter.Write(lImage.EncodeToPNG());
            }
        } finally {
            // Frees the texture even if encoding or writing throws.
            GameObject.DestroyImmediate(lImage);
        }
    }

    private static Color getColor(Color pColorWhenBlack, Color pColorWhenWhite) {
        float lAlpha = getAlpha(pColorWhenBlack.r, pColorWhenWhite.r);

        return new Color(pColorWhenBlack.r / lAlpha, pColorWhenBlack.g / lAlpha, pColorWhenBlack.b / lAlpha, lAlpha);
    }

    /// <summary>
    /// Uses red only: black 0.3 and white 0.8 give alpha 0.5, then getColor divides 0.3 by 0.5 for
    /// 0.6.
    /// </summary>
    private static float getAlpha(float pColorWhenZero, float pColorWhenOne) {
        return (1 + pColorWhenZero) - pColorWhenOne;
    }
    
    private static Texture2D captureView(Rect pRect) {
        Texture2D lScreenShot = new Texture2D((int)pRect.width, (int)pRect.height, TextureFormat.ARGB32, false);
        lScreenShot.ReadPixels(pRect, 0, 0, false);
        
        return lScreenShot;
    }
    
}
