/*
 * Declares a contract for registering, starting, stopping and cancelling update tasks, plus a
 * three-level priority enum.
 */
namespace Most.Common.Services.UpdateCoordinator
{
    public interface IUpdateCoordinator
    {
        void RegisterUpdateTask(UpdateTask task);
        void Start();
        void Stop();
        /// <summary>
        /// Tasks are cancelled individually by their string id.
        /// </summary>
        void CancelTask(string taskId);
    }
    
    public enum UpdatePriority
    {
        Low = 0,
        Normal = 1,
        High = 2
    }
}
