/*
 * Shows one pattern node in the layout panel and keeps it in step with the model every frame:
 * name, inspected sprite, selection marker, position and play status all come from the Pattern,
 * LayoutPanel and MusicPlayer. Create places the widget under the layout panel and runs Update
 * once straight away. Clicking selects and inspects the pattern unless NodeTool is in the middle
 * of a hold operation. LayoutPanel uses IsMouseOverWidget to find which node is under the mouse.
 */
using UnityEngine;
using UnityEngine.UI;
using DravaVia;

namespace Telravan
{
    public class PatternWidget : MonoBehaviour
    {
        public Sprite inspectedSprite;
        public Sprite noninspectedSprite;
        private Image image;
        private Text text;

        private MusicManager musicManager;
        private MusicPlayer musicPlayer;
        private RectTransform rectTransform;

        public Image playStatusImage;
        public Sprite inactivePlaySprite;
        public Sprite activePlaySprite;

        public Image selectMarker;

        public Pattern pattern { get; private set; }

        public static PatternWidget Create(LayoutPanel layoutPanel, PatternWidget patternWidget, Pattern pattern)
        {
            PatternWidget instance = Instantiate(patternWidget);
            instance.transform.SetParent(layoutPanel.transform, false);
            instance.rectTransform = instance.GetComponent<RectTransform>();

            instance.pattern = pattern;

            instance.musicManager = Octopus.GetManager<MusicManager>();
            instance.musicPlayer = Octopus.GetManager<MusicPlayer>();
            instance.image = instance.GetComponent<Image>();
            // Inactive children count: the editor is hidden outside Music mode, also while the layout is opened.
            instance.text = instance.GetComponentsInChildren<Text>(true)[0];

            // Update is called directly so that the widget shows the correct name, sprite and
            // position before its first frame update.
            instance.Update();

            return instance;
        }

        /// <summary>
        /// Position is read from pattern.position every frame, so moving a node only needs the
        /// model changed; LayoutPanel does not move widgets itself.
        /// </summary>
        void Update()
        {
            // Update text
            text.text = pattern.name;

            // Update sprite
            image.sprite = pattern == musicManager.layoutPanel.GetInspectedPattern() ? inspectedSprite : noninspectedSprite;
            selectMarker.enabled = pattern == musicManager.layoutPanel.GetSelectedNode();

            // Update anchored position
            rectTransform.anchoredPosition = pattern.position;

            // Update play status
            if (musicPlayer.IsPlaying())
            {
                playStatusImage.enabled = true;
                playStatusImage.sprite = musicPlayer.GetPlayingPattern() == pattern ? activePlaySprite : inactivePlaySprite;
            }
            else playStatusImage.enabled = false;
        }

        /// <summary>
        /// Skipped during hold operations, so clicking to place or move a node does not also change
        /// the selection.
        /// </summary>
        public void OnButtonClicked()
        {
            if (musicManager.layoutPanel.IsPerformingHoldOperation())
                return;

            musicManager.layoutPanel.SelectNode(pattern);
            musicManager.layoutPanel.InspectPattern(pattern);
        }

        public bool IsMouseOverWidget()
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition, musicManager.uiCamera);
        }
    }
}
