using System;
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.UpdateCoordinator;

/// <summary>
/// Represents a single update task in the queue.
/// </summary>
public class UpdateTask
{
    /// <summary>
    /// Unique identifier for the task.
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Priority of the task.
    /// </summary>
    public UpdatePriority Priority { get; }

    /// <summary>
    /// The async action to execute. The method receives a CancellationToken
    /// that can be used to implement cooperative cancellation.
    /// </summary>
    public Func<CancellationToken, Task> Action { get; }

    /// <summary>
    /// Time in milliseconds the task waits in the queue before it may run. Default: none.
    /// </summary>
    public int DelayMs { get; }

    /// <summary>
    /// Timeout for this task in milliseconds. Default: 5 minutes.
    /// </summary>
    public int TimeoutMs { get; }

    /// <summary>
    /// The default of 300000 ms is 5 minutes (5 × 60 × 1000). Zero or negative values are stored as
    /// given.
    /// </summary>
    public UpdateTask(
        string taskId,
        UpdatePriority priority,
        Func<CancellationToken, Task> updateFunction,
        int delayMs = 0,
        int timeoutMs = 300000)
    {
        // Id and action must be non-null. The id is not checked for uniqueness here.
        Id = taskId ?? throw new ArgumentNullException(nameof(taskId));
        Priority = priority;
        Action = updateFunction ?? throw new ArgumentNullException(nameof(updateFunction));
        DelayMs = delayMs;
        TimeoutMs = timeoutMs;
    }
}
