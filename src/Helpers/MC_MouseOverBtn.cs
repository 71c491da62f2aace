/*
 * Tints the object's Image a lighter grey while the pointer is over it and back to the base grey
 * on exit or release. Start overwrites both colours, so values set in the inspector don't take
 * effect, and pressing changes nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Landfall.TABS;
using BillyTheKid.Main;

namespace GarneNo.Helpers {
    public class MC_MouseOverBtn : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {
        public Color ColorOver;
        public Color ColorNormal;

        private void Start () {
            ColorNormal = new Color(0.23f, 0.23f, 0.23f);
            ColorOver = new Color(0.32f, 0.32f, 0.32f);

            this.GetComponent<Image>().color = this.ColorNormal;
        }

        public void OnPointerDown (PointerEventData eventData) {

        }
        public void OnPointerUp (PointerEventData eventData) {
            this.GetComponent<Image>().color = this.ColorNormal;
        }

        public void OnPointerEnter (PointerEventData eventData) {
            this.GetComponent<Image>().color = this.ColorOver;
        }

        public void OnPointerExit (PointerEventData eventData) {
            this.GetComponent<Image>().color = this.ColorNormal;
        }

    }
}
