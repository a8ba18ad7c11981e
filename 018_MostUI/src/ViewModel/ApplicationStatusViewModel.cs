/*
 * Exposes the running executable's version and the upgrade's version as bindable strings. It
 * re-announces NewVersion whenever the upgrade reports a version change.
 */
using Most.Background.Application;
using Most.UI.Model;
using System;

namespace Most.UI.ViewModel
{
    public class ApplicationStatusViewModel : Background.Application.ViewModel
    {
        public ApplicationStatusViewModel(ApplicationStatusModel model,
                                Background.Model downloadProgress)
                                : base(model, downloadProgress)
        {
            // Hooks the upgrade's VersionChanged event so NewVersion bindings refresh; Dispose
            // removes the same handler.
            Subscribe();
        }

        public override void Dispose()
        {
            // Detaches before base disposal so the upgrade object no longer calls back into this
            // view model.
            Unsubscribe();

            base.Dispose();
        }

        public string CurrentVersion 
        {
            get { return _currentApp.Executable.Version; } 
        }

        public string NewVersion
        {
            get { return _currentApp.Upgrade.Version; }
        }

        private void OnUpgradeVersionChanged(object sender, string e)
        {
            OnPropertyChanged(nameof(NewVersion));
        }

        private void Subscribe()
        {
            _currentApp.Upgrade.VersionChanged += OnUpgradeVersionChanged;
        }

        private void Unsubscribe()
        {
            _currentApp.Upgrade.VersionChanged -= OnUpgradeVersionChanged;
        }
    }
}
