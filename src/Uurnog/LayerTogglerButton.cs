using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

namespace Uurnog
{
    /// <summary>
    /// Editor layer toggle button. Layer visibility lives in statics shared by every button, so all
    /// buttons read and write one map keyed by sort layer name.
    /// </summary>
    public class LayerTogglerButton : MonoBehaviour,
        IPointerClickHandler
    {
        Image image;
        public string sortLayer;
        public Sprite activeSprite;
        public Sprite inactiveSprite;

        static LayerTogglerButton[] layerToggleButtons;
        static Dictionary<string, bool> layerStatuses;

        public Transform toggleButtonRoot;

        public static Action onLayerToggled;

        void Awake()
        {
            // The first button to wake builds the shared map, and it is built again once the
            // buttons it holds have been destroyed (e.g. after the scene is reloaded). It collects
            // all buttons under its root, including inactive ones, and starts every layer visible.
            // Two buttons with the same sortLayer would throw on Add.
            if(layerStatuses == null || Array.Exists(layerToggleButtons, b => b == null))
            {
                layerStatuses = new Dictionary<string, bool>();
                layerToggleButtons = toggleButtonRoot.GetComponentsInChildren<LayerTogglerButton>(true);

                for(int i = 0; i < layerToggleButtons.Length; i++)
                {
                    layerStatuses.Add(layerToggleButtons[i].sortLayer, true);
                }
            }

            image = GetComponent<Image>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The target state is worked out once from the clicked layer, so a right-click sets
            // every layer to the inverse of this one instead of flipping each layer separately.
            bool wantTo = !GetLayerStatus(sortLayer);

            if(eventData.button == PointerEventData.InputButton.Left)
            {
                layerStatuses[sortLayer] = wantTo;
                RefreshSprite();
            }

            if(eventData.button == PointerEventData.InputButton.Right)
            {
                for(int i = 0; i < layerToggleButtons.Length; i++)
                {
                    layerStatuses[layerToggleButtons[i].sortLayer] = wantTo;
                    layerToggleButtons[i].RefreshSprite();
                }
            }

            onLayerToggled.Invoke();
        }

        public static bool GetLayerStatus(string sortLayer)
        {
            // Before any button has woken, every layer reads as visible.
            if(layerStatuses == null)
            {
                return true;
            }
            else
            {
                return layerStatuses[sortLayer];
            }
        }

        public void RefreshSprite()
        {
            image.sprite = layerStatuses[sortLayer] ? activeSprite : inactiveSprite;
        }


    }
}
