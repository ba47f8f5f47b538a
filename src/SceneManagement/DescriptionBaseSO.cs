using UnityEngine;

namespace GarviTec.Core.SceneManagement
{
    /// <summary>
    /// Base asset of the scene data assets.
    /// </summary>
    public class DescriptionBaseSO : ScriptableObject
    {
    }
}
