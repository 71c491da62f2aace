/*
 * Sends a UI pointer click to one of three UnityEvents, chosen by which mouse button (left, right
 * or middle) was pressed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MC_CustomClickHandler : MonoBehaviour, IPointerClickHandler
{

    public UnityEvent onLeftClick;
    public UnityEvent onRightClick;
    public UnityEvent onMiddleClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            onLeftClick.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            onRightClick.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Middle)
        {
            onMiddleClick.Invoke();
        }
    }
}
