/*
 * Builds the line widget for one connection. Create clones a prefab under the layout panel, moves
 * it first among its siblings so that later UI siblings draw over it, and tints it by the
 * connection's direction.
 */
using DravaVia;
using Toolbox;
using Uurnog;
using UnityEngine;
using UnityEngine.UI;

namespace Telravan
{
    public class ConnectionWidget : MonoBehaviour
    {
        public Gradient angleGradient;

        private UILine uiLine;

        public static ConnectionWidget Create(LayoutPanel layoutPanel, ConnectionWidget connectionWidget, NodeBase node, Vector2 from, Vector2 to)
        {
            ConnectionWidget newConnectionWidget = Instantiate(connectionWidget);
            newConnectionWidget.transform.SetParent(layoutPanel.transform, false);
            newConnectionWidget.transform.SetAsFirstSibling();
            newConnectionWidget.uiLine = newConnectionWidget.GetComponent<UILine>();
            // Atan2 gives an angle from -π to π, which InverseLerp maps to 0–1 along the gradient;
            // a line pointing right (angle 0) takes the gradient's midpoint.
            newConnectionWidget.uiLine.SetColor(newConnectionWidget.angleGradient.Evaluate(Mathf.InverseLerp(-Mathf.PI, Mathf.PI, Mathf.Atan2(to.y - from.y, to.x - from.x))));
            newConnectionWidget.uiLine.SetPosition(from, to);
            return newConnectionWidget;
        }
    }
}
