// Stand-in for the Unity engine: UI graphics (Text, Image, RawImage) as plain value holders.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color graphicColor = Color.white;
        Material graphicMaterial;

        public Color color
        {
            get { return graphicColor; }
            set { graphicColor = value; }
        }

        /// <summary>
        /// With no material set, reads give null here, whereas Unity's Graphic gives its default UI
        /// material instead.
        /// </summary>
        public Material material
        {
            get { return graphicMaterial; }
            set { graphicMaterial = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        string shownText = "";
        Font textFont;
        int textFontSize = 14;
        bool bestFit;
        int bestFitMaxSize = 40;

        public string text
        {
            get { return shownText; }
            set { shownText = value ?? ""; }
        }

        public Font font
        {
            get { return textFont; }
            set { textFont = value; }
        }

        public int fontSize
        {
            get { return textFontSize; }
            set { textFontSize = value; }
        }

        public bool resizeTextForBestFit
        {
            get { return bestFit; }
            set { bestFit = value; }
        }

        public int resizeTextMaxSize
        {
            get { return bestFitMaxSize; }
            set { bestFitMaxSize = value; }
        }
    }

    public class Image : MaskableGraphic
    {
        Sprite imageSprite;

        public Sprite sprite
        {
            get { return imageSprite; }
            set { imageSprite = value; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        Texture imageTexture;

        public Texture texture
        {
            get { return imageTexture; }
            set { imageTexture = value; }
        }
    }
}
