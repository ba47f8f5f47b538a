namespace GarviTec.Core.Utility.Tweenables
{
    /// <summary>
    /// Easing curves: each maps a progress from 0 to 1 onto the way from a start to an end value.
    /// </summary>
    public static class EasingEquations
    {
        public enum EaseType
        {
            EaseInOutBack
        }

        public static float Ease(EaseType easeType, float start, float end, float value)
        {
            // EaseInOutBack is the only curve in EaseType.
            return EaseInOutBack(start, end, value);
        }

        /// <summary>
        /// Backs off a little before leaving start and overshoots a little before settling on end.
        /// </summary>
        private static float EaseInOutBack(float start, float end, float value)
        {
            const float overshoot = 1.70158f * 1.525f;
            end -= start;
            value *= 2f;
            if (value < 1f)
            {
                return end * 0.5f * (value * value * ((overshoot + 1f) * value - overshoot)) + start;
            }

            value -= 2f;
            return end * 0.5f * (value * value * ((overshoot + 1f) * value + overshoot) + 2f) + start;
        }
    }
}
