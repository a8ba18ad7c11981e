/*
 * Base class for named background jobs that run on a BackgroundWorker. A CancellationTokenSource
 * serves as both the running flag and the cancel switch. Run creates a source only when none
 * exists and starts the worker, then OnWork, OnCompleted and OnAfterWork run in that order, and
 * OnAfterWork clears the source so Run can start again. Cancel trips the token, whose callback
 * asks the worker to stop, and application exit cancels and disposes the worker.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace Talritra.Application.Background
{
    public abstract class Worker
    {
        public string Name;
        protected BackgroundWorker Instance;
        private CancellationTokenSource cancellation;

        protected CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();

        // Abstract methods
        protected abstract void OnWork(object sender, DoWorkEventArgs e);
        protected abstract void OnCompleted(object sender, RunWorkerCompletedEventArgs e);

        // Methods
        public Worker(string name)
        {
            Name = name;

            Instance = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };
            Instance.DoWork += OnWork;
            Instance.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnCompleted);
            // Added after OnCompleted so the derived handler still sees the source before
            // OnAfterWork clears it.
            Instance.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnAfterWork);

            _currentApp.Exit += OnApplicationExit;
        }

        protected CancellationTokenSource Cancellation
        {
            get
            {
                return cancellation;
            }
            set
            {
                // Replacing the source disposes the old one and hooks CancelAsync to the new
                // token; setting null disposes and registers nothing, since Register returns on a
                // null source.
                lock (this)
                {
                    if (cancellation != null)
                    {
                        cancellation.Dispose();
                    }
                    cancellation = value;
                    Register(() =>
                    {
                        Instance.CancelAsync();
                    });
                }
            }
        }

        protected void Register(Action callback)
        {
            lock (this)
            {
                var token = cancellation;
                if (token == null) return;
                token.Token.Register(callback);
            }
        }
        protected virtual void CheckCancel()
        {
            if (IsCancelled) throw new CancelledByUser();
        }

        /// <summary>
        /// True whenever no source exists, so outside a run this reads as cancelled.
        /// </summary>
        public bool IsCancelled => cancellation?.IsCancellationRequested ?? true;

        public void Cancel()
        {
            lock (this)
            {
                var token = cancellation;
                if (token == null)
                    return;
                token.Cancel();
            }
        }

        protected void Run()
        {
            // A non-null source means a run is in progress, so a call while running is ignored;
            // after exit Instance is null and nothing starts.
            if (Instance != null && Cancellation == null)
            {
                Logger.Log($"[{Name}] Start");
                Cancellation = new CancellationTokenSource();
                Instance.RunWorkerAsync();
            }
        }

        protected virtual void OnAfterWork(object sender, RunWorkerCompletedEventArgs e)
        {
            Cancellation = null;
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            Cancel();
            if (Instance != null)
            {
                Instance.Dispose();
                Instance = null;
            }
            Logger.Log($"[{Name}] Stop");
        }

        /// <summary>
        /// Only a boxed true yields true; null or a non-bool result gives false.
        /// </summary>
        protected bool IsSuccess(object value) => (value as bool?) ?? false;
    }
}
