using System;
using Most.UI.Helpers.Holiday;
using Xunit;

namespace Most.UI.Tests
{
    /// <summary>
    /// Holiday dates: each holiday is on for every hour of each day of its window, edges included
    /// (the New Year one runs over the turn of the year), and off on the days just outside.
    /// </summary>
    public class HolidayHelperTests
    {
        [Theory]
        [InlineData(2026, 12, 19, null)]
        [InlineData(2026, 12, 20, "NewYear")]
        [InlineData(2026, 12, 31, "NewYear")]
        [InlineData(2027, 1, 1, "NewYear")]
        [InlineData(2027, 1, 10, "NewYear")]
        [InlineData(2027, 1, 11, null)]
        [InlineData(2027, 2, 19, null)]
        [InlineData(2027, 2, 20, "ProtectorsDay")]
        [InlineData(2027, 2, 23, "ProtectorsDay")]
        [InlineData(2027, 2, 24, "ProtectorsDay")]
        [InlineData(2027, 2, 25, null)]
        [InlineData(2028, 3, 4, null)]
        [InlineData(2028, 3, 5, "WomensDay")]
        [InlineData(2028, 3, 8, "WomensDay")]
        [InlineData(2028, 3, 9, "WomensDay")]
        [InlineData(2028, 3, 10, null)]
        [InlineData(2027, 7, 15, null)]
        public void GivesTheHolidayWhoseWindowHoldsTheDate(int year, int month, int day, string expected)
        {
            var holiday = expected switch
            {
                "NewYear" => HolidayHelper.NewYear,
                "ProtectorsDay" => HolidayHelper.ProtectorsDay,
                "WomensDay" => HolidayHelper.WomensDay,
                _ => null,
            };

            Assert.Same(holiday, HolidayHelper.GetHoliday(new DateTime(year, month, day)));
            Assert.Same(holiday, HolidayHelper.GetHoliday(new DateTime(year, month, day, 23, 59, 59)));
        }
    }
}
