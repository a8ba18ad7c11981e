using System.ComponentModel;

namespace Most.UI.ViewModel
{
    /// <summary>
    /// The loading overlay: shown while IsLoading, with Message as its text.
    /// </summary>
    public interface ILoadingProgressViewModel : INotifyPropertyChanged
    {
        string Message { get; set; }
        bool IsLoading { get; set; }
    }
}
