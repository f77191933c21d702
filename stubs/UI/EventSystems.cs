// Stand-in for Unity's UnityEngine.EventSystems: EventSystem.current, event data and EventTrigger (no raycasting).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                enabledSystems.RemoveAll(s => s == null);
                return enabledSystems.Count > 0 ? enabledSystems[enabledSystems.Count - 1] : null;
            }
            set
            {
                if (value != null)
                {
                    enabledSystems.Remove(value);
                    enabledSystems.Add(value);
                }
            }
        }

        public bool IsPointerOverGameObject()
        {
            return Host.PointerOverUI;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return Host.PointerOverUI;
        }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            enabledSystems.Remove(this);
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            currentEventSystem = eventSystem;
        }

        public EventSystem currentEventSystem { get; private set; }
        public bool used { get; private set; }

        public void Use()
        {
            used = true;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public GameObject pointerEnter { get; set; }
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Drop = 6,
        Scroll = 7,
        UpdateSelected = 8,
        Select = 9,
        Deselect = 10,
        Move = 11,
        InitializePotentialDrag = 12,
        BeginDrag = 13,
        EndDrag = 14,
        Submit = 15,
        Cancel = 16
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        private List<Entry> entries;

        public List<Entry> triggers
        {
            get
            {
                if (entries == null)
                {
                    entries = new List<Entry>();
                }
                return entries;
            }
            set { entries = value; }
        }

        public void Send(EventTriggerType id, BaseEventData eventData = null)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (eventData == null)
            {
                eventData = new PointerEventData(EventSystem.current) { pointerEnter = gameObject };
            }
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry != null && entry.eventID == id && entry.callback != null)
                {
                    entry.callback.Invoke(eventData);
                }
            }
        }

        public void SendPointerEnter()
        {
            Send(EventTriggerType.PointerEnter);
        }
    }
}
