/*
 * Downloads the configuration set and then the files it lists on a background worker, reporting
 * the outcome through a configuration status model. Run stores the status object before starting
 * the base worker, so OnWork and OnCompleted can write states to it, while the shared progress
 * Model comes from the base class. Download clears the raw cache, fetches and deserializes the
 * configurations, downloads their transactions, builds a transaction model and executes it through
 * the base Execute. Any exception on that path becomes a logged DownloadFailed error and a false
 * result, which State maps to an error state.
 */
using Talritra;
using Talritra.Application;
using Most.Configuration;
using Most.Web;
using System;
using System.ComponentModel;

namespace Most.Background.Configurations
{
    public class Downloader : Most.Background.Downloader
    {
        protected Model Status;

        public Downloader() : base("Configurations.Downloader") { }

        public void Run(Model status, Background.Model model)
        {
            // Must be set before Run(model) starts the worker, because OnWork and OnCompleted both
            // dereference Status.
            Status = status;

            Run(model);
        }

        protected override void OnWork(object sender, DoWorkEventArgs e)
        {
            // Clears the previous run's error so State does not report a stale internet or
            // download failure for this run.
            Model.Error = null;

            Status.State = Most.Background.Configurations.Model.States.Downloading;
            using (new Talritra.AppLogger.Buffered())
            {
                e.Result = Download();
                e.Cancel = IsCancelled;
            }
        }
        protected override void OnCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Status.State = State(e);
        }

        private bool Download()
        {
            bool result = false;

            try
            {
                Logger.Log("[Download configuration]");

                // Each CheckCancel between steps throws CancelledByUser, which the catch below
                // turns into a DownloadFailed error and a false result.
                CheckCancel();

                Most.Configuration.Storage.Raw.Storage.Cache.Clear();

                CheckCancel();

                Model.IsProlonged = true;

                Web.Configurations.DownloadAsync(Cancellation.Token).Wait();

                var configurations = Most.Configuration.Storage.Raw.Configurations.Deserialize();

                CheckCancel();

                var transactions = Web.Transactions.DownloadAsync(configurations, Cancellation.Token).Result;

                CheckCancel();

                var transactionModel = Most.Engine.Factory.Model.Download.Transactions.Generate(transactions, Cancellation.Token);

                Execute(transactionModel);

                result = true;
            }
            catch (Exception e)
            {
                Model.Error = new DownloadFailed(Host.Cache.Url, e);
                Logger.Log(Model.Error);
                Model.IsProlonged = true;
                result = false;
            }

            return result;
        }

        protected Model.States State(RunWorkerCompletedEventArgs e)
        {
            // A cancelled run is reported as a download error; there is no separate cancelled
            // state here.
            if (e.Cancelled)
            {
                return Most.Background.Configurations.Model.States.DownloadError;
            }

            // Checked before the result, so a failed download whose error is a connection
            // exception reports InternetError instead of DownloadError.
            if (Model.IsInternetError)
            {
                return Most.Background.Configurations.Model.States.InternetError;
            }

            if (!IsSuccess(e.Result))
            {
                return Most.Background.Configurations.Model.States.DownloadError;
            }

            return Most.Background.Configurations.Model.States.Downloaded;
        }
    }
}
