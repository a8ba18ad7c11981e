/*
 * Checks that cancelling one WaitForSessionRestoreAsync caller ends only that wait: the other wait
 * still completes after NotifySessionRestoreCompleted, and IsSessionRestoreCompleted then reads
 * true.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Most.Common.Services.Initialization;
using Xunit;

namespace Most.Common.Tests
{
    public class InitializationCoordinatorTests
    {
        [Fact]
        public async Task OneWaiterGivingUp_LeavesTheOthersWaitingForRestore()
        {
            var coordinator = new InitializationCoordinator();
            using var cts = new CancellationTokenSource();
            var impatient = coordinator.WaitForSessionRestoreAsync(cts.Token);
            var patient = coordinator.WaitForSessionRestoreAsync();

            cts.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => impatient);
            Assert.False(patient.IsCompleted);

            coordinator.NotifySessionRestoreCompleted();
            // The five-second bound makes a wake-up that never comes fail the test instead of
            // hanging it.
            await patient.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.True(coordinator.IsSessionRestoreCompleted);
        }
    }
}
