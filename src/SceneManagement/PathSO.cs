/*
 * An empty asset type made from the menu, not derived from the scene description base.
 */
using UnityEngine;

namespace GarviTec.Core.SceneManagement
{
    [CreateAssetMenu(fileName = "BetweenLocation1AndLocation2", menuName = "GarviTec/Core/Scene Management/Scene Data/Path")]
    public class PathSO : ScriptableObject
    {
    }
}
