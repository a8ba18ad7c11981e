namespace Most.Common.Services.ReportServices
{
	/// <summary>
	/// Progress of a report run: Percentage from 0 to 100 and the current step.
	/// </summary>
	public class ReportProgressInfo
	{
		public double Percentage { get; set; }
		public string Status { get; set; }

		public ReportProgressInfo()
		{
		}

		public ReportProgressInfo(double percentage, string status)
		{
			Percentage = percentage;
			Status = status;
		}
	}
}
