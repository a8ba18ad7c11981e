/*
 * Loads the stored configurations on a background worker, publishes them in Data, and reports
 * Loading, Loaded or LoadError on the status model passed to Run. Load refuses to read while the
 * raw cache is locked, which the base Downloader's Execute does during a download. It turns every
 * failure into a logged LoadFailed and a null result, and OnCompleted treats a null result or a
 * cancellation as LoadError.
 */
using Talritra;
using Talritra.Application.Background;
using Most.Configuration;
using System;
using System.ComponentModel;

namespace Most.Background.Configurations
{
    public class Loader : Worker
    {
        public Most.Configuration.Model.Configurations Data;

        protected Model Status;

        public Loader() : base("Configurations.Loader") { }

        public void Run(Model status)
        {
            // Cleared first so callers never read the previous run's configurations while this run
            // is pending or after it fails.
            Data = null;

            Status = status;

            base.Run();
        }

        protected override void OnWork(object sender, DoWorkEventArgs e)
        {
            Status.State = Model.States.Loading;
            using (new Talritra.AppLogger.Buffered())
            {
                e.Result = Load();
                e.Cancel = IsCancelled;
            }
        }
        protected override void OnCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Reading e.Result throws when the run was cancelled or faulted, and the catch
                // then logs and reports LoadError. The as-cast yields null for any other type,
                // which also maps to LoadError.
                Data = e.Result as Most.Configuration.Model.Configurations;
                Status.State = ((e.Cancelled == false) && (Data != null) ? Model.States.Loaded : Model.States.LoadError);
            }
            catch (Exception exception)
            {
                Logger.Log(new ApplyFailed(Most.Web.Host.Cache.Url, exception));
                Status.State = Model.States.LoadError;
            }
        }

        private Most.Configuration.Model.Configurations Load()
        {
            Most.Configuration.Model.Configurations result = null;
            try
            {
                if (Most.Configuration.Storage.Raw.Storage.Cache.Locker.IsLocked)
                {
                    throw new CacheIsLocked();
                }

                result = Most.Configuration.Storage.Configurations.Deserialize();
            }
            catch (Exception e)
            {
                Logger.Log(new LoadFailed(e));
                result = null;
            }

            return result;
        }
    }
}
