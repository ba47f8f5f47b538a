using GarviTec.Core.SceneManagement;
using UnityEngine;
using UnityEngine.Events;

namespace GarviTec.Core.Utility.Management
{
    /// <summary>
    /// Carries scene load requests to whoever loads scenes: the scene, whether to show the loading
    /// screen and whether to fade.
    /// </summary>
    [CreateAssetMenu(menuName = "GarviTec/Core/Events/Load Event Channel")]
    public class LoadEventChannelSO : ScriptableObject
    {
        public UnityAction<GameSceneSO, bool, bool> OnLoadingRequested;

        public void RaiseEvent(GameSceneSO sceneToLoad, bool showLoadingScreen, bool fadeScreen)
        {
            OnLoadingRequested?.Invoke(sceneToLoad, showLoadingScreen, fadeScreen);
        }
    }
}
