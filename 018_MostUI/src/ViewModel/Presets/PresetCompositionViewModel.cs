/*
 * Shows one preset's grouped modifications under a title formatted from the preset's name.
 * ColumnsCount derives a capped column count from the number of groups.
 */
using Talritra;
using Most.Common.Interfaces;
using Most.UI.ViewModel.Base;
using Most.UI.Model;

namespace Most.UI.ViewModel.Presets
{
    public class PresetCompositionViewModel : ClosableDialogContentViewModel, IPresetCompositionViewModel
    {
        private const int _maxColumnsCount = 4;

        private IGroupsCollection _groupedMods;

        public IGroupsCollection GroupedMods
        {
            get
            {
                return _groupedMods;
            }
            set
            {
                SetAndNotify(ref _groupedMods, value);
            }
        }

        public int ColumnsCount
        {
            get
            {
                if(GroupedMods == null)
                {
                    return 0;
                }

                // One column per group, up to 4: 3 groups give 3, 6 groups give 4, and a null
                // collection gives 0.
                return GroupedMods.Count <= _maxColumnsCount ? GroupedMods.Count : _maxColumnsCount;
            }
        }

        public PresetCompositionViewModel(IModsPreset preset)
        {
            if(preset == null)
            {
                // A null preset leaves Title and GroupedMods unset.
                return;
            }

            Title = Resources.Format("Most.Presets.PresetComposition.Title", preset.Name);
            GroupedMods = preset.GroupedMods;
        }
    }
}
