/*
 * A location scene description that adds a localized display name and can be created from the
 * asset menu.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace GarviTec.Core.SceneManagement
{
    [CreateAssetMenu(fileName = "NewLocation", menuName = "GarviTec/Core/Scene Management/Scene Data/Location")]
    public class LocationSO : GameSceneSO
    {
        public LocalizedString locationName;
    }
}
