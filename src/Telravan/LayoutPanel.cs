/*
 * Builds and edits the node graph of a Layout: one widget per pattern or connector node, and one
 * connection widget per outgoing link. Links are stored as indices into layout.nodes, so adding or
 * deleting nodes must keep those indices valid, and structural edits end with GenerateSearchPaths.
 * OpenLayout rebuilds every widget and selects a start pattern. NodeTool calls the create, move
 * and copy methods, and widgets call SelectNode and InspectPattern. Update handles Backspace
 * deletion and records which widget is under the mouse, so other code can read the selection, the
 * inspected pattern and the hovered node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DravaVia;

namespace Telravan
{
    public class LayoutPanel : MonoBehaviour
    {
        public NodeTool nodeTool;
        public ConnectionTool connectionTool;

        public PatternWidget patternWidgetPrefab;
        public ConnectorWidget connectorWidgetPrefab;
        public ConnectionWidget connectionWidgetPrefab;

        public float connectionSidewayNudge = 10.0f;

        private MusicManager musicManager;
        private MusicPlayer musicPlayer;

        /// <summary>
        /// Every create, connect and delete method here reads or changes this layout's nodes, so
        /// OpenLayout must have been called before any of them.
        /// </summary>
        private Layout openLayout;
        private NodeBase hoverNode;
        private NodeBase selectedNode;
        private Pattern inspectedPattern;

        private List<PatternWidget> patternWidgets = new List<PatternWidget>();
        private List<ConnectorWidget> connectorWidgets = new List<ConnectorWidget>();
        private List<ConnectionWidget> connectionWidgets = new List<ConnectionWidget>();

        public void Initialize()
        {
            musicManager = Octopus.GetManager<MusicManager>();
            musicPlayer = Octopus.GetManager<MusicPlayer>();
        }

        /// <summary>
        /// Expects the layout to hold at least one pattern, because it selects an entry of
        /// patternWidgets.
        /// </summary>
        public void OpenLayout(Layout layout)
        {
            ClearPanel();

            openLayout = layout;

            SetupPanel();

            // SelectAndInspect the "Start" pattern or the first one on the list if not found
            int startIndex = 0;
            // The pattern list keeps the order of layout.nodes, which is the same order SetupPanel
            // uses to fill patternWidgets. That is why an index into this array also indexes
            // patternWidgets.
            Pattern[] patterns = layout.nodes.Where(s => s as Pattern != null).Select(s => (Pattern)s).ToArray();
            // The "Start" pattern is used only when exactly one pattern has that name; with none
            // or several, the first pattern is opened.
            if (patterns.Where(n => n.name == "Start").Count() == 1)
                startIndex = Array.FindIndex(patterns, p => p.name == "Start");

            SelectNode(patternWidgets[startIndex].pattern);
            InspectPattern(patternWidgets[startIndex].pattern);
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so the lists are cleared at once to stop
        /// later code from reaching widgets that are about to disappear.
        /// </summary>
        private void ClearPanel()
        {
            for (int i = 0; i < patternWidgets.Count; i++)
                Destroy(patternWidgets[i].gameObject);
            patternWidgets.Clear();

            for (int i = 0; i < connectorWidgets.Count; i++)
                Destroy(connectorWidgets[i].gameObject);
            connectorWidgets.Clear();

            for (int i = 0; i < connectionWidgets.Count; i++)
                Destroy(connectionWidgets[i].gameObject);
            connectionWidgets.Clear();
        }

        /// <summary>
        /// Nodes that are neither a Pattern nor a Connector get no widget. Connections are drawn
        /// last because they look up the positions of the node widgets.
        /// </summary>
        private void SetupPanel()
        {
            for (int i = 0; i < openLayout.nodes.Count; i++)
            {
                if (openLayout.nodes[i] is Pattern)
                    patternWidgets.Add(PatternWidget.Create(this, patternWidgetPrefab, (Pattern)openLayout.nodes[i]));

                if (openLayout.nodes[i] is Connector)
                    connectorWidgets.Add(ConnectorWidget.Create(this, connectorWidgetPrefab, (Connector)openLayout.nodes[i]));
            }

            RedrawConnections();
        }

        /// <summary>
        /// The pattern is added to the layout first, then Reset, and its position is set after
        /// Reset. It becomes both selected and inspected.
        /// </summary>
        public void CreateSelectAndInspectPattern(Vector2 position)
        {
            Pattern pattern = new Pattern();
            openLayout.nodes.Add(pattern);
            pattern.Reset();

            // Set position to local anchored position
            pattern.position = position;

            patternWidgets.Add(PatternWidget.Create(this, patternWidgetPrefab, pattern));

            SelectNode(pattern);
            InspectPattern(pattern);

            openLayout.GenerateSearchPaths();
        }

        /// <summary>
        /// Connectors are selected but not inspected, because only patterns open in the pattern
        /// panels.
        /// </summary>
        public void CreateAndSelectConnector(Vector2 position)
        {
            Connector connector = new Connector();
            openLayout.nodes.Add(connector);

            // Set position to local anchored position
            connector.position = position;

            connectorWidgets.Add(ConnectorWidget.Create(this, connectorWidgetPrefab, connector));

            SelectNode(connector);

            openLayout.GenerateSearchPaths();
        }

        /// <summary>
        /// The node widgets copy their position from the node in their own Update, but connection
        /// widgets have to be rebuilt from the new positions.
        /// </summary>
        public void MoveSelected(Vector2 position)
        {
            selectedNode.position = position;
            RedrawConnections();
        }

        /// <summary>
        /// Casts the selection to Pattern, so it must only be called while a pattern is selected;
        /// NodeTool checks this. The copy is inspected, but the selection stays on the source
        /// pattern.
        /// </summary>
        public void CopySelectedPattern(Vector2 position)
        {
            // Copy selected pattern at the position
            Pattern pattern = ((Pattern)selectedNode).GetCopy();
            openLayout.nodes.Add(pattern);

            // Set position to local anchored position
            pattern.position = position;

            patternWidgets.Add(PatternWidget.Create(this, patternWidgetPrefab, pattern));

            InspectPattern(pattern);

            openLayout.GenerateSearchPaths();
        }

        public void SelectNode(NodeBase node)
        {
            this.selectedNode = node;
        }

        public void InspectPattern(Pattern pattern)
        {
            this.inspectedPattern = pattern;

            musicManager.patternSettingsPanel.OpenPattern(inspectedPattern);
            musicManager.patternPanel.OpenPattern(inspectedPattern);
        }

        /// <summary>
        /// toIndex is a node index into layout.nodes and is appended to the connection list.
        /// </summary>
        public void ConnectNode(NodeBase from, int toIndex)
        {
            from.connections.Add(toIndex);
            RedrawConnections();

            openLayout.GenerateSearchPaths();
        }

        /// <summary>
        /// Here toIndex is a position within from.connections, not a node index. Passing finalize
        /// as false lets a caller remove several links and then call FinalizeDisconnectNodes once.
        /// </summary>
        public void DisconnectNode(NodeBase from, int toIndex, bool finalize)
        {
            from.connections.RemoveAt(toIndex);

            if (finalize)
                FinalizeDisconnectNodes();
        }

        public void FinalizeDisconnectNodes()
        {
            RedrawConnections();

            openLayout.GenerateSearchPaths();
        }

        public NodeBase GetSelectedNode()
        {
            return selectedNode;
        }

        public Pattern GetInspectedPattern()
        {
            return inspectedPattern;
        }

        public NodeBase GetHoverNode()
        {
            return hoverNode;
        }

        void Update()
        {
            Pattern pattern = selectedNode as Pattern;

            // Backspace deletes the selected node only while the layout panel is highlighted. It
            // refuses when the selection is the only pattern, so the layout always keeps a pattern
            // to open.
            if (Input.GetKeyDown(KeyCode.Backspace) && musicManager.hilightedPanel == MusicManager.Panel.Layout)
            {
                if (pattern != null && patternWidgets.Count == 1)
                {
                    Debug.LogWarning("Cannot remove the last pattern!");
                }
                else
                {
                    // Playback stops first if the pattern being deleted is the one currently
                    // playing.
                    if (musicPlayer.IsPlaying() && pattern != null && pattern == musicPlayer.GetPlayingPattern())
                        musicPlayer.Stop();

                    int deleteIndex = openLayout.GetNodeIndex(selectedNode);

                    // Remove node
                    openLayout.nodes.RemoveAt(deleteIndex);

                    // Remove all affected connections
                    for (int i = 0; i < openLayout.nodes.Count; i++)
                    {
                        NodeBase node = openLayout.nodes[i];
                        // Removing a node shifts every later node down by one, so links to it are
                        // dropped and links to higher indices are decremented. For example, after
                        // deleting index 2, links to 2 vanish, 3 becomes 2, 5 becomes 4, and 1 is
                        // unchanged.
                        node.connections.RemoveAll(n => n == deleteIndex);

                        for (int j = 0; j < node.connections.Count; j++)
                        {
                            if (node.connections[j] > deleteIndex)
                                node.connections[j]--;
                        }
                    }

                    // Recreate layout
                    ClearPanel();
                    // The widgets are rebuilt from scratch because the deleted node's widget and
                    // its connection widgets are now stale.
                    SetupPanel();

                    // Select and inspect a pattern
                    SelectNode(patternWidgets[0].pattern);
                    InspectPattern(patternWidgets[0].pattern);

                    openLayout.GenerateSearchPaths();
                }
            }

            // The hovered node is recomputed every frame. Patterns are checked before connectors,
            // and the first widget under the mouse wins.
            hoverNode = null;

            for (int i = 0; i < patternWidgets.Count; i++)
            {
                if (patternWidgets[i].IsMouseOverWidget())
                {
                    hoverNode = patternWidgets[i].pattern;
                    return;
                }
            }

            for (int i = 0; i < connectorWidgets.Count; i++)
            {
                if (connectorWidgets[i].IsMouseOverWidget())
                {
                    hoverNode = connectorWidgets[i].connector;
                    return;
                }
            }
        }

        public bool IsPerformingHoldOperation()
        {
            return nodeTool.IsPerformingHoldOperation() || connectionTool.IsPerformingHoldOperation();
        }

        /// <summary>
        /// All connection widgets are rebuilt on each call. Each link is shifted sideways so that a
        /// link A→B and its reverse B→A do not overlap.
        /// </summary>
        public void RedrawConnections()
        {
            for (int i = 0; i < connectionWidgets.Count; i++)
                Destroy(connectionWidgets[i].gameObject);
            connectionWidgets.Clear();

            for (int i = 0; i < openLayout.nodes.Count; i++)
            {
                NodeBase from = openLayout.nodes[i];
                for (int j = 0; j < from.connections.Count; j++)
                {
                    NodeBase to = openLayout.nodes[from.connections[j]];

                    // Nudge the connections sideways
                    Vector2 fromPos = GetAnchoredWidgetPosition(from);
                    Vector2 toPos = GetAnchoredWidgetPosition(to);

                    // Rotating the direction by 90° about Z gives its perpendicular. For example,
                    // from (0,0) to (100,0) with a nudge of 10 gives (0,10), and the reverse link
                    // gets (0,-10). Both ends move by the same amount, so the line stays parallel.
                    // If both ends are at the same point, the direction normalizes to zero and the
                    // link is not shifted.
                    Vector2 sidewaysNudge = Quaternion.Euler(0, 0, 90) * (toPos - fromPos).normalized * connectionSidewayNudge;

                    fromPos += sidewaysNudge;
                    toPos += sidewaysNudge;

                    connectionWidgets.Add(ConnectionWidget.Create(this, connectionWidgetPrefab, from, fromPos, toPos));
                }
            }
        }

        /// <summary>
        /// Returns the node's own position through its widget, so the node needs a widget in one of
        /// the lists. SingleOrDefault throws if more than one widget refers to the same node.
        /// </summary>
        public Vector2 GetAnchoredWidgetPosition(NodeBase node)
        {
            PatternWidget patternWidget = patternWidgets.SingleOrDefault(w => w.pattern == node);
            if (patternWidget != null)
                return patternWidget.pattern.position;

            ConnectorWidget connectorWidget = connectorWidgets.SingleOrDefault(w => w.connector == node);
            return connectorWidget.connector.position;
        }
    }
}
