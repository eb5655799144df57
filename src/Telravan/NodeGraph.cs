/*
 * Each node holds a 2D position and a list of integer connections; Connector adds nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Telravan
{
    public class NodeBase
    {
        public Vector2 position;
        public List<int> connections = new List<int>();
    }
    public class Connector : NodeBase
    {

    }
}
