/*
 * Checks that VolumeConverter turns byte and kilobyte counts into megabytes, stepping by 1024.
 */
using Xunit;

namespace Talritra.Application.Tests
{
    public class VolumeConverterTests
    {
        [Fact]
        public void Sizes_are_shown_in_megabytes()
        {
            Assert.Equal("3", VolumeConverter.FromBytes(3L * 1024 * 1024).ToString("0"));
            Assert.Equal("2", VolumeConverter.FromKiloBytes(2048).ToString("0"));
        }
    }
}
