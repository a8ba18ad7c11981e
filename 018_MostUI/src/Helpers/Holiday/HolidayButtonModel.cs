using System.Windows.Input;

namespace Most.UI.Helpers.Holiday
{
    /// <summary>
    /// A button the main window shows during a holiday, e.g. to switch the snow on or off.
    /// </summary>
    public class HolidayButtonModel
    {
        public HolidayButtonModel(string title, ICommand command)
        {
            Title = title;
            Command = command;
        }

        public string Title { get; }
        public ICommand Command { get; }
    }
}
