// Stand-in for the Unity engine (UnityEngine): UnityEngine.EventSystems (EventSystem, input modules, event data, handler interfaces). No raycasting: pointer events reach UI only when code calls the handlers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped. The data carries no current input module or
        /// selected object, as Unity's BaseEventData does.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 delta { get; set; }
    }

    /// <summary>The enabled EventSystems, first one current, as Unity keeps them; selection sends OnDeselect/OnSelect.</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_Selected;
        bool m_Selecting;

        public static EventSystem current
        {
            get { s_Systems.RemoveAll(s => s == null); return s_Systems.Count > 0 ? s_Systems[0] : null; }
            // Setting current to an EventSystem that is not in the list is ignored silently here,
            // where Unity logs an error.
            set { int i = s_Systems.IndexOf(value); if (i > 0) { s_Systems.RemoveAt(i); s_Systems.Insert(0, value); } }
        }

        public GameObject currentSelectedGameObject => m_Selected;
        public BaseInputModule currentInputModule
        {
            get
            {
                // This is worked out on every read, from the first active module on this object.
                // Unity instead keeps the module it last chose during its Update.
                foreach (BaseInputModule m in GetComponents<BaseInputModule>()) if (m.isActiveAndEnabled) return m;
                return null;
            }
        }

        protected override void OnEnable() { base.OnEnable(); s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A reentrant call is dropped silently here, where Unity logs an error before
            // returning.
            if (m_Selecting || selected == m_Selected) return;
            m_Selecting = true;
            try
            {
                if (m_Selected != null) foreach (IDeselectHandler h in m_Selected.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
                m_Selected = selected;
                if (m_Selected != null) foreach (ISelectHandler h in m_Selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
            }
            finally { m_Selecting = false; }
        }
    }

    /// <summary>Reads the engine's Input; an input module's inputOverride may replace it.</summary>
    public class BaseInput : UIBehaviour
    {
        public virtual IMECompositionMode imeCompositionMode { get => Input.imeCompositionMode; set => Input.imeCompositionMode = value; }
        public virtual Vector2 compositionCursorPos { get => Input.compositionCursorPos; set => Input.compositionCursorPos = value; }
        public virtual float GetAxisRaw(string axisName) => Input.GetAxisRaw(axisName);
        public virtual bool GetButtonDown(string buttonName) => Input.GetButtonDown(buttonName);
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        BaseInput m_DefaultInput;
        public BaseInput inputOverride { get; set; }
        public BaseInput input
        {
            get
            {
                if (inputOverride != null) return inputOverride;
                if (m_DefaultInput == null) m_DefaultInput = GetComponent<BaseInput>() ?? gameObject.AddComponent<BaseInput>();
                return m_DefaultInput;
            }
        }
    }
}
