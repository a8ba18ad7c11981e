/*
 * Contract for saving a preset locally, applying a preset and loading the presets stored locally.
 */
using Talritra.Application.Interfaces;
using Most.UI.Model;

namespace Most.UI.ViewModel.Presets
{
    public interface IPresetsViewModel : IViewModelBase
    {
        void SaveLocalPreset(ModsPreset preset);
        void ApplyPreset(ModsPreset preset);
        void LoadLocalPresets();
    }
}
