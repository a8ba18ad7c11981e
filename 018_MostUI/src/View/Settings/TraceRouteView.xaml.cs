/*
 * Code-behind for the trace-route report: setting Model builds a view model through
 * TraceRouteFactory as the DataContext, and the constructor binds the copy command so the report's
 * FlowDocument text can be copied.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Most.UI.Commands;
using Most.UI.Factories.Settings;
using Most.UI.Helpers;
using Most.UI.ViewModel.Settings;

namespace Most.UI.View.Settings
{
    /// <summary>
    /// Interaction logic for TraceRouteView.xaml: the route to the configuration server.
    /// </summary>
    public partial class TraceRouteView : UserControl
    {
        private Background.TraceRoute.Model model;

        public Handlers.Settings.Handlers Handler;

        public TraceRouteView()
        {
            InitializeComponent();
            // The binding sits on this control, so the copy command is handled only when it is
            // raised from within the view.
            CommandBindings.Add(new CommandBinding(SettingsMenuCommands.CopyTraceRouteToClipboard, OnCopyToClipboard));
        }

        public Background.TraceRoute.Model Model
        {
            get => model;
            set
            {
                if (model != value)
                {
                    model = value;
                    DataContext = TraceRouteFactory.ViewModel(value);
                }
            }
        }

        /// <summary>
        /// Copies the text of the report shown now.
        /// </summary>
        private void OnCopyToClipboard(object sender, ExecutedRoutedEventArgs e)
        {
            FlowDocument document = (DataContext as TraceRouteViewModel)?.TraceRoute;
            if (document != null)
            {
                // A range from ContentStart to ContentEnd spans the whole document, so its Text is
                // the full report as plain text.
                ClipboardHelper.SetTextSafe(new TextRange(document.ContentStart, document.ContentEnd).Text);
            }
        }
    }
}
