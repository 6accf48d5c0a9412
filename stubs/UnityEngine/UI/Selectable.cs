// Stand-in for Unity's UI controls (UnityEngine.UI): Selectable, Button, Toggle, Slider, Scrollbar and
// Dropdown keep their values; all but the slider raise their UnityEvents when a value changes.
// Button.onClick is a UnityEvent that a test can invoke as a click would.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        /// In a scene the target graphic is wired to the control's own graphic; here it defaults to it.
        protected virtual void Awake()
        {
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
        }

        /// Interactable, and no enabled CanvasGroup above it switches interaction off.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) return true;
                }
            return true;
        }

        /// A press selects the control in the current EventSystem.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        [NonSerialized] ButtonClickedEvent clicked = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return clicked; } set { clicked = value; } }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [NonSerialized] ToggleEvent changed = new ToggleEvent();
        bool on;

        public ToggleEvent onValueChanged { get { return changed; } set { changed = value; } }

        /// A change raises onValueChanged.
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public float value { get; set; }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        [NonSerialized] ScrollEvent changed = new ScrollEvent();
        float current;

        public ScrollEvent onValueChanged { get { return changed; } set { changed = value; } }

        /// The scroll position, kept between 0 and 1; a change raises onValueChanged.
        public float value
        {
            get { return current; }
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
        }

        public class DropdownEvent : UnityEvent<int> { }

        [NonSerialized] DropdownEvent changed = new DropdownEvent();
        List<OptionData> optionList = new List<OptionData>();
        int current;

        public DropdownEvent onValueChanged { get { return changed; } set { changed = value; } }
        public List<OptionData> options { get { return optionList; } set { optionList = value ?? new List<OptionData>(); } }

        /// The index of the chosen option, kept within the options; a change raises onValueChanged.
        public int value
        {
            get { return current; }
            set
            {
                int clamped = Mathf.Max(0, Mathf.Min(value, optionList.Count - 1));
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }

        public void ClearOptions()
        {
            optionList.Clear();
            current = 0;
        }
    }
}
