/*
 * Raises onEnter when the pointer enters this UI object and onExit when it leaves; Start also
 * raises onExit once, so listeners begin in the not-hovered state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Landfall.TABS;
using UnityEngine.Events;

namespace GarneNo.Helpers {
    public class MC_ButtonHoverHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
        public UnityEvent onEnter = new UnityEvent();
        public UnityEvent onExit = new UnityEvent();

        private void Start () {
            onExit.Invoke();
        }

        public void OnPointerEnter (PointerEventData eventData) {
            onEnter.Invoke();
        }

        public void OnPointerExit (PointerEventData eventData) {
            onExit.Invoke();
        }
    }
}
