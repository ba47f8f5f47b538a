/*
 * Declares a serializable int UnityEvent and an int channel listener that sends each raised value
 * both as an int and as its string form, so 42 is also sent as "42".
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace GarviTec.Core.Events
{
    [Serializable]
    public class IntEvent : UnityEvent<int> {}
    public class IntEventListener : EventListener<int>
    {
        [Header("Response")]
        public UnityEvent<string> OnEventRaisedToString;
        /// <summary>
        /// Overrides the base Respond instead of calling it, so it invokes OnEventRaised itself
        /// before the string event.
        /// </summary>
        protected override void Respond(int value)
        {
            OnEventRaised?.Invoke(value);
            OnEventRaisedToString?.Invoke(value.ToString());
        }

    }
}
