// Stand-in for Unity's event system (UnityEngine.EventSystems): UIBehaviour, the EventSystem with its
// selected object, the event data and the pointer handler interfaces. There is no pointer device
// here, so no pointer event is delivered.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        GameObject selected;

        /// The first enabled EventSystem; null while the scene has none.
        public static EventSystem current
        {
            get { return enabledSystems.Count == 0 ? null : enabledSystems[0]; }
        }

        public GameObject currentSelectedGameObject { get { return selected; } }

        public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }

        /// No pointer device here, so the pointer is never over an object.
        public bool IsPointerOverGameObject() { return false; }

        protected override void OnEnable() { enabledSystems.Add(this); }
        protected override void OnDisable() { enabledSystems.Remove(this); }
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
}
