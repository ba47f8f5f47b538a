/*
 * Base for components that dispatch named callbacks. A serialized list of Entry pairs maps an
 * event ID string to a CallbackEvent, and a subclass calls Execute with an ID and a
 * CallbackEventData property bag to invoke every matching entry. RegisterListener reuses the first
 * entry with that ID or appends a new one, then adds the listener to it. RemoveListener takes the
 * listener off every entry with the ID. Each subclass must supply Callbacks.
 */
using System;
using System.Collections.Generic;
using GarviTec.Core.Utility;
using UnityEngine;
using UnityEngine.Events;

namespace GarviTec.Core.Events
{
    public abstract class CallbackHandler : MonoBehaviour
    {
        /// <summary>
        /// Null until RegisterListener creates it, unless it is serialized. Entries that share an
        /// ID are all invoked by Execute.
        /// </summary>
        [HideInInspector] public List<Entry> delegates;
        public abstract string[] Callbacks { get; }
        [Serializable]
        public class Entry
        {
            public string eventID;
            public CallbackEvent callback;
        }

        protected void Execute(string eventID, CallbackEventData eventData)
        {
            if (delegates != null)
            {
                // The count is read once, so entries appended by a callback during this loop are
                // not reached in the same call.
                for (int i = 0, imax = delegates.Count; i < imax; i++)
                {
                    Entry ent = delegates[i];
                    // Entries whose callback is null are skipped rather than throwing.
                    if (ent.eventID == eventID && ent.callback != null)
                    {
                        ent.callback.Invoke(eventData);
                    }
                }
            }
        }

        public void RegisterListener(string eventID, UnityAction<CallbackEventData> call)
        {
            if (delegates == null)
            {
                delegates = new();
            }

            // Only the first entry with a matching ID receives new listeners.
            Entry ent = null;
            for (int i = 0; i < delegates.Count; i++)
            {
                Entry entry = delegates[i];
                if (entry.eventID == eventID)
                {
                    ent = entry;
                    break;
                }
            }

            if (ent == null)
            {
                ent = new Entry();
                ent.eventID = eventID;
                ent.callback = new CallbackEvent();
                delegates.Add(ent);
            }

            // Logs the event ID on every registration, including when an entry is reused.
            Debug.Log(ent.eventID);
            ent.callback.AddListener(call);
        }

        public void RemoveListener(string eventID, UnityAction<CallbackEventData> call)
        {
            if (delegates == null)
            {
                return;
            }

            for (int i = 0; i < delegates.Count; i++)
            {
                Entry ent = delegates[i];
                if (ent.eventID == eventID)
                {
                    ent.callback.RemoveListener(call);
                }
            }
        }

        [Serializable]
        public class CallbackEvent : UnityEvent<CallbackEventData>
        {
        }

        public class CallbackEventData
        {
            private Dictionary<string, object> properties;

            public CallbackEventData()
            {
                properties = new Dictionary<string, object>();
            }
            /// <summary>
            /// A repeated key overwrites: AddData("hp", 5) then AddData("hp", 3) leaves 3.
            /// </summary>
            public void AddData(string key, object value)
            {
                if (properties.ContainsKey(key))
                {
                    properties[key] = value;
                    return;
                }

                properties.Add(key, value);
            }

            /// <summary>
            /// A missing key returns null, the same as a key stored with a null value, so callers
            /// cannot tell the two apart.
            /// </summary>
            public object GetData(string key)
            {
                if (properties.ContainsKey(key))
                {
                    return properties[key];
                }

                return null;
            }
        }

    }
}
