using Most.WomensDayAnimation.ViewModels;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Most.WomensDayAnimation.Services
{
	/// <summary>
	/// Same name as Services.Animation.IAnimationService, with different members; qualify when both
	/// namespaces are imported.
	/// </summary>
	public interface IAnimationService
	{
		Task StartAsync(Panel hostPanel);
		Task StopAsync();
		void SetAnimationEnabled(bool isEnabled);
		MainViewModel GetMainViewModel();
		double GetDefaultSoundVolume();
		void SetWindowVisibility(bool isVisible);
	}
}
