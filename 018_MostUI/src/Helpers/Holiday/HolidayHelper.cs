using System;
using Most.UI.Helpers.Holiday.Decorators.NewYear;
using Most.UI.Helpers.Holiday.Decorators.ProtectorsDay;
using Most.UI.Helpers.Holiday.Decorators.WomensDay;

namespace Most.UI.Helpers.Holiday
{
    /// <summary>
    /// Which holiday is on today. Each holiday is on from the first to the last day of its window,
    /// both days included, by local date; a window may run over the new year.
    /// </summary>
    public static class HolidayHelper
    {
        public static readonly HolidayData NewYear = new NewYearHolidayData();
        public static readonly HolidayData ProtectorsDay = new ProtectorsDayHolidayData();
        public static readonly HolidayData WomensDay = new WomensDayHolidayData();

        /// <summary>
        /// Даты праздников: месяц и день первого и последнего дня.
        /// </summary>
        private static readonly (int FromMonth, int FromDay, int ToMonth, int ToDay, HolidayData Holiday)[] Calendar =
        {
            (12, 20, 1, 10, NewYear),
            (2, 20, 2, 24, ProtectorsDay),
            (3, 5, 3, 9, WomensDay),
        };

        /// <summary>
        /// The holiday seen on the last check; OnHolidayActivated fires when a check finds a new one.
        /// </summary>
        private static HolidayData _lastHoliday = GetHoliday(DateTime.Now);

        /// <summary>
        /// Raised by the first check that finds a holiday begun while the application runs.
        /// </summary>
        public static event EventHandler OnHolidayActivated;

        /// <summary>
        /// The holiday on the given date, or null.
        /// </summary>
        public static HolidayData GetHoliday(DateTime date)
        {
            int day = date.Month * 100 + date.Day;

            foreach (var (fromMonth, fromDay, toMonth, toDay, holiday) in Calendar)
            {
                int from = fromMonth * 100 + fromDay;
                int to = toMonth * 100 + toDay;

                bool isOn = from <= to
                    ? day >= from && day <= to
                    : day >= from || day <= to;

                if (isOn)
                    return holiday;
            }

            return null;
        }

        public static HolidayData ActualHoliday
        {
            get
            {
                var holiday = GetHoliday(DateTime.Now);
                if (holiday != _lastHoliday)
                {
                    _lastHoliday = holiday;
                    if (holiday != null)
                        OnHolidayActivated?.Invoke(null, EventArgs.Empty);
                }

                return holiday;
            }
        }

        public static bool IsHolidayNow => ActualHoliday != null;

        /// <summary>
        /// Minimum splash time in milliseconds for today's holiday.
        /// </summary>
        public static int SplashShowTime => ActualHoliday?.SplashShowTime ?? HolidayData.DefaultSplashShowTime;

        /// <summary>
        /// A holiday splash decoration replaces the default splash and clears its background, which
        /// shows through only in a transparent window.
        /// </summary>
        public static bool TransparentDefaultSplash => IsHolidayNow;
    }
}
