/*
 * Start-up alert that lists folders containing unrecognized files and offers three buttons: open
 * the folders, clear them, or close. The constructor builds the message and button captions from
 * resources, choosing singular or plural wording from the path count, and keeps the paths. The
 * button handler then opens each path in Explorer or runs the cleanup before passing the click to
 * the base message box.
 */
namespace Most.UI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Engine.Storage;
    using Talritra;
    using Talritra.Application.Interfaces;
    using Most;
    using Most.UI;
    using Most.UI.ViewModel;
    using Ookii.Dialogs.Wpf;

    /// <inheritdoc cref="IStartAlertViewModel"/>
    public class StartAlertViewModel : MessageBoxViewModel, IStartAlertViewModel
    {
        private IEnumerable<string> _paths;

        /// <inheritdoc />
        public StartAlertViewModel(string[] pathsWithUnrecognizedFiles)
        {
            // The singular caption is used for one path and also for an empty array; two or more
            // paths take the plural.
            var openFoldersString = pathsWithUnrecognizedFiles.Length <= 1
                ? Resources.Message("Most.FirstStartAlert.OpenFolder")
                : Resources.Message("Most.FirstStartAlert.OpenFolders");
            var clearFoldersString = pathsWithUnrecognizedFiles.Length <= 1
                ? Resources.Message("Most.FirstStartAlert.ClearFolder")
                : Resources.Message("Most.FirstStartAlert.ClearFolders");
            var buttonStrings = new Dictionary<MessageBoxResult, string>
            {
                { MessageBoxResult.Yes, openFoldersString },
                { MessageBoxResult.No, clearFoldersString },
                { MessageBoxResult.Cancel, Resources.Message("Button.Close.Message") },
            };

            // Each folder goes on its own line in the message body.
            var folders = string.Join("\n", pathsWithUnrecognizedFiles);
            var messageText = Resources.Format("Most.FirstStartAlert.Message", folders);
            var titleText = Resources.Message("Most.FirstStartAlert.Title");

            this.SetUp(messageText, titleText, MessageBoxButton.YesNoCancel, MessageBoxImage.None, MessageBoxResult.Yes, MessageBoxResult.No, buttonStrings);

            this._paths = pathsWithUnrecognizedFiles;
        }

        /// <inheritdoc />
        public override void ButtonClicked(MessageBoxResult button)
        {
            if (button == MessageBoxResult.Yes)
            {
                foreach (var path in this._paths)
                {
                    // The full path is wrapped in quotes so a path containing spaces reaches
                    // explorer.exe as a single argument.
                    System.Diagnostics.Process.Start("explorer.exe", $"\"{Path.GetFullPath(path)}\"");
                }

                // Returning here skips base.ButtonClicked, so the base handling does not run for
                // the open-folders button.
                return;
            }
            else if (button == MessageBoxResult.No)
            {
                // Starts as an empty list so the finally block can call Any() even when
                // CleanUpFolder throws.
                IEnumerable<string> notCleanUpedArchives = new List<string>();
                try
                {
                    // Cleans the active client's folder and returns the entries it could not
                    // remove; a failure is logged rather than shown.
                    notCleanUpedArchives = Modifications.CleanUpFolder(Context.MainView.Clients.Model.Active, true);
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
                finally
                {
                    if (notCleanUpedArchives.Any())
                    {
                        var notDeletedFiles = string.Join("\n", notCleanUpedArchives);
                        Logger.Log($"Не удалось удалить следующие файлы:\n{notDeletedFiles}");
                    }
                }
            }

            // Reached for the clear and close buttons, so the base message box handles them after
            // any cleanup.
            base.ButtonClicked(button);
        }
    }
}
