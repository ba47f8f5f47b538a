/*
 * A scene description asset that pairs an Addressables reference to the scene with a category
 * naming the role the scene plays.
 */
using UnityEngine.AddressableAssets;

namespace GarviTec.Core.SceneManagement
{
    public class GameSceneSO : DescriptionBaseSO
    {
        public enum GameSceneType
        {
            Location,
            Menu,
            Initialisation,
            PersistentManagers,
            Gameplay,
            Art
        }
        public GameSceneType sceneType;
        public AssetReference sceneReference;
    }
}
