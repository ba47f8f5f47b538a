using UnityEngine;
using UnityEngine.Events;

namespace GarviTec.Core.Events
{
    /// <summary>
    /// Carries the measured frame rate, whether it is low, and whether it should be shown.
    /// </summary>
    [CreateAssetMenu(menuName = "GarviTec/Core/Events/FPS Event Channel")]
    public class FPSEventChannelSO : ScriptableObject
    {
        public int lowFPSThreshold = 30;
        public bool displayFPS = true;

        public UnityAction<int> OnFPSUpdated;
        public UnityAction<bool> OnLowFPS;
        public UnityAction<bool> OnDisplayFPSChanged;

        /// <summary>
        /// Publishes the sample, then whether it is below lowFPSThreshold.
        /// </summary>
        public void UpdateFPS(int fps)
        {
            OnFPSUpdated?.Invoke(fps);
            OnLowFPS?.Invoke(fps < lowFPSThreshold);
        }
    }
}
