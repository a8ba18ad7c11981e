/*
 * Contract for a closable dialog view model that exposes a read-only count of columns.
 */
using Talritra.Application.Interfaces;
using Most.UI.Interfaces;

namespace Most.UI.ViewModel.Presets
{
    public interface IPresetCompositionViewModel : IViewModelBase, IClosableDialog
    {
        int ColumnsCount { get; }
    }
}
