using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GarneNo
{
    // Runs our code when a uGUI element is pressed with the left mouse button.
    public class MC_PressAction : MonoBehaviour, IPointerDownHandler
    {
        public Action Action;

        public void OnPointerDown(PointerEventData eventData)
        {
            // Fires on press rather than release, and only for the left button; a null Action does
            // nothing.
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (Action != null) Action();
        }
    }
}
