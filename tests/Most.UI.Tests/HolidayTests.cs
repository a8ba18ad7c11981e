using System;
using Most.UI.Helpers.Holiday;
using Xunit;

namespace Most.UI.Tests
{
    /// <summary>
    /// Holiday dates: a date inside a window gives its holiday, the New Year window runs over the
    /// turn of the year, and a date outside every window gives none.
    /// </summary>
    public class HolidayTests
    {
        [Theory]
        [InlineData(2027, 2, 23, "ProtectorsDay")]
        [InlineData(2027, 1, 1, "NewYear")]
        [InlineData(2027, 7, 15, null)]
        public void GivesTheHolidayWhoseWindowHoldsTheDate(int year, int month, int day, string expected)
        {
            var holiday = expected switch
            {
                "NewYear" => HolidayHelper.NewYear,
                "ProtectorsDay" => HolidayHelper.ProtectorsDay,
                _ => null,
            };

            Assert.Same(holiday, HolidayHelper.GetHoliday(new DateTime(year, month, day)));
            Assert.Same(holiday, HolidayHelper.GetHoliday(new DateTime(year, month, day, 23, 59, 59)));
        }
    }
}
