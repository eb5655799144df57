/*
 * Shows one Connector as a clickable widget in the layout panel. Create clones the prefab, wires
 * its references and calls Update once, so position and marker are correct before the first frame.
 * Each Update then follows the connector's position and shows the select marker only while the
 * connector is the panel's selected node.
 */
using DravaVia;
using Toolbox;
using Uurnog;
using UnityEngine;
using UnityEngine.UI;

namespace Telravan
{
    public class ConnectorWidget : MonoBehaviour
    {
        public Image selectMarker;

        public Connector connector { get; private set; }
        private MusicManager musicManager;

        private RectTransform rectTransform;

        public static ConnectorWidget Create(LayoutPanel layoutPanel, ConnectorWidget connectorWidget, Connector connector)
        {
            ConnectorWidget newConnectorWidget = Instantiate(connectorWidget);
            newConnectorWidget.transform.SetParent(layoutPanel.transform, false);
            newConnectorWidget.rectTransform = newConnectorWidget.GetComponent<RectTransform>();
            newConnectorWidget.musicManager = Octopus.GetManager<MusicManager>();
            newConnectorWidget.connector = connector;
            // An immediate Update avoids a frame with the prefab's default position and marker
            // state.
            newConnectorWidget.Update();
            return newConnectorWidget;
        }

        private void Update()
        {
            selectMarker.enabled = connector == musicManager.layoutPanel.GetSelectedNode();
            rectTransform.anchoredPosition = connector.position;
        }

        public void OnButtonClicked()
        {
            // Clicks are ignored while the layout panel reports a hold operation, so connecting or
            // cutting with D or F does not also change the selection.
            if(musicManager.layoutPanel.IsPerformingHoldOperation())
            {
                return;
            }
            musicManager.layoutPanel.SelectNode(connector);
        }

        public bool IsMouseOverWidget()
        {
            // Screen-point test against this widget's rect, using the UI camera so the test
            // matches how the canvas is rendered.
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition, musicManager.uiCamera);
        }
    }
}
