/*
 * Tests the UpdateCoordinator's queue. Registered tasks run in priority order from High to Low,
 * and a task with delayMs runs only after its delay, even at High priority. Stop cancels the
 * running task's token, and nothing registered afterwards runs.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Most.Common.Services.UpdateCoordinator;
using Xunit;

namespace Most.Common.Tests
{
    public class UpdateCoordinatorTests
    {
        [Fact]
        public async Task QueuedTasks_RunByPriority_DelayedOneAfterItsDelay()
        {
            var coordinator = new UpdateCoordinator(null);
            var order = new ConcurrentQueue<string>();
            var done = new CountdownEvent(4);
            // Each run records its id and signals the countdown, so the test can wait until all
            // four tasks have run.
            Func<CancellationToken, Task> Record(string id) => _ => { order.Enqueue(id); done.Signal(); return Task.CompletedTask; };

            coordinator.RegisterUpdateTask(new UpdateTask(taskId: "low", priority: UpdatePriority.Low, updateFunction: Record("low")));
            // Registered before "high" with the same priority, yet expected last, because its 500
            // ms delay holds it back until the others have run.
            coordinator.RegisterUpdateTask(new UpdateTask(taskId: "late", priority: UpdatePriority.High, updateFunction: Record("late"), delayMs: 500));
            coordinator.RegisterUpdateTask(new UpdateTask(taskId: "high", priority: UpdatePriority.High, updateFunction: Record("high")));
            coordinator.RegisterUpdateTask(new UpdateTask(taskId: "normal", priority: UpdatePriority.Normal, updateFunction: Record("normal")));
            coordinator.Start();

            // done.Wait blocks, so it runs on a pool thread with a five-second limit.
            Assert.True(await Task.Run(() => done.Wait(5000)));
            Assert.Equal(new[] { "high", "normal", "low", "late" }, order.ToArray());
            coordinator.Stop();
        }

        [Fact]
        public async Task Stop_CancelsTheRunningTask_AndRunsNoMore()
        {
            var coordinator = new UpdateCoordinator(null);
            var started = new TaskCompletionSource();
            var cancelled = new TaskCompletionSource();
            var laterRan = false;
            coordinator.RegisterUpdateTask(new UpdateTask("long", UpdatePriority.Normal, async token =>
            {
                started.SetResult();
                // Waits until cancelled, and the catch signals before rethrowing so the
                // coordinator still receives the cancellation.
                try { await Task.Delay(Timeout.Infinite, token); }
                catch (OperationCanceledException) { cancelled.SetResult(); throw; }
            }));
            coordinator.Start();
            await started.Task.WaitAsync(TimeSpan.FromSeconds(5));

            coordinator.Stop();
            await cancelled.Task.WaitAsync(TimeSpan.FromSeconds(5));
            coordinator.RegisterUpdateTask(new UpdateTask("later", UpdatePriority.High, _ => { laterRan = true; return Task.CompletedTask; }));
            // Gives a task registered after Stop 300 ms to run, and laterRan must still be false
            // afterwards.
            await Task.Delay(300);

            Assert.False(laterRan);
        }
    }
}
