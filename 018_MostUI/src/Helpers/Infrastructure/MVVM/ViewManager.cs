using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Most.UI.Helpers.Infrastructure.MVVM
{
    /// <summary>
    /// Where the views are looked up: the assemblies searched and the view model / view name
    /// suffixes ("ViewModel" → "View").
    /// </summary>
    public class ViewManagerConfig
    {
        public Assembly[] ViewAssemblies { get; set; } = { typeof(ViewManagerConfig).Assembly };

        public string ViewModelSuffix { get; set; } = "ViewModel";

        public string ViewSuffix { get; set; } = "View";
    }

    /// <summary>
    /// Finds and creates the view for a view model by name.
    /// </summary>
    public interface IViewManager
    {
        UIElement CreateAndBindViewForModel(object viewModel);
    }

    /// <summary>
    /// Builds the view named after the view model (Most.UI.ViewModel.XViewModel → a type XView in the
    /// configured assemblies), sets its DataContext and attaches it to a ViewModelBase.
    /// </summary>
    public class ViewManager : IViewManager
    {
        private readonly ViewManagerConfig _config;

        public ViewManager(ViewManagerConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public UIElement CreateAndBindViewForModel(object viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            var viewType = LocateViewType(viewModel.GetType());
            if (viewType == null)
            {
                throw new InvalidOperationException($"Не найдено представление для {viewModel.GetType().FullName}");
            }

            var view = (UIElement)Activator.CreateInstance(viewType);
            if (view is FrameworkElement frameworkElement)
            {
                frameworkElement.DataContext = viewModel;
            }

            (viewModel as ViewModelBase)?.AttachView(view);
            return view;
        }

        private Type LocateViewType(Type viewModelType)
        {
            var name = viewModelType.Name;
            if (name.EndsWith(_config.ViewModelSuffix, StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - _config.ViewModelSuffix.Length);
            }

            var viewName = name + _config.ViewSuffix;
            return _config.ViewAssemblies
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == viewName && typeof(UIElement).IsAssignableFrom(t) && !t.IsAbstract);
        }
    }
}
