using UnityEngine;
using UnityEngine.Events;

namespace GarviTec.Core.Events
{
    /// <summary>
    /// Forwards the events of one typed channel to a UnityEvent for as long as the component is
    /// enabled.
    /// </summary>
    public abstract class EventListener<T> : MonoBehaviour
    {
        #region Fields / Properties / Delegates / Event Handlers
        // This channel may be empty if it is hooked in the Unity inspector
        [SerializeField]
        EventChannelSO<T> _channel = default;

        // Hook this event up in the inspector to respond to the event, like you would with any other Unity event.
        public UnityEvent<T> OnEventRaised;
        #endregion

        #region Execution
        protected virtual void OnEnable()
        {
            if (_channel != null)
            {
                _channel.OnEventRaised += Respond;
            }
        }
        protected virtual void OnDisable()
        {
            if (_channel != null)
            {
                _channel.OnEventRaised -= Respond;
            }
        }
        protected virtual void Respond(T value)
        {
            OnEventRaised?.Invoke(value);
        }
        #endregion
    }
}
