/*
 * An asset type for menu scenes with no fields beyond the base.
 */
using UnityEngine;

namespace GarviTec.Core.SceneManagement
{
    [CreateAssetMenu(fileName = "NewMenu", menuName = "GarviTec/Core/Scene Management/Scene Data/Menu")]
    public class MenuSO : GameSceneSO
    {
    }
}
