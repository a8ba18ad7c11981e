using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Most.Common.Services.ReportServices
{
	/// <summary>
	/// Report run state shared by every view that shows it, whether the run started from the tray
	/// or from the information page.
	/// </summary>
	public class ReportStateService : INotifyPropertyChanged
	{
		public static ReportStateService Instance { get; } = new ReportStateService();

		private bool _isReportGenerating;
		private string _reportStatus;
		private double _reportProgress;

		private ReportStateService()
		{
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsReportGenerating
		{
			get => _isReportGenerating;
			set => Set(ref _isReportGenerating, value);
		}

		public string ReportStatus
		{
			get => _reportStatus;
			set => Set(ref _reportStatus, value);
		}

		public double ReportProgress
		{
			get => _reportProgress;
			set => Set(ref _reportProgress, value);
		}

		private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (Equals(field, value))
			{
				return;
			}
			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
