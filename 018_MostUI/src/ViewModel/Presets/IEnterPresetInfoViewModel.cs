/*
 * Contract for a closable dialog view model that exposes a read-only preset name and a read-only
 * description.
 */
using Talritra.Application.Interfaces;
using Most.UI.Interfaces;

namespace Most.UI.ViewModel.Presets
{
    public interface IEnterPresetInfoViewModel : IViewModelBase, IClosableDialog
    {
        string Name { get; }
        string Description { get; }
    }
}
