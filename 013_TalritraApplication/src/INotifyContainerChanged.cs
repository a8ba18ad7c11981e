/*
 * Contract for a parameterless ContainerChanged event, a method that raises it, and Suspend and
 * Resume calls.
 */
namespace Talritra.Application
{
    public delegate void NotifyContainerChangedEventHandler();

    public interface INotifyContainerChanged
    {
        void Suspend();
        void Resume();

        void NotifyContainerChanged();

        event NotifyContainerChangedEventHandler ContainerChanged;
    }
}
