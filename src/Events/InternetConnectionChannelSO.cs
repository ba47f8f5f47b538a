using UnityEngine;
using UnityEngine.Events;

namespace GarviTec.Core.Events
{
    /// <summary>
    /// Reports online and offline. The last status is kept, so components that start after a
    /// change can still read it.
    /// </summary>
    [CreateAssetMenu(menuName = "GarviTec/Core/Events/Internet Connection Channel")]
    public class InternetConnectionChannelSO : ScriptableObject
    {
        public UnityAction<bool> OnConnectionStatusChanged;

        private bool _isConnected;

        public void NotifyConnectionStatus(bool isConnected)
        {
            _isConnected = isConnected;
            OnConnectionStatusChanged?.Invoke(isConnected);
        }

        public bool GetCurrentConnectionStatus()
        {
            return _isConnected;
        }
    }
}
