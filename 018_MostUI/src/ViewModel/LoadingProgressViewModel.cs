/*
 * Holds the loading overlay's Message and IsLoading in backing fields, and both setters store
 * their value through the base class's SetAndNotify.
 */
using Talritra.Application.ViewModel;

namespace Most.UI.ViewModel
{
    /// <inheritdoc cref="ILoadingProgressViewModel"/>
    public class LoadingProgressViewModel : PropertyChangedBase, ILoadingProgressViewModel
    {
        private string _message;
        private bool _isLoading;

        public string Message
        {
            get => _message;
            set => SetAndNotify(ref _message, value);
        }

        /// <summary>
        /// This flag is independent of Message, so the text may be set while IsLoading is false.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set => SetAndNotify(ref _isLoading, value);
        }
    }
}
