// Stand-in for UnityEngine.UI's controls (Selectable, Button, Slider): interactable state, the
// selection a press makes in the event system, the button's click event and the slider's value.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        public bool interactable = true;

        public virtual bool IsInteractable() { return interactable; }

        /// <summary>A press on an interactable control selects it in the event system.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>Runs onClick when the button is active, enabled and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        /// <summary>Host's part: a tap on the button, as the event system sends it (selects it, then clicks).</summary>
        public void Press() { ExecuteEvents.Tap(gameObject); }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();
        float currentValue;

        /// <summary>Kept within minValue..maxValue; a change runs onValueChanged.</summary>
        public float value
        {
            get { return wholeNumbers ? Mathf.Round(currentValue) : currentValue; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (currentValue == v) return;
                currentValue = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
