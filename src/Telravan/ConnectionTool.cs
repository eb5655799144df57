/*
 * Drives a hold-key editing tool over the layout viewport, rechecking keyboard and mouse state
 * every frame. Holding D with a node selected previews a line from that node to the hovered node,
 * or to the cursor, and a click connects the two nodes. Holding F draws a cut line from a
 * remembered start point to the cursor, and a click removes every connection whose nudged segment
 * comes within minCutDistance of that line. All previews share one UILine, which is hidden at the
 * start of each Update and re-enabled only by a branch that draws something. The cut start point
 * persists across frames through cutFromFirst and is cleared whenever Cut mode ends.
 */
using DravaVia;
using Toolbox;
using Uurnog;
using UnityEngine;

namespace Telravan
{
    public class ConnectionTool : MonoBehaviour
    {
        public RectTransform viewport;
        public UILine uiLine;
        /// <summary>
        /// Converts mouse positions between spaces: its localPosition is set from the mouse's local
        /// point, then its anchoredPosition is read, so the cursor is expressed as the same kind of
        /// value as node positions.
        /// </summary>
        public RectTransform spaceConverter;
        public Sprite connectSprite;
        public Sprite cutSprite;
        /// <summary>
        /// Minimum length, in anchored units, for a preview line to be shown; in Cut mode it is
        /// also the minimum cut length before a click counts.
        /// </summary>
        public float lineMinDistance = 25;
        /// <summary>
        /// A connection is cut when the shortest distance between its segment and the cut segment
        /// is at or below this value.
        /// </summary>
        public float minCutDistance = 1;

        private MusicManager musicManager;
        private RectTransform rectTransform;

        /// <summary>
        /// True only while D or F is held, the layout panel is highlighted and the mouse is over
        /// the viewport; it is exposed through IsPerformingHoldOperation.
        /// </summary>
        private bool holdOperation;

        private Vector2 cutFrom;
        /// <summary>
        /// When true, the next Cut-mode frame takes the cursor position as the new cut start.
        /// </summary>
        private bool cutFromFirst = true;

        private enum Mode
        {
            None,
            Connect,
            Cut
        }

        private void Awake()
        {
            // The preview line starts hidden and is only shown by Update.
            uiLine.gameObject.SetActive(false);
            musicManager = Octopus.GetManager<MusicManager>();
            rectTransform = GetComponent<RectTransform>();
        }

        public bool IsPerformingHoldOperation()
        {
            return holdOperation;
        }

        private void Update()
        {
            Layout layout = musicManager.GetLayout();
            LayoutPanel layoutPanel = musicManager.layoutPanel;
            NodeBase selectedNode = layoutPanel.GetSelectedNode();
            bool layoutHilighted = musicManager.hilightedPanel == MusicManager.Panel.Layout;
            bool mouseOverViewport = RectTransformUtility.RectangleContainsScreenPoint(viewport, Input.mousePosition, musicManager.uiCamera);
            bool holdInput = (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.F));

            holdOperation = holdInput && layoutHilighted && mouseOverViewport;

            Mode currentMode = Mode.None;
            if(holdOperation && layoutHilighted && mouseOverViewport)
            {
                // When both keys are held, the F check runs last, so Cut mode wins.
                if(Input.GetKey(KeyCode.D))
                {
                    currentMode = Mode.Connect;
                }

                if(Input.GetKey(KeyCode.F))
                {
                    currentMode = Mode.Cut;
                }
            }

            // Hiding the line first means it disappears in any frame where neither branch below
            // re-enables it.
            uiLine.gameObject.SetActive(false);

