/*
 * Base background worker for runs that execute engine transactions against the shared progress
 * Model. Run stores the model and starts the worker, and OnAfterWork drops it again, so Model is
 * valid only between those two points. Execute resets the progress totals and optionally takes the
 * raw cache lock. It runs every Load transaction concurrently through BulkDownloadAsync, then runs
 * the remaining transactions one by one while feeding their progress into Model, and releases the
 * lock in finally. CheckCancel honours both the model's IsCancelled flag and the worker's own
 * cancellation.
 */
using Talritra;
using Talritra.Application;
using Talritra.Application.Background;
using Talritra.Application.Interfaces;
using Most.Configuration;
using Most.Engine.Model;
using Most.Modification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Most.Background
{
    public abstract class Downloader : Worker
    {
        public Downloader(string name) : base(name)
        {
        }
        protected Model Model { get; set; }

        public virtual void Run(Model model)
        {
            Model = model;

            base.Run();
        }
        protected void Execute(Engine.Model.Transactions transactions, bool lockStorageRequired = true)
        {
            bool locked = false;
            try
            {
                // Totals are set before any transaction runs, so the Processed clamp in Progress
                // uses this run's totals.
                Model.Reset(transactions.Size, transactions.DownloadSize);

                // The assignment inside the condition records whether this call took the lock, so
                // finally unlocks only a lock it owns. With lockStorageRequired false, locked
                // stays false and nothing is unlocked.
                if (lockStorageRequired && !(locked = Most.Configuration.Storage.Raw.Storage.Cache.Locker.Lock()))
                {
                    throw new CannotLockCache();
                }

                // Reading Result blocks the worker thread until every Load transaction has
                // finished. A faulted download surfaces here as an AggregateException, before any
                // sequential transaction runs.
                foreach (Most.Engine.Model.Transaction transaction in BulkDownloadAsync(transactions).Result)
                {
                    try
                    {
                        CheckCancel();

                        Model.Name = transaction.ModificationName;
                        Model.Path = transaction.Path;
                        // Attached per transaction and removed in finally, so a throwing or
                        // cancelled transaction leaves no handler behind.
                        transaction.ProgressChanged += OnTransactionProgressChanged;

                        transaction.Execute().Wait();

                        // Setting Processed also resets Processing to zero inside Progress.
                        Model.Common.Processed += transaction.Size;
                        Model.Download.Processed += transaction.DownloadSize;
                    }
                    finally
                    {
                        transaction.ProgressChanged -= OnTransactionProgressChanged;
                    }
                }
            }
            finally
            {
                // An exception thrown from this finally replaces any exception already propagating
                // from the loop.
                if (locked && !Most.Configuration.Storage.Raw.Storage.Cache.Locker.Unlock())
                {
                    throw new CannotUnlockCache();
                }
            }
        }
        private async Task<IEnumerable<Most.Engine.Model.Transaction>> BulkDownloadAsync(Engine.Model.Transactions transactions)
        {
            // Deferred query, so it is enumerated again by Except at the end.
            var loadTransactions = transactions.Where((transaction) => transaction is Load);

            // Local counters are summed with Interlocked because continuations run concurrently,
            // and they are added to Model once after all downloads finish.
            long processed = 0;
            long downloaded = 0;
            var tasks = new List<Task>();
            // At most twice the processor count run at once. The continuation releases the slot
            // whether the download succeeded or faulted, then passes a fault on.
            using (var semaphore = new SemaphoreSlim(Environment.ProcessorCount * 2))
            {
                foreach (Most.Engine.Model.Transaction transaction in loadTransactions)
                {
                    await semaphore.WaitAsync(Cancellation.Token)
                                   .ConfigureAwait(false);
                    
                    transaction.ProgressChanged += OnTransactionBulkProgressChanged;
                    tasks.Add(transaction.Execute()
                                         .ContinueWith((t) =>
                    {
                        // Name and Path show the transaction that completed most recently, not one
                        // still running.
                        Model.Name = transaction.ModificationName;
                        Model.Path = transaction.Path;
                        transaction.ProgressChanged -= OnTransactionBulkProgressChanged;
                        Interlocked.Add(ref processed, transaction.Size);
                        Interlocked.Add(ref downloaded, transaction.DownloadSize);
                        semaphore.Release();
                        // A failed download fails the whole bulk download.
                        t.GetAwaiter().GetResult();
                    }));
                }
                await Task.WhenAll(tasks)
                          .ConfigureAwait(false);
            }
            // Not reached if any download faulted, because WhenAll then throws.
            Model.Common.Processed += processed;
            Model.Download.Processed += downloaded;

            // Example: five transactions of which three are Load return the other two, in their
            // original order.
            return transactions.Except(loadTransactions);
        }
        protected override void OnAfterWork(object sender, RunWorkerCompletedEventArgs e)
        {
            base.OnAfterWork(sender, e);

            Model = null;
        }
        private void OnTransactionBulkProgressChanged(long bytesProcessed, long bytesDownloaded, long totalBytes)
        {
            // Adds rather than assigns, so several concurrent transactions accumulate into one
            // running figure until Processed is next set and clears it.
            Model.Common.Processing += bytesProcessed;
            Model.Download.Processing += bytesDownloaded;
        }
        private void OnTransactionProgressChanged(long bytesProcessed, long bytesDownloaded, long totalBytes)
        {
            // Assigns instead of adding, and caps each value at the transaction's total. Example:
            // 120 processed of a total of 100 shows 100.
            Model.Common.Processing = (bytesProcessed < totalBytes ? bytesProcessed : totalBytes);
            Model.Download.Processing = (bytesDownloaded < totalBytes ? bytesDownloaded : totalBytes);
        }
        protected override void CheckCancel()
        {
            if (Model.IsCancelled ||
                IsCancelled)
            {
                throw new CancelledByUser();
            }
        }
    }
}
