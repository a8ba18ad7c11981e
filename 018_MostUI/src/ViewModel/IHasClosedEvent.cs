using System;
using System.Windows;

namespace Most.UI.ViewModel
{
    /// <summary>
    /// Raises OnClosed with the button that closed it.
    /// </summary>
    public interface IHasClosedEvent
    {
        event EventHandler<MessageBoxResult> OnClosed;
    }
}
