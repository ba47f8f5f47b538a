/*
 * Plays a value tween as a coroutine hosted on a MonoBehaviour. Init must run before StartTween,
 * otherwise StartTween logs an error and does nothing. Each StartTween call starts an independent
 * coroutine, and earlier tweens are never stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarviTec.Core.Utility.Tweenables
{
    public class TweenRunner<T> where T : struct, ITweenValue
    {
        private MonoBehaviour coroutineContainer;

        public void Init(MonoBehaviour container)
        {
            coroutineContainer = container;
        }

        public void StartTween(T tweenInfo){
            if (coroutineContainer == null){
                Debug.LogError("TweenRunner: Coroutine container is null!");
                return;
            }

            coroutineContainer.StartCoroutine(Start(tweenInfo));
        }
        
        /// <summary>
        /// The tween struct is a copy owned by this coroutine. If the target is invalid, no
        /// callback runs, not even OnFinish. Progress is elapsed time over duration, clamped. For
        /// example, with a duration of 0.5 and 0.25 s elapsed, the progress is 0.5. After the loop,
        /// the value is set to exactly 1 before OnFinish. A duration of zero or less skips the loop
        /// and jumps straight to the end value.
        /// </summary>
        private IEnumerator Start(T tweenInfo)
        {
            if (!tweenInfo.ValidTarget())
            {
                yield break;
            }

            float elapsedTime = 0;
            while (elapsedTime < tweenInfo.duration)
            {
                elapsedTime += tweenInfo.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                float percentage = Mathf.Clamp01(elapsedTime / tweenInfo.duration);
                
                tweenInfo.TweenValue(percentage);

                yield return null;
            }

            tweenInfo.TweenValue(1);
            tweenInfo.OnFinish();
            yield break;
        }
    }
}
