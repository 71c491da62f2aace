/*
 * Hovering over this row or selecting it without a pointer sends the row and its Prop to
 * MC_ClothingTryOn.Enter; leaving or deselecting sends only the row to Exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GarneNo
{
    public class MC_TryOnRow : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        public GameObject Prop;
        public void OnPointerEnter(PointerEventData eventData) => MC_ClothingTryOn.Enter(gameObject, Prop);
        public void OnPointerExit(PointerEventData eventData) => MC_ClothingTryOn.Exit(gameObject);
        public void OnSelect(BaseEventData eventData)
        {
            // Selection from a pointer event is skipped here because hovering already called
            // Enter.
            if (!(eventData is PointerEventData))
                MC_ClothingTryOn.Enter(gameObject, Prop);
        }
        public void OnDeselect(BaseEventData eventData) => MC_ClothingTryOn.Exit(gameObject);
    }
}
