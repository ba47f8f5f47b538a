/*
 * An asset type for gameplay scenes, adding nothing to the base scene description.
 */
using UnityEngine;

namespace GarviTec.Core.SceneManagement
{
    [CreateAssetMenu(fileName = "NewGameplayScene", menuName = "GarviTec/Core/Scene Management/Scene Data/Gameplay")]
    public class GameplaySO : GameSceneSO
    {
    }
}
