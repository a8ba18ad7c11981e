using System.Windows;
using Talritra;
using Talritra.Application.Interfaces;
using Talritra.Application.ViewModel;

namespace Most.UI.Helpers.Infrastructure.MVVM
{
    /// <summary>
    /// Base of the view models shown as views or dialogs. AttachView remembers the view and calls
    /// OnFirstTimeViewLoaded once and OnViewLoaded on every Loaded of that view.
    /// </summary>
    public abstract class ViewModelBase : PropertyChangedBase, IViewModelBase
    {
        /// <summary>
        /// Kept per view model, not per view, so attaching another view does not run
        /// OnFirstTimeViewLoaded again.
        /// </summary>
        private bool _wasViewLoaded;

        /// <summary>
        /// Resolved on every access, not cached.
        /// </summary>
        protected IDialogService _dialogService => ServiceLocator.GetService<IDialogService>();

        public virtual string Title { get; set; }

        public virtual object Result => null;

        public UIElement View { get; private set; }

        public virtual void AttachView(UIElement view)
        {
            if (View is FrameworkElement oldView)
            {
                // The old view is detached, so its Loaded no longer reaches this view model.
                oldView.Loaded -= OnViewLoadedHandler;
            }

            View = view;

            if (view is FrameworkElement frameworkElement)
            {
                frameworkElement.Loaded += OnViewLoadedHandler;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            NotifyOfPropertyChange(propertyName);
        }

        protected virtual void OnViewLoaded()
        {
        }

        protected virtual void OnFirstTimeViewLoaded()
        {
        }

        private void OnViewLoadedHandler(object sender, RoutedEventArgs e)
        {
            if (!_wasViewLoaded)
            {
                _wasViewLoaded = true;
                // On the first Loaded both hooks run, OnFirstTimeViewLoaded first.
                OnFirstTimeViewLoaded();
            }

            OnViewLoaded();
        }
    }

    /// <summary>
    /// View model that hosts one active item (a dialog's content).
    /// </summary>
    public abstract class ViewModelBase<T> : ViewModelBase where T : class
    {
        private T _activeItem;

        public T ActiveItem
        {
            get => _activeItem;
            set
            {
                // Assigning the same item again neither deactivates nor reactivates it.
                if (ReferenceEquals(_activeItem, value))
                {
                    return;
                }

                if (_activeItem != null)
                {
                    // The old item is deactivated while still current; the new one is activated
                    // after the field changes.
                    DeactivateItem(_activeItem);
                }

                _activeItem = value;

                if (value != null)
                {
                    ActivateItem(value);
                }

                NotifyOfPropertyChange(nameof(ActiveItem));
                // Title depends on ActiveItem, so it is re-announced too.
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        /// <summary>
        /// Falls back to the base Title when the active item is not an IViewModelBase or has no
        /// title.
        /// </summary>
        public override string Title => (ActiveItem as IViewModelBase)?.Title ?? base.Title;

        /// <summary>
        /// Computed by GetResult on every read.
        /// </summary>
        public override object Result => GetResult();

        public virtual void ActivateItem(T item)
        {
        }

        public virtual void DeactivateItem(T item)
        {
        }

        public abstract object GetResult();
    }
}
