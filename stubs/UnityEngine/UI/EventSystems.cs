// Stand-in for Unity's EventSystems (uGUI): the selection state and the handler interfaces; no pointer raycasting.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped in this stub; Unity's BaseEventData keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    // The enabled event systems, the first being current; selection sends OnSelect to the
    // active, enabled ISelectHandler components of the newly selected object.
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();
        static EventSystem() { EngineLoop.Resetting += () => s_EventSystems.Clear(); }

        private GameObject m_CurrentSelected;
        internal bool alreadySelecting { get; private set; }

        public static EventSystem current => s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
        public GameObject currentSelectedGameObject => m_CurrentSelected;

        void OnEnable() { if (!s_EventSystems.Contains(this)) s_EventSystems.Add(this); }
        void OnDisable() { s_EventSystems.Remove(this); }

        /// <summary>
        /// The previous selection gets no OnDeselect here, unlike Unity, which deselects it before
        /// selecting the new object; only ISelectHandler components are called.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected) return;
            alreadySelecting = true;
            try
            {
                m_CurrentSelected = selected;
                BaseEventData data = new BaseEventData(this);
                foreach (ISelectHandler handler in Handlers<ISelectHandler>(selected)) handler.OnSelect(data);
            }
            finally { alreadySelecting = false; }
        }

        // No raycasters exist here, so nothing is under the pointer.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        private static List<T> Handlers<T>(GameObject go) where T : class
        {
            List<T> found = new List<T>();
            if (go == null || !go.activeInHierarchy) return found;
            foreach (Component c in go.GetComponents<Component>())
            {
                Behaviour b = c as Behaviour;
                if (c is T handler && (b == null || b.isActiveAndEnabled)) found.Add(handler);
            }
            return found;
        }
    }
}
