/*
 * An event channel asset for events that carry no value.
 */
using UnityEngine;

namespace GarviTec.Core.Events
{
    [CreateAssetMenu(menuName = "GarviTec/Core/Events/Void Event Channel")]
    public class VoidEventChannelSO : EventChannelSO<Void>
    {
    }
}
