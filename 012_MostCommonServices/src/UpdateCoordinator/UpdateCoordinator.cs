/*
 * Keeps a lock-guarded list of pending update tasks, worked off by one background loop that Start
 * launches and Stop cancels. RegisterUpdateTask and Stop release the semaphore to wake the loop.
 * The loop takes the best due task and runs it under a token that is linked to the loop's token
 * and limited by the task's timeout; with none due, it sleeps until the earliest due time or the
 * next signal. CancelTask removes queued entries and cancels a running task through
 * _runningTaskCancellation, which the loop creates and disposes under the same lock. A failing
 * task is logged and the loop moves on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talritra.Interfaces;

namespace Most.Common.Services.UpdateCoordinator
{
    /// <summary>
    /// Runs registered update tasks one at a time, the highest priority first and, within a
    /// priority, in the order they were registered. A task is run once its delay has passed.
    /// Registering a task under an id that is still queued replaces the queued one.
    /// </summary>
    public class UpdateCoordinator : IUpdateCoordinator
    {
        private readonly ILogger _logger;
        private readonly object _lock = new object();
        /// <summary>
        /// Kept unordered; the order is chosen each time the loop picks a task.
        /// </summary>
        private readonly List<QueuedTask> _queue = new List<QueuedTask>();
        /// <summary>
        /// Starts at zero. Each register or stop adds one, so surplus releases only make the loop
        /// re-read the queue again.
        /// </summary>
        private readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
        /// <summary>
        /// Non-null while a loop should run; it stops Start from launching a second loop.
        /// </summary>
        private CancellationTokenSource _cancellation;
        /// <summary>
        /// Exists only while a task runs, and is touched only under _lock, so CancelTask never
        /// cancels a disposed source.
        /// </summary>
        private CancellationTokenSource _runningTaskCancellation;
        private string _runningTaskId;
        /// <summary>
        /// Grows by one per registration and breaks ties within a priority. A re-registered task
        /// gets a new number, so it moves behind its equals.
        /// </summary>
        private long _sequence;

        public UpdateCoordinator(ILogger logger)
        {
            _logger = logger;
        }

        public void RegisterUpdateTask(UpdateTask task)
        {
            lock (_lock)
            {
                _queue.RemoveAll(queued => queued.Task.Id == task.Id);
                // Example: DelayMs 5000 registered at 12:00:00 gives a due time of 12:00:05.
                _queue.Add(new QueuedTask(task, DateTime.UtcNow.AddMilliseconds(task.DelayMs), _sequence++));
            }
            _logger?.Log($"[UpdateCoordinator] Задача {task.Id} ({task.Priority}) поставлена в очередь");
            _signal.Release();
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_cancellation != null)
                {
                    return;
                }
                _cancellation = new CancellationTokenSource();
                var token = _cancellation.Token;
                // The token is captured here, so the loop keeps its own token after Stop clears
                // _cancellation.
                Task.Run(() => ProcessQueueAsync(token));
            }
            _logger?.Log("[UpdateCoordinator] Запущен");
        }

        /// <summary>
        /// Cancels the running task and stops taking tasks from the queue; queued tasks stay for a
        /// later Start.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (_cancellation == null)
                {
                    return;
                }
                // Ends the loop's wait and, through the linked source, the running task's token.
                _cancellation.Cancel();
                _cancellation = null;
            }
            _signal.Release();
            _logger?.Log("[UpdateCoordinator] Остановлен");
        }

        public void CancelTask(string taskId)
        {
            lock (_lock)
            {
                _queue.RemoveAll(queued => queued.Task.Id == taskId);
                // Only a running task with the same id is cancelled; its action sees its token
                // cancelled.
                if (_runningTaskId == taskId)
                {
                    _runningTaskCancellation?.Cancel();
                }
            }
        }

        private async Task ProcessQueueAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                QueuedTask next;
                TimeSpan wait;
                lock (_lock)
                {
                    var now = DateTime.UtcNow;
                    // Example: due tasks A (priority 1, seq 3), B (priority 2, seq 5) and C
                    // (priority 2, seq 4) yield C.
                    next = _queue
                        .Where(queued => queued.DueAt <= now)
                        .OrderByDescending(queued => queued.Task.Priority)
                        .ThenBy(queued => queued.Sequence)
                        .FirstOrDefault();
                    if (next != null)
                    {
                        _queue.Remove(next);
                        _runningTaskId = next.Task.Id;
                        // The token is cancelled by Stop, by CancelTask, or once TimeoutMs has
                        // passed.
                        _runningTaskCancellation = CancellationTokenSource.CreateLinkedTokenSource(token);
                        _runningTaskCancellation.CancelAfter(next.Task.TimeoutMs);
                    }
                    // Computed after the pick, over the remaining tasks. A task due 300 ms ahead
                    // gives 300 ms; a past-due one gives a negative span, which is clamped to zero
                    // below.
                    wait = _queue.Count == 0 ? Timeout.InfiniteTimeSpan : _queue.Min(queued => queued.DueAt) - now;
                }

                if (next == null)
                {
                    try
                    {
                        // Returns on a signal, at the earliest due time or on Stop. A timeout and
                        // a signal both lead back to re-reading the queue.
                        await _signal.WaitAsync(wait == Timeout.InfiniteTimeSpan || wait > TimeSpan.Zero ? wait : TimeSpan.Zero, token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Only the loop token can cancel this wait, so Stop ends the loop here.
                        return;
                    }
                    continue;
                }

                try
                {
                    // Cancellation and timeouts arrive as OperationCanceledException; any other
                    // error is logged and the loop goes on.
                    await next.Task.Action(_runningTaskCancellation.Token);
                    _logger?.Log($"[UpdateCoordinator] Задача {next.Task.Id} выполнена");
                }
                catch (OperationCanceledException)
                {
                    _logger?.Log($"[UpdateCoordinator] Задача {next.Task.Id} отменена");
                }
                catch (Exception ex)
                {
                    _logger?.Log($"[UpdateCoordinator] Ошибка в задаче {next.Task.Id}", ex);
                }
                finally
                {
                    lock (_lock)
                    {
                        // Disposed under the lock so CancelTask cannot reach a disposed source.
                        _runningTaskCancellation.Dispose();
                        _runningTaskCancellation = null;
                        _runningTaskId = null;
                    }
                }
            }
        }

        private class QueuedTask
        {
            public QueuedTask(UpdateTask task, DateTime dueAt, long sequence)
            {
                Task = task;
                DueAt = dueAt;
                Sequence = sequence;
            }

            public UpdateTask Task { get; }
            public DateTime DueAt { get; }
            public long Sequence { get; }
        }
    }
}
