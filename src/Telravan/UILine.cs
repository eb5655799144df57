using UnityEngine;
using UnityEngine.UI;

namespace Telravan
{
    /// <summary>
    /// A straight UI line drawn by stretching and turning the Image on this object: it is centred
    /// between the two points, as wide as their distance and turned to their angle. The points
    /// are anchored positions in the space of the panel the line sits in.
    /// </summary>
    [RequireComponent(typeof(RectTransform), typeof(Image))]
    public class UILine : MonoBehaviour
    {
        private RectTransform rectTransform;
        private Image image;

        public void SetPosition(Vector2 from, Vector2 to)
        {
            Initialize();

            Vector2 delta = to - from;
            this.rectTransform.anchoredPosition = (from + to) / 2f;
            this.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, delta.magnitude);
            this.rectTransform.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
        }

        public void SetSprite(Sprite sprite)
        {
            Initialize();

            this.image.sprite = sprite;
        }

        public void SetColor(Color color)
        {
            Initialize();

            this.image.color = color;
        }

        /// <summary>
        /// The components are looked up on first use rather than in Awake, because lines are set
        /// up right after Instantiate, possibly while still inactive.
        /// </summary>
        private void Initialize()
        {
            if (this.rectTransform == null)
            {
                this.rectTransform = GetComponent<RectTransform>();
                this.image = GetComponent<Image>();
            }
        }
    }
}
