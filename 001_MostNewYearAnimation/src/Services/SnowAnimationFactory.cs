/*
 * Builds ISnowAnimationService instances, all backed by SnowAnimationServiceFinal; the heavy-duty
 * variant fills in a config and hands it to the high-performance one.
 */
using Most.NewYearAnimation.Config;

namespace Most.NewYearAnimation.Services
{
    // Фабрика для создания сервиса
    public static class SnowAnimationFactory
    {
        public static ISnowAnimationService CreateHighPerformanceService(
            SnowAnimationConfig config = null)
        {
            return new SnowAnimationServiceFinal(config ?? new SnowAnimationConfig());
        }

        public static ISnowAnimationService CreateHeavyDutyService(
            int maxSnowflakes = 5000,
            double fallSpeed = 2.0)
        {
            var config = new SnowAnimationConfig
            {
                SnowflakesPerSecond = maxSnowflakes / 10,
                FallSpeed = fallSpeed,
                IsSnowEnabled = true,
                EnableSound = true,
                SoundVolume = 0.5
            };

            return CreateHighPerformanceService(config);
        }
    }
}
