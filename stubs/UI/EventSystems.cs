// Stand-in for Unity's UnityEngine.EventSystems: EventSystem.current, event data and EventTrigger (no raycasting).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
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

        /// <summary>
        /// Returns the flag held by Host, which Button.Press sets, instead of raycasting the
        /// pointer against the UI as Unity does.
        /// </summary>
        public bool IsPointerOverGameObject()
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
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerClick = 4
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

        /// <summary>
        /// Unity's EventTrigger runs its entries when the EventSystem sends it pointer events; this
        /// stub runs them only through Send, and skips an inactive trigger.
        /// </summary>
        public void Send(EventTriggerType id, BaseEventData eventData = null)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (eventData == null)
            {
                eventData = new PointerEventData(EventSystem.current);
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
