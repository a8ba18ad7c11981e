using Talritra.Application.Interfaces;
using System.Windows.Controls;

namespace Most.UI.Interfaces
{
    /// <summary>
    /// New Year decorator contract: snow and garland, each toggled with its own host panel.
    /// </summary>
    public interface INewYearAnimationViewModel : IViewModelBase
    {
        Panel SnowPanel { get; }
        Panel GarlandPanel { get; }
        void ExecuteToggleSnow(Panel snowHostPanel);
        void ExecuteToggleGarland(Panel garlandHostPanel);
        void StopAnimations();
    }
}
