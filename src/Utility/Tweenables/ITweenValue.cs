namespace GarviTec.Core.Utility.Tweenables
{
    /// <summary>
    /// A tween that TweenRunner drives: TweenValue gets the progress from 0 to 1 over duration.
    /// </summary>
    public interface ITweenValue
    {
        float duration { get; }
        bool ignoreTimeScale { get; }
        void TweenValue(float percentage);
        bool ValidTarget();
        void OnFinish();
    }
}
