/*
 * Holds the collection of group view models, created through GroupFactory. It carries an enabled
 * flag and a social-media popup flag and lists one SocialMediaModel per SocialMediaType value. It
 * also forwards the settings click to the navigation menu's SelectSettingsItem command and lets
 * callers force the active group's NewItemsCount to be re-read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talritra.Control.ViewModel;
using Most.Modification.Model;
using Most.UI.Factories;
using Most.UI.Model;
using Talritra.Extensions;
using Talritra.Application;
using System.Windows.Input;
using System.ComponentModel;
using Most.UI.Commands;
using Most.UI.Helpers.Infrastructure;

namespace Most.UI.ViewModel
{
    public class GroupsViewModel : ImageItems<Group>
    {
        #region IsEnabled

        private bool isEnabled;

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEnabled)));
                }
            }
        }

        #endregion IsEnabled

        protected override IImageItem<Group> CreateViewModel(Group item) => GroupFactory.ViewModel(item);

        /// <summary>
        /// A fresh list is built on every read, in the enum's declaration order, so bindings that
        /// compare references see a new object each time.
        /// </summary>
        public IReadOnlyList<SocialMediaModel> SocialMedia => Enum.GetValues(typeof(SocialMediaType)).Cast<SocialMediaType>()
            .Select(type => new SocialMediaModel(type)).ToList();

        private bool _socialMediaOpened;
        public bool SocialMediaOpened
        {
            get => _socialMediaOpened;
            set
            {
                if (_socialMediaOpened != value)
                {
                    _socialMediaOpened = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SocialMediaOpened)));
                }
            }
        }

        /// <summary>
        /// NewItemsCount has no notification of its own, so this is how callers make the view
        /// re-read it. It does nothing while no group is active.
        /// </summary>
        public void UpdateActiveGroupIsUpdatedState()
        {
            Active?.OnPropertyChanged(nameof(GroupViewModel.NewItemsCount));
        }

        #region SelectSettingsItemCommand

        /// <summary>
        /// Each read creates a new RelayCommand; the click ignores its parameter and passes null to
        /// the menu command.
        /// </summary>
        public ICommand SettingsClickCommand => new RelayCommand(SettingsClick);

        private void SettingsClick()
        {
            NavigationMenuCommands.SelectSettingsItem.Execute(null);
        }

    #endregion SelectSettingsItemCommand
    }
}
