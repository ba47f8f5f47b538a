using UnityEngine;
using UnityEngine.Events;

namespace GarviTec.Core.Events
{
    /// <summary>
    /// An event held in an asset: listeners subscribe to OnEventRaised, and anything that holds the
    /// asset can raise it.
    /// </summary>
    public class EventChannelSO<T> : ScriptableObject
    {
        public UnityAction<T> OnEventRaised;

        public void RaiseEvent(T value)
        {
            OnEventRaised?.Invoke(value);
        }
    }
}
