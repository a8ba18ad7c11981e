/*
 * Installs the client's selected modifications on a background worker and, after a failed run,
 * restores the previous selection by installing again. OnWork clears the shared model, links its
 * IsCancelledChanged to worker cancellation and runs Install. Install cleans the modifications
 * folder, generates install transactions, executes them with the cache locked through the base
 * Execute, then applies the selection. OnCompleted unhooks the handler and derives the final state
 * along with the name or path to blame. OnAfterWork shows an error dialog except on user
 * cancellation, re-applies the selection and restarts itself in recovery mode. A failure during
 * recovery is only logged.
 */
using Talritra;
using Talritra.Application;
using Talritra.Application.Interfaces;
using Most.Engine;
using Most.Engine.Model;
using Most.Engine.Storage;
using Most.Modification;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Most.Background.Modifications
{
    public class Installer : Downloader
    {
        protected Client Client;
        protected ModificationsStateModel Status;

        /// <summary>
        /// Set only by OnAfterWork before the recovery run and cleared by the public Run, so a
        /// recovery run that fails again does not start another one.
        /// </summary>
        private bool IsRecoveryInstallation = false;
        private IDialogService _dialogService => ServiceLocator.GetService<IDialogService>();

        public Installer() : base("Modifications.Installer")
        {
        }

        public void Run(Client client, ModificationsStateModel status, Model model)
        {
            // Resetting here marks a fresh install; the recovery path calls the parameterless Run
            // and so keeps the flag true.
            IsRecoveryInstallation = false;
            Client = client;
            Status = status;

            Run(model);
        }

        private void OnIsCancelledChanged(object sender, bool isCancelled)
        {
            if (isCancelled)
            {
                // Turns the model's cancel flag into worker cancellation, so IsCancelled and
                // CheckCancel both observe it.
                Cancel();
            }
        }

        protected override void OnWork(object sender, DoWorkEventArgs e)
        {
            // Clear resets IsCancelled without raising its event, and the handler is attached
            // afterwards, so a cancel requested before this point is discarded.
            Model.Clear();
            Model.IsCancelledChanged += OnIsCancelledChanged;

            Status.CorruptedModification = null;
            Status.State = States.Installing;
            using (new Talritra.AppLogger.Buffered())
            {
                e.Result = Install();
                e.Cancel = IsCancelled;
            }
        }
        protected override void OnCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Unhooked first, so flag changes after completion no longer cancel this worker.
            Model.IsCancelledChanged -= OnIsCancelledChanged;
            Status.CorruptedModification = CorruptedModification(Model);
            Status.State = State(e);
        }

        protected override async void OnAfterWork(object sender, RunWorkerCompletedEventArgs e)
        {
            Cancellation = null;

            // Any non-error state returns here with neither a dialog nor a recovery.
            if (!Status.IsErrorState())
            {
                return;
            }

            if (IsRecoveryInstallation)
            {
                Logger.Log("Ошибка при переустановке модификаций");
                return;
            }

            // A user cancellation still triggers recovery, only without the dialog.
            if (Status.State != States.CancelledByUser)
            {
                var message = Talritra.Resources.Format("Talritra.Error.ErrorWhileUpdateModifications.Message.Advanced", Model.Error.Message);
                var title = Talritra.Resources.Message("Talritra.Error.ErrorWhileUpdateModifications.Title");
                await _dialogService.ShowAsync(message, title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // Re-applies the selected modifications, with the extra flag true, before the recovery
            // install generates its transactions.
            Most.Engine.Factory.Model.Modifications.Selected.Apply(Client, true);

            Logger.Log("Ошибка при обновлении модов - восстановление предыдущего состояния");

            IsRecoveryInstallation = true;

            // This override does not call base.OnAfterWork, so Model is not cleared and the
            // recovery run reuses Client, Status and Model.
            Run();
        }

        private bool Install()
        {
            // CleanUp runs before the try and logs failures of the folder cleanup instead of
            // throwing them.
            CleanUp();
            try
            {
                Engine.Model.Transactions transactions = Most.Engine.Factory.Model.Install.Transactions.Generate(Client, Cancellation.Token);

                Execute(transactions, lockStorageRequired: true);

                Apply();

                return true;
            }
            catch (System.Exception e)
            {
                // Model.Path holds the path last written by Execute; when it is empty the raw
                // exception is kept. A cancellation arrives here as CancelledByUser.
                Model.Error = (string.IsNullOrEmpty(Model.Path) ? e : new CannotInstall(Model.Path, e));
                Logger.Log(Model.Error);

                // After a failure, removes the cache file at that path and releases the cache
                // lock, logging any error from either step.
                UnlockCacheFile(Model.Path);

                return false;
            }
        }
        private void CleanUp()
        {
            var path = new System.Collections.Generic.List<string>();
            try
            {
                // Each path returned by the cleanup is passed to UnlockFile in finally. If the
                // cleanup throws, only the AccessDenied path, when there is one, is handled.
                path = Most.Engine.Storage.Modifications.CleanUpFolder(Client, Cancellation.Token).ToList();
            }
            catch (System.Exception e)
            {
                Logger.Log(e);
                // Any other exception gives a null path, which skips closing windows; the removal
                // is still attempted and its failure logged.
                UnlockFile((e as Talritra.AccessDenied)?.Path);
            }
            finally
            {
                path.ForEach((p) =>
                {
                    UnlockFile(p);
                });
            }
        }
        private void UnlockFile(string path = null)
        {
            if (!string.IsNullOrEmpty(path))
            {
                Unlocker.CloseLockingWindows(path);
            }

            try
            {
                Talritra.Storage.File.Remove(path);
            }
            catch (System.Exception e)
            {
                Logger.Log(string.IsNullOrEmpty(path) ? e : new CannotRemovePath(path, e));
            }
        }

        private void UnlockCacheFile(string path = null)
        {
            if (!string.IsNullOrEmpty(path))
            {
                Unlocker.CloseLockingWindows(path);
            }

            try
            {
                Most.Configuration.Storage.Raw.Storage.Cache.File.Remove(path);
            }
            catch (Exception e)
            {
                Logger.Log(string.IsNullOrEmpty(path) ? e : new CannotRemovePath(path, e));
            }

            try
            {
                Most.Configuration.Storage.Raw.Storage.Cache.Locker.Unlock();
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        private void Apply()
        {
            Most.Engine.Factory.Model.Modifications.Selected.Apply(Client);
        }

        private States State(RunWorkerCompletedEventArgs e)
        {
            // Checked first, so a denied file takes precedence over cancellation, internet errors
            // and corruption.
            if (AccessDeniedIn(Model.Error) != null)
            {
                return States.AccessDenied;
            }

            // Either worker cancellation or the model's flag counts as a user cancellation.
            if (e.Cancelled || Model.IsCancelledByUser)
            {
                return States.CancelledByUser;
            }

            if (Model.IsInternetError)
            {
                return States.InternetError;
            }

            // Any other failed run is reported as Corrupted.
            if (!IsSuccess(e.Result))
            {
                return States.Corrupted;
            }

            return States.Installed;
        }

        /// <summary>
        /// Install wraps the error (CannotInstall, AggregateException), so access denied is looked
        /// for along the inner exceptions.
        /// </summary>
        private static AccessDenied AccessDeniedIn(System.Exception error)
        {
            // Example: CannotInstall wrapping an AggregateException that wraps AccessDenied is
            // unwrapped two levels. Only the first inner exception of an AggregateException is
            // followed.
            while (error != null && !(error is AccessDenied))
            {
                error = error.InnerException;
            }

            return error as AccessDenied;
        }

        private string CorruptedModification(Model model)
        {
            var accessDeniedException = AccessDeniedIn(model.Error);
            if (accessDeniedException != null)
            {
                return accessDeniedException.Path;
            }

            // Otherwise looks up the last transaction's Name in the client's configuration; the
            // result is null when any link in the chain is missing.
            return Client?.Configuration?.Find(model.Name)?.LocalizedName;
        }
    }
}
