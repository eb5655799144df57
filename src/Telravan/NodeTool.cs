/*
 * Shows a cursor tool over the layout panel while Z, S, X or C is held, the layout panel is
 * highlighted and the mouse is inside the viewport. Each frame it follows the mouse, shows a label
 * and width for the held key, and on a left click calls LayoutPanel to create a pattern, create a
 * connector, move the selection or copy it. holdOperation is exposed so that LayoutPanel, and
 * through it the pattern widgets, can ignore ordinary clicks during these operations. The invalid
 * colour is used whenever the mouse is over a node, and then no action runs.
 */
using UnityEngine;
using UnityEngine.UI;
using DravaVia;

namespace Telravan
{
    public class NodeTool : MonoBehaviour
    {
        public RectTransform viewport;

        public float patternWidth = 180.0f;
        public float nodeWidth = 30.0f;

        public Color invalidColor = Color.red;
        public Color okImageColor = Color.white;
        public Color okTextColor = Color.white;

        private MusicManager musicManager;
        private RectTransform rectTransform;
        public Image image;
        public Text text;

        enum SelectedType
        {
            Connector,
            Pattern,
        }
        private SelectedType selectedType;
        private bool holdOperation;

        void Awake()
        {
            musicManager = Octopus.GetManager<MusicManager>();
            rectTransform = GetComponent<RectTransform>();
        }

        public bool IsPerformingHoldOperation()
        {
            return holdOperation;
        }

        void Update()
        {
            // Get selected node
            LayoutPanel layoutPanel = musicManager.layoutPanel;
            NodeBase selectedNode = layoutPanel.GetSelectedNode();
            // Any selection that is not a Pattern, including none, is treated as a connector.
            selectedType = selectedNode is Pattern ? SelectedType.Pattern : SelectedType.Connector;

            bool panelHovered = musicManager.hilightedPanel == MusicManager.Panel.Layout;
            bool viewportHovered = RectTransformUtility.RectangleContainsScreenPoint(viewport, Input.mousePosition, musicManager.uiCamera);
            bool holdOperationButton = Input.GetKey(KeyCode.Z) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.X) || Input.GetKey(KeyCode.C);

            holdOperation = holdOperationButton && panelHovered && viewportHovered;
            if (!holdOperation)
            {
                image.enabled = false;
                text.enabled = false;
                return;
            }

            // Position the tool gameobject
            Vector2 anchoredPosition = Vector2.zero;
            // The mouse is converted to local coordinates of the layout panel. The tool's
            // anchoredPosition is then the position given to new, moved or copied nodes.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(musicManager.layoutPanel.GetComponent<RectTransform>(), Input.mousePosition, musicManager.uiCamera, out anchoredPosition);
            rectTransform.localPosition = (Vector3)anchoredPosition;
            image.enabled = true;
            text.enabled = true;
            // When the mouse is over an existing node, the tool is only tinted, so nodes are never
            // placed on top of each other.
            if (layoutPanel.GetHoverNode() != null)
                image.color = text.color = invalidColor;
            else
            {
                image.color = okImageColor;
                text.color = okTextColor;

                // Z: Operation
                if (Input.GetKey(KeyCode.Z))
                {
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, patternWidth);
                    text.text = "New";

                    if (Input.GetMouseButtonDown(0))
                        layoutPanel.CreateSelectAndInspectPattern(rectTransform.anchoredPosition);
                }

                // S: Operation
                if (Input.GetKey(KeyCode.S))
                {
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, nodeWidth);
                    text.text = "N";

                    if (Input.GetMouseButtonDown(0))
                        layoutPanel.CreateAndSelectConnector(rectTransform.anchoredPosition);
                }

                // X: Operation
                if (Input.GetKey(KeyCode.X))
                {
                    // For a selected connector, X moves it and uses the narrow node width. For a
                    // selected pattern, X uses the pattern width.
                    if (selectedType == SelectedType.Connector)
                    {
                        text.text = "M";
                        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, nodeWidth);
                    }

                    if (selectedType == SelectedType.Pattern)
                    {
                        text.text = "Move";
                        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, patternWidth);
                    }

                    if (Input.GetMouseButtonDown(0))
                        layoutPanel.MoveSelected(rectTransform.anchoredPosition);
                }

                // C: Operation
                if (Input.GetKey(KeyCode.C))
                {
                    // C creates a new connector when a connector is selected, and copies the
                    // pattern when a pattern is selected. This keeps CopySelectedPattern's cast to
                    // Pattern valid.
                    if (selectedType == SelectedType.Connector)
                    {
                        text.text = "C";
                        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, nodeWidth);

                        if (Input.GetMouseButtonDown(0))
                            layoutPanel.CreateAndSelectConnector(rectTransform.anchoredPosition);
                    }

                    if (selectedType == SelectedType.Pattern)
                    {
                        text.text = "Copy";
                        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, patternWidth);

                        if (Input.GetMouseButtonDown(0))
                            layoutPanel.CopySelectedPattern(rectTransform.anchoredPosition);
                    }
                }
            }
        }
    }
}
