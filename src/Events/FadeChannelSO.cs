using UnityEngine;
using UnityEngine.Events;

namespace GarviTec.Core.Events
{
    /// <summary>
    /// Asks for a fade in or out over a duration towards a colour, and reports load progress from 0
    /// to 1 while the screen is covered.
    /// </summary>
    [CreateAssetMenu(menuName = "GarviTec/Core/Events/Fade Channel")]
    public class FadeChannelSO : ScriptableObject
    {
        public UnityAction<bool, float, Color> OnEventRaised;
        public UnityAction<float> OnProgressUpdated;
    }
}
