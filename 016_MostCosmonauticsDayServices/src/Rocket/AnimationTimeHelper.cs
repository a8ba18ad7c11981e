/*
 * Scales phase lengths by TimeScale and turns elapsed time into a phase progress capped at 1; a
 * TimeScale of 2 doubles every phase length.
 */
using System;

namespace Most.CosmonauticsDay.Services.Rocket
{
    internal static class AnimationTimeHelper
    {
        public static double GetEffectiveDuration(double baseDuration, double timeScale)
        {
            return baseDuration * timeScale;
        }

        public static float GetPhaseProgress(double elapsed, double baseDuration,
            double timeScale)
        {
            double effectiveDuration = GetEffectiveDuration(baseDuration, timeScale);
            // Example: base 3 and scale 0.5 give 1.5 seconds, so elapsed 0.75 yields 0.5 and
            // anything past 1.5 yields 1.
            return (float)Math.Min(1.0, elapsed / effectiveDuration);
        }

        public static double ScaleDeltaTime(double deltaTime, double timeScale)
        {
            return deltaTime * timeScale;
        }
    }
}
