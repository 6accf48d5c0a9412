// Stand-in for Unity's UI controls (UnityEngine.UI): Selectable, Button, Toggle with ToggleGroup,
// Slider, Scrollbar and Dropdown keep their values and raise their UnityEvents when a value changes
// (Button.onClick on a click). A test clicks a Button or Toggle through OnPointerClick.
using System;
using System.Collections.Generic;
using System.Linq;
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

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        [NonSerialized] ButtonClickedEvent clicked = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return clicked; } set { clicked = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [NonSerialized] ToggleEvent changed = new ToggleEvent();
        [NonSerialized] ToggleGroup registeredIn;
        ToggleGroup toggleGroup;
        bool on;

        public ToggleEvent onValueChanged { get { return changed; } set { changed = value; } }

        /// Turning a toggle on switches off the others of its group; the group keeps one on
        /// unless it allows switching off.
        public bool isOn
        {
            get { return on; }
            set
            {
                bool grouped = registeredIn != null && registeredIn.isActiveAndEnabled;
                if (!value && grouped && !registeredIn.allowSwitchOff && !registeredIn.AnyOtherOn(this)) value = true;
                if (on == value) return;
                on = value;
                if (value && grouped) registeredIn.SwitchOffOthers(this);
                onValueChanged.Invoke(value);
            }
        }

        public ToggleGroup group
        {
            get { return toggleGroup; }
            set
            {
                toggleGroup = value;
                if (!IsActive()) return;
                Register();
                if (on && registeredIn != null && registeredIn.isActiveAndEnabled) registeredIn.SwitchOffOthers(this);
            }
        }

        void Register()
        {
            if (registeredIn != null) registeredIn.toggles.Remove(this);
            registeredIn = toggleGroup;
            if (registeredIn != null && !registeredIn.toggles.Contains(this)) registeredIn.toggles.Add(this);
        }

        protected override void OnEnable() { Register(); }

        protected override void OnDisable()
        {
            if (registeredIn != null) registeredIn.toggles.Remove(this);
            registeredIn = null;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [NonSerialized] internal readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff;

        internal bool AnyOtherOn(Toggle toggle) { return toggles.Any(t => t != toggle && t.isOn); }

        internal void SwitchOffOthers(Toggle toggle)
        {
            foreach (Toggle t in toggles.ToArray()) if (t != toggle) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        [NonSerialized] SliderEvent changed = new SliderEvent();
        float min;
        float max = 1f;
        float current;

        public SliderEvent onValueChanged { get { return changed; } set { changed = value; } }
        public float minValue { get { return min; } set { min = value; this.value = current; } }
        public float maxValue { get { return max; } set { max = value; this.value = current; } }

        /// Kept between minValue and maxValue; a change raises onValueChanged.
        public float value
        {
            get { return current; }
            set
            {
                float clamped = Mathf.Clamp(value, Mathf.Min(min, max), Mathf.Max(min, max));
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }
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
