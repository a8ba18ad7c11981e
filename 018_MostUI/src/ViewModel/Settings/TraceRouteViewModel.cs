/*
 * Holds a TraceRoute model and a FlowDocument generated from it, and raises PropertyChanged for
 * each. Setting a different Model notifies for Model first and then regenerates the document. The
 * document raises its own notification only if the new one differs.
 */
using System.ComponentModel;
using System.Windows.Documents;

using Most.UI.Factories.Settings;

namespace Most.UI.ViewModel.Settings
{
	public class TraceRouteViewModel : INotifyPropertyChanged
	{
		private Most.Background.TraceRoute.Model model;
		private FlowDocument traceRoute;

		public event PropertyChangedEventHandler PropertyChanged;

		public Most.Background.TraceRoute.Model Model
		{
			get => model;
			set
			{
				if (model != value)
				{
					model = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Model)));
					TraceRoute = TraceRouteFactory.Generate(value);
				}
			}
		}

		public FlowDocument TraceRoute
		{
			get => traceRoute;
			set
			{
				if (traceRoute != value)
				{
					traceRoute = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TraceRoute)));
				}
			}
		}
	}
}
