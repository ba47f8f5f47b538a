/*
 * Triggers fades from code or the Inspector context menu, logging each action and passing the
 * serialized duration and target object to inherited tween start methods.
 */
using UnityEngine;
using GarviTec.Core.Utility.Tweenables;

namespace GarviTec.Core.SceneManagement
{
    public class GenericFade : TweenableBase
    {
        [Header("Fade Settings")]
        [SerializeField] private float fadeDuration = 1f;

        /// <summary>
        /// Both fade methods use this one reference, so fade in and fade out always act on the same
        /// object.
        /// </summary>
        [SerializeField] private GameObject fadeTargetObject;

        [ContextMenu("Fade In")]
        public void FadeIn()
        {
            Debug.Log("Executing Fade In...");
            StartFadeIn(fadeDuration, fadeTargetObject);
        }

        [ContextMenu("Fade Out")]
        public void FadeOut()
        {
            Debug.Log("Executing Fade Out...");
            StartFadeOut(fadeDuration, fadeTargetObject);
        }
    }
}
