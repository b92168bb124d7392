// Stand-in for UnityEngine.EventSystems (EventSystem, UIBehaviour, BaseEventData, PointerEventData,
// the pointer and drag handler interfaces, ExecuteEvents): the event system keeps the selected
// object; ExecuteEvents sends an event to the handlers on an object, as Unity's input module does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;

        /// <summary>The first enabled event system (set when one is enabled, cleared when it goes).</summary>
        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            set
            {
                systems.Remove(value);
                if (value != null) systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject { get { return selected; } }

        /// <summary>Sends deselect to the old selection and select to the new one.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selected == this.selected) return;
            GameObject old = this.selected;
            this.selected = selected;
            ExecuteEvents.Execute(old, pointer, ExecuteEvents.deselectHandler);
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
        }

        void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        void OnDisable() { systems.Remove(this); }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public int pointerId = -1;
        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public GameObject pointerPress;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d)); } }
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d)); } }
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d)); } }
        public static EventFunction<IBeginDragHandler> beginDragHandler { get { return (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d)); } }
        public static EventFunction<IDragHandler> dragHandler { get { return (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d)); } }
        public static EventFunction<IEndDragHandler> endDragHandler { get { return (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d)); } }
        public static EventFunction<ISelectHandler> selectHandler { get { return (h, d) => h.OnSelect(d); } }
        public static EventFunction<IDeselectHandler> deselectHandler { get { return (h, d) => h.OnDeselect(d); } }

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T t)) throw new ArgumentException("Invalid type: " + data?.GetType() + " passed to event expecting " + typeof(T));
            return t;
        }

        /// <summary>Sends the event to every active, enabled handler on the object; true if one took it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers) functor(h, eventData);
            return handlers.Count > 0;
        }

        /// <summary>Sends the event to the first object from root upwards that handles it; returns that object.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            if (handler != null) Execute(handler, eventData, callbackFunction);
            return handler;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler { return Handlers<T>(go).Count > 0; }

        static List<T> Handlers<T>(GameObject go)
        {
            if (!go.activeInHierarchy) return new List<T>();
            return go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();
        }

        /// <summary>
        /// Host's part: one tap on the object at a screen point, as Unity's input module sends it:
        /// the selection is dropped when the tap is not on the selected object, pointer down goes to
        /// the first handler upwards (a Selectable there becomes selected), then pointer up to it,
        /// then the click to the first click handler upwards if it is the same object.
        /// </summary>
        public static void Tap(GameObject target, Vector2 position = default(Vector2))
        {
            var data = new PointerEventData(EventSystem.current) { pointerId = 0, position = position, pressPosition = position };
            EventSystem system = EventSystem.current;
            GameObject selectable = GetEventHandler<ISelectHandler>(target);
            if (system != null && selectable != system.currentSelectedGameObject) system.SetSelectedGameObject(null, data);
            GameObject press = ExecuteHierarchy(target, data, pointerDownHandler);
            GameObject click = GetEventHandler<IPointerClickHandler>(target);
            if (press == null) press = click;
            data.pointerPress = press;
            Execute(press, data, pointerUpHandler);
            if (click != null && click == press) Execute(click, data, pointerClickHandler);
        }

        /// <summary>
        /// Host's part: a drag from one screen point to another in the given steps: pointer down and up
        /// as in a tap, begin drag, drag and end drag to the first drag handler upwards; no click.
        /// </summary>
        public static void Drag(GameObject target, Vector2 from, Vector2 to, int steps = 5)
        {
            var data = new PointerEventData(EventSystem.current) { pointerId = 0, position = from, pressPosition = from };
            GameObject press = ExecuteHierarchy(target, data, pointerDownHandler);
            data.pointerPress = press;
            GameObject dragged = GetEventHandler<IDragHandler>(target);
            Execute(dragged, data, beginDragHandler);
            for (int i = 1; i <= steps; i++)
            {
                Vector2 next = Vector2.Lerp(from, to, (float)i / steps);
                data.delta = next - data.position;
                data.position = next;
                Execute(dragged, data, dragHandler);
            }
            Execute(press, data, pointerUpHandler);
            Execute(dragged, data, endDragHandler);
        }
    }
}
