/*
 * Holds game version, server and player settings as an asset, and refreshes the built version and
 * build profile from build data whenever the asset is enabled.
 */
using UnityEngine;
using GarviTec.Core.Utility;

namespace GarviTec.Core.GameData
{
    [CreateAssetMenu(menuName = "GarviTec/Core/Game Data/Game Config", fileName = "NewGameConfig")]
    public class GameConfigSO : ScriptableObject
    {

        [Tooltip("The built version of the game.")]
        public string GameBuiltVersion;

        [Tooltip("The Current Available version of the game.")]
        public string GameAvailableVersion;

        [Header("Devel Options")]
        [SerializeField] public bool ignoreVersionCheck = false;

        [Tooltip("The URL of the game server.")]
        public string ServerURL;

        [Tooltip("Maximum number of players allowed.")]
        public int MaxPlayers;
        
        [Tooltip("Build profile (e.g., Development, Staging, Production).")]
        public string BuildProfile;
        
        /// <summary>
        /// Values typed into these two fields in the Inspector are replaced each time the asset is
        /// enabled.
        /// </summary>
        public void OnEnable()
        {
            GameBuiltVersion = GameBuildData.GetGameVersion();
            BuildProfile = GameBuildData.GetPlatform();
        }

    }
}
