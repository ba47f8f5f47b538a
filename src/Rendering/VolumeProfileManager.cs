/*
 * Swaps the profile used by a render-pipeline Volume. It refuses, logging an error, when either
 * the Volume or the new profile is missing. Reset fills the Volume reference from the same
 * GameObject when the component is added or reset in the editor.
 */
using GarviTec.Core.Utility;
using UnityEngine;
using UnityEngine.Rendering;

namespace GarviTec.Core.Rendering
{
    public class VolumeProfileManager : MonoBehaviour, ILoggable
    {
        [Header("Debug")]
        [SerializeField] private bool _enableLogging = true;
        [SerializeField] private string _logTag = "Core:Rendering:VolumeProfileManager";
        [SerializeField]
        private Volume volume;
        public string LogTag => _logTag;
        public bool EnableLogging => _enableLogging;

        public void SetVolumeProfile(VolumeProfile profile)
        {
            if (volume == null)
            {
                GameLogger.LogError("Volume component is not assigned.", this);
                return;
            }
            if (profile == null)
            {
                GameLogger.LogError("Provided VolumeProfile is null.", this);
                return;
            }
            // sharedProfile points at the asset itself, so later edits through it affect every
            // Volume using that profile, unlike volume.profile, which makes a copy.
            volume.sharedProfile = profile;
            GameLogger.Log("Volume profile updated.", this);
        }
        private void Reset()
        {
            // Leaves volume null when this GameObject has no Volume, so SetVolumeProfile will log
            // an error.
            volume = GetComponent<Volume>();
        }
    }
}