            if (currentMode == Mode.Connect && selectedNode != null)
            {
                NodeBase hoverNode = layoutPanel.GetHoverNode();
                // Connection lists store node indices, so the hovered node is looked up by index;
                // -1 means nothing is hovered.
                int hoverNodeIndex = hoverNode==null ? -1 : layout.GetNodeIndex(hoverNode);

                // Connect mode needs a selected node while D is held. Already connected or self
                // targets fall through to the free-mouse preview.
                if (hoverNode!=null && hoverNode!=selectedNode && !selectedNode.connections.Contains(hoverNodeIndex))
                {
                    Vector2 from = selectedNode.position;
                    Vector2 to = hoverNode.position;
                    uiLine.SetSprite(connectSprite);
                    uiLine.SetPosition(from, to);
                    uiLine.gameObject.SetActive(true);
                    if (Input.GetMouseButtonDown(0))
                    {
                        layoutPanel.ConnectNode(selectedNode, hoverNodeIndex);
                        // Moving the selection to the node just connected lets repeated clicks
                        // chain connections from node to node.
                        layoutPanel.SelectNode(hoverNode);
                    }
                }
                else
                {
                    // If the mouse cannot be mapped into this rect, nothing is drawn this frame.
                    if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, musicManager.uiCamera, out Vector2 localPoint))
                    {
                        spaceConverter.localPosition = localPoint;
                        Vector2 from = selectedNode.position;
                        Vector2 to = spaceConverter.anchoredPosition;
                        // With lineMinDistance 25, a cursor 10 units from the node shows no line,
                        // which keeps a stub from appearing under the node itself.
                        if ((to - from).magnitude >= lineMinDistance)
                        {
                            uiLine.SetSprite(connectSprite);
                            uiLine.SetPosition(from, to);
                            uiLine.gameObject.SetActive(true);
                        }
                    }
                }
            }

            if(currentMode == Mode.Cut)
            {
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, musicManager.uiCamera, out Vector2 localPoint))
                {
                    spaceConverter.localPosition = localPoint;

                    // On the first Cut-mode frame, the cut starts at the current cursor position.
                    if (cutFromFirst)
                    {
                        cutFrom = spaceConverter.anchoredPosition;
                        cutFromFirst = false;
                    }
                    Vector2 to = spaceConverter.anchoredPosition;
                    // Until the cursor is lineMinDistance away from the start, no line is drawn
                    // and clicks are ignored.
                    if ((to - cutFrom).magnitude >= lineMinDistance)
                    {
                        uiLine.SetSprite(cutSprite);
                        uiLine.SetPosition(cutFrom, to);
                        uiLine.gameObject.SetActive(true);
                        if (Input.GetMouseButtonDown(0))
                        {
                            Cut(cutFrom, to);
                            // The end of a finished cut becomes the next start, so successive
                            // clicks cut along a connected polyline.
                            cutFrom = to;
                        }
                    }
                }
            } else
            {
                // Leaving Cut mode, including when F is released, makes the next cut start fresh
                // at the cursor.
                cutFromFirst = true;
            }
        }

        /// <summary>
        /// Tests every connection of every node against the cut segment, using the panel's anchored
        /// widget positions for both ends of each connection.
        /// </summary>
        private void Cut(Vector2 cutFrom, Vector2 cutTo)
        {
            Layout layout = musicManager.GetLayout();
            LayoutPanel layoutPanel = musicManager.layoutPanel;
            for (int i = 0; i<layout.nodes.Count; i++)
            {
                NodeBase nodeBase = layout.nodes[i];
                for(int j = 0; j < nodeBase.connections.Count; j++)
                {
                    Vector2 from = layoutPanel.GetAnchoredWidgetPosition(nodeBase);
                    Vector2 to = layoutPanel.GetAnchoredWidgetPosition(layout.nodes[nodeBase.connections[j]]);
                    // The cut direction is rotated 90° about z, scaled by connectionSidewayNudge
                    // and added to both ends; for example, a cut from (0,0) to (10,0) gives
                    // direction (1,0), which becomes (0,1) times the nudge.
                    Vector2 nudge = Quaternion.Euler(0, 0, 90) * ((Vector3)(cutTo - cutFrom)).normalized * layoutPanel.connectionSidewayNudge;
                    from += nudge;
                    to += nudge;
                    if (GeometryTools3D.GetDistanceBetweenTwoLineSegments(cutFrom, cutTo, from, to) <= minCutDistance)
                    {
                        layoutPanel.DisconnectNode(nodeBase, j, false);
                        // The decrement makes the loop test index j again, which after a removal
                        // that shifts later entries down holds the next connection.
                        j--;
                    }
                }
            }
            // Called once, after all the DisconnectNode calls made with false in the loops above.
            layoutPanel.FinalizeDisconnectNodes();
        }
    }
}
