/*
 * Static entry points that hand out snow animation services from SnowAnimationFactory. The config
 * overload and CreateHighPerformanceSnowAnimation pass their config, which may be null, to
 * CreateHighPerformanceService. The numeric overload first builds a config from its arguments, and
 * CreateHeavyDutySnowAnimation caps snowflakes at 5000 by default.
 */
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services;

public static class SnowAnimationApi
{
    public static ISnowAnimationService CreateSnowAnimationService(SnowAnimationConfig config = null)
    {
        return SnowAnimationFactory.CreateHighPerformanceService(config);
    }

    public static ISnowAnimationService CreateSnowAnimationService(
        int snowflakesPerSecond,
        double fallSpeed,
        bool isSnowEnabled = true)
    {
        // Only these three properties are set; the rest keep SnowAnimationConfig's defaults.
        return CreateSnowAnimationService(new SnowAnimationConfig
        {
            SnowflakesPerSecond = snowflakesPerSecond,
            FallSpeed = fallSpeed,
            IsSnowEnabled = isSnowEnabled
        });
    }

    // Специальные методы для сложных сценариев
    public static ISnowAnimationService CreateHighPerformanceSnowAnimation(SnowAnimationConfig config = null)
    {
        return SnowAnimationFactory.CreateHighPerformanceService(config);
    }

    public static ISnowAnimationService CreateHeavyDutySnowAnimation(int maxSnowflakes = 5000)
    {
        return SnowAnimationFactory.CreateHeavyDutyService(maxSnowflakes);
    }
}
