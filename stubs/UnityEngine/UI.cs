// Stand-in for the Unity engine (UnityEngine.UI, UnityEngine.EventSystems): widgets that hold their state; layout does nothing.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour { }

    public class PointerEventData
    {
        /// <summary>
        /// The event system argument is ignored in this stub; Unity's PointerEventData keeps it.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : Graphic
    {
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private bool on;

        public ToggleGroup group { get; set; }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value)
                    return;
                // In a group, the only toggle that is on stays on.
                on = value || (group && !group.toggles.Exists(t => t != this && t.on));
                if (on && group)
                    foreach (var other in group.toggles.ToArray())
                        if (other != this)
                            other.isOn = false;
                onValueChanged.Invoke(on);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
                isOn = !isOn;
        }

        private void OnEnable() => group?.toggles.Add(this);
        private void OnDisable() => group?.toggles.Remove(this);
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class Slider : Selectable
    {
        private float current;

        public float maxValue { get; set; } = 1f;
        /// <summary>
        /// The lower bound is fixed at 0 and no change event fires, whereas Unity's Slider clamps
        /// to its settable minValue and raises onValueChanged.
        /// </summary>
        public float value { get => current; set => current = Mathf.Clamp(value, 0f, maxValue); }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }

        private string current = string.Empty;

        public Text textComponent { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public string text
        {
            get => current;
            set
            {
                current = value ?? string.Empty;
                if (textComponent)
                    textComponent.text = current;
            }
        }
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public int constraintCount { get; set; } = 2;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which recalculates the layout of the root and
        /// its children at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
