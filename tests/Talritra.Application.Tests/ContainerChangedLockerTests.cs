using Xunit;

namespace Talritra.Application.Tests
{
    // ContainerChangedNotifier and ValueQueue reach System.Windows.Application in the same
    // methods, which cannot be loaded without the Windows desktop runtime; the locker is tested
    // against a counting container instead.
    public class ContainerChangedLockerTests
    {
        sealed class Counting : INotifyContainerChanged
        {
            public int Depth, Resumes;
            public void Suspend() => Depth++;
            public void Resume() { Depth--; Resumes++; }
            public void NotifyContainerChanged() { }
            public event NotifyContainerChangedEventHandler ContainerChanged { add { } remove { } }
        }

        [Fact]
        public void Nested_lockers_suspend_until_the_outer_one_is_disposed()
        {
            var container = new Counting();

            using (new ContainerChangedLocker(container))
            {
                using (new ContainerChangedLocker(container))
                {
                    Assert.Equal(2, container.Depth);
                }
                Assert.Equal(1, container.Depth);
            }

            Assert.Equal(0, container.Depth);
            Assert.Equal(2, container.Resumes);
            new ContainerChangedLocker(null).Dispose();
        }
    }
}
