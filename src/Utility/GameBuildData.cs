using UnityEngine;

namespace GarviTec.Core.Utility
{
    /// <summary>
    /// Facts about the running build and device, as the engine reports them.
    /// </summary>
    public static class GameBuildData
    {
        /// <summary>
        /// The screen shapes that GraphicsSettingsSO keeps resolution lists for. A size counts as
        /// one of them when its ratio is within RatioTolerance, so 1366x768 is "16:9" and 2560x1080
        /// is "21:9".
        /// </summary>
        private static readonly (string label, float ratio)[] KnownRatios =
        {
            ("16:9", 16f / 9f), ("4:3", 4f / 3f), ("20:9", 20f / 9f), ("21:9", 21f / 9f)
        };
        private const float RatioTolerance = 0.07f;

        /// <summary>
        /// The platform name, e.g. "Android"; it names release tags and manifests.
        /// </summary>
        public static string GetPlatform()
        {
            return Application.platform.ToString();
        }

        public static string GetGameVersion()
        {
            return Application.version;
        }

        public static string GetDeviceName()
        {
            return SystemInfo.deviceName;
        }

        /// <summary>
        /// One of the known labels, or else the reduced ratio, e.g. 1280x1024 gives "5:4".
        /// </summary>
        public static string GetAspectRatio(int width, int height)
        {
            float ratio = (float)width / height;
            foreach (var (label, knownRatio) in KnownRatios)
            {
                if (Mathf.Abs(ratio - knownRatio) <= RatioTolerance)
                {
                    return label;
                }
            }

            int divisor = GreatestCommonDivisor(width, height);
            return $"{width / divisor}:{height / divisor}";
        }

        private static int GreatestCommonDivisor(int a, int b)
        {
            while (b != 0)
            {
                (a, b) = (b, a % b);
            }
            return a;
        }
    }
}
