/*
 * Holds a graph of pattern and connector nodes whose connections are indices into the nodes list,
 * and precomputes a Dijkstra object for each Pattern node. Reset builds a single pattern named
 * "Start". OnDeserialize re-initializes loaded patterns. Both end by rebuilding the search paths,
 * which GetSearchPath then reads by node index. Edge weights come from MusicManager distances,
 * chosen by the node types at the two ends.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Telravan
{
    [XmlInclude(typeof(Pattern))]
    [XmlInclude(typeof(Connector))]
    public class Layout
    {
        public List<NodeBase> nodes;
        /// <summary>
        /// Indexed like nodes. Entries for non-Pattern nodes stay null.
        /// </summary>
        Dijkstra[] searchPaths;
        MusicManager musicManager;

        public Layout()
        {

        }

        public void Reset()
        {
            nodes = new List<NodeBase>();

            //Starter pattern
            Pattern pattern = new Pattern();
            nodes.Add(pattern);
            pattern.Reset();
            pattern.name = "Start";

            GenerateSearchPaths();
        }

        public void OnDeserialize()
        {
            // Fetched lazily, because GenerateSearchPaths needs its distance settings.
            if (musicManager == null)
            {
                musicManager = DravaVia.Octopus.GetManager<MusicManager>();
            }

            for (int i = 0; i < nodes.Count; i++)
            {
                // This is an exact type comparison, so subclasses of Pattern are not
                // re-initialized here.
                if (nodes[i].GetType() == typeof(Pattern))
                {
                    ((Pattern)nodes[i]).OnDeserialize();
                }
            }

            GenerateSearchPaths();
        }

        public int GetNodeIndex(NodeBase node)
        {
            if (musicManager == null)
            {
                musicManager = DravaVia.Octopus.GetManager<MusicManager>();
            }

            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] == node)
                    return i;
            }

            // Throws instead of returning -1, so callers must pass a node that is in the list.
            throw new KeyNotFoundException("Node not found!");
        }

        public void GenerateSearchPaths()
        {
            Debug.Log("Generating search paths.");

            if (musicManager == null)
            {
                musicManager = DravaVia.Octopus.GetManager<MusicManager>();
            }

            searchPaths = new Dijkstra[nodes.Count];

            // Pairs with no connection keep the default 0.
            float[,] adjacency = new float[nodes.Count, nodes.Count];

            for (int i = 0; i < nodes.Count; i++)
            {
                NodeBase node = nodes[i];

                for (int j = 0; j < node.connections.Count; j++)
                {
                    int nodeIndex = node.connections[j];
                    NodeBase connection = nodes[nodeIndex];

                    // Any mixed pair keeps the pattern-connector weight; for example, Pattern to
                    // Connector uses patternConnectorDistance. Same-type pairs are overridden
                    // below.
                    float distance = musicManager.patternConnectorDistance;

                    if (node as Pattern != null && connection as Pattern != null)
                        distance = musicManager.patternPatternDistance;

                    if (node as Connector != null && connection as Connector != null)
                        distance = musicManager.connectorConnectorDistance;

                    // Only the [from, to] cell is set, so edges are directed unless both nodes
                    // list each other.
                    adjacency[i, nodeIndex] = distance;
                }
            }

            searchPaths = new Dijkstra[nodes.Count];

            for (int i = 0; i < nodes.Count; i++)
            {
                // Only pattern nodes get a search, so GetSearchPath with a connector index returns
                // null.
                if (nodes[i] is Pattern)
                {
                    searchPaths[i] = new Dijkstra(adjacency, i);

                    // A failed search is still stored and is only logged.
                    if (!searchPaths[i].success)
                    {
                        Debug.LogError("Dijkstra error!");
                    }
                }
            }
        }

        public Dijkstra GetSearchPath(int nodeIndex)
        {
            return searchPaths[nodeIndex];
        }
    }
}
