/*
 * Holds the name and description a user enters for a preset, for both a new preset and an existing
 * one. The constructor copies an existing preset's values into Name and Description. Each change
 * to Name runs CheckName, which sets ErrorMessage. The apply command's enable check,
 * CanApplyPresetInfo, reads Name, Description and ErrorMessage, and running the command closes the
 * dialog with OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talritra;
using Talritra.Application.Interfaces;
using Most.Common.Interfaces;
using Most.UI.Helpers;
using Most.UI.Helpers.Infrastructure;
using RelayCommand = Most.UI.Helpers.Infrastructure.RelayCommand;
using Most.UI.ViewModel.Base;

namespace Most.UI.ViewModel.Presets
{
    public class EnterPresetInfoViewModel : ClosableDialogContentViewModel, IEnterPresetInfoViewModel
    {
        private IReadOnlyList<string> _presets;
        private IModsPreset _preset;
        private string _name = string.Empty;
        private string _description = string.Empty;
        private string _errorMessage;

        /// <summary>
        /// presets holds the names that count as taken. A null preset means a new preset, which
        /// picks the title and the first branch of CanApplyPresetInfo.
        /// </summary>
        public EnterPresetInfoViewModel(IReadOnlyList<string> presets, IModsPreset preset = null)
        {
            _presets = presets;
            _preset = preset;
            Title = preset == null ? Resources.Message("Most.Presets.PresetInfo.NewPreset.Title") : Resources.Message("Most.Presets.PresetInfo.Edit.Title");
            // Assigning through the property runs CheckName. So if presets contains the existing
            // preset's own name, ErrorMessage starts as the already-exists message.
            Name = preset?.Name ?? string.Empty;
            Description = preset?.Description ?? string.Empty;
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if(SetAndNotify(ref _name, value))
                {
                    CheckName(_name);
                }
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                SetAndNotify(ref _description, value);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                SetAndNotify(ref _errorMessage, value);
            }
        }


        public System.Windows.Input.ICommand ApplyPresetInfoCommand
        {
            get
            {
                // Each read builds a new command, with CanApplyPresetInfo as its enable check.
                return new RelayCommand(ApplyPresetInfo, CanApplyPresetInfo);
            }
        }

        private void ApplyPresetInfo()
        {
            OnRequestClose(System.Windows.MessageBoxResult.OK);
        }

        /// <summary>
        /// Example for a new preset: Name "ab" is shorter than 3 and gives false, while "abc" with
        /// no ErrorMessage gives true.
        /// </summary>
        private bool CanApplyPresetInfo()
        {
            if(_preset == null)
            {
                if(string.IsNullOrEmpty(Name) || Name.Length < 3)
                {
                    return false;
                }
                return string.IsNullOrEmpty(ErrorMessage);
            }

            // A preset flagged with a name error can only be applied after it is renamed to a
            // different valid name of at least 3 characters.
            if(_preset.HasNameError)
            {
                if(string.IsNullOrEmpty(Name) || Name.Length < 3)
                {
                    return false;
                }

                if(!string.IsNullOrEmpty(ErrorMessage))
                {
                    return false;
                }
                return !Name.Equals(_preset.Name, StringComparison.InvariantCulture);
            }

            if(string.IsNullOrEmpty(Name) || Name.Length < 3)
            {
                return false;
            }

            // A renamed preset passes only if the new name raised no error.
            if(!Name.Equals(_preset.Name, StringComparison.InvariantCulture))
            {
                return string.IsNullOrEmpty(ErrorMessage);
            }

            // With the name unchanged, an empty description on both sides leaves nothing to apply.
            if(string.IsNullOrEmpty(Description) && string.IsNullOrEmpty(_preset.Description))
            {
                return false;
            }

            // A changed non-empty description returns true before ErrorMessage is read, so a
            // duplicate message raised by the unchanged name does not block it.
            if(!string.IsNullOrEmpty(Description) && !Description.Equals(_preset.Description, StringComparison.InvariantCulture))
            {
                return true;
            }

            return string.IsNullOrEmpty(ErrorMessage);
        }
        
        /// <summary>
        /// The checks run in order and the first failure wins: first the duplicate check, which
        /// uses default string equality and so is case-sensitive, then file-name validity. Passing
        /// both clears ErrorMessage.
        /// </summary>
        private void CheckName(string name)
        {
            if(_presets.Contains(name))
            {
                ErrorMessage = Resources.Message("Most.Presets.PresetInfo.PresetName.AlreadyExist.Message");
                return;
            }

            if(!WindowsFileValidation.IsValidWindowsFileName(name))
            {
                ErrorMessage = Resources.Message("Most.Presets.PresetInfo.PresetName.Incorrect.Message");
                return;
            }

            ErrorMessage = null;
        }
    }
}
