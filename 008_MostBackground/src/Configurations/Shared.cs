/*
 * Uploads locally recorded shared configuration transactions on a background worker and reports
 * the outcome to the configurations status Model. Run stores the status, clears the progress model
 * and starts the base downloader. OnWork sets Sharing and stores the boolean from Check, and
 * OnCompleted maps that boolean to a final state. Check deserializes the "Shared" transaction list
 * and drops technical files. It builds and executes transactions only when something remains.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Talritra;

using Most.Configuration;

namespace Most.Background.Configurations
{
  public class Shared : Background.Downloader
  {
    protected Model Status;
    public Shared()
      : base("Configurations.Shared")
    {
    }
    public void Run(Model status, Background.Model model)
    {
      this.Status = status;

      model.Clear();

      this.Run(model);
    }

    protected override void OnWork(Object sender, DoWorkEventArgs e)
    {
      this.Status.State = Background.Configurations.Model.States.Sharing;

      using (var buffered = new Talritra.AppLogger.Buffered())
      {
        e.Result = this.Check();
        e.Cancel = base.IsCancelled;
      }
    }
    /// <summary>
    /// Succeeds without uploading anything when the filtered list is null or empty, or when
    /// generation yields no transactions. IsProlonged is set only when there is work to execute or
    /// when the upload fails. Any exception becomes a logged SharedFailed in Model.Error and makes
    /// the result false.
    /// </summary>
    private Boolean Check()
    {
      Boolean isUploaded = false;

      try
      {
        this.CheckCancel();

        Configuration.Model.Raw.Transactions rawTransactions = Configuration.Storage.Raw.Transactions.Deserialize("Shared");
        rawTransactions = RemoveTechnicalFiles(rawTransactions);

        if (rawTransactions != null && rawTransactions.Count > 0)
        {
          Engine.Model.Transactions transactions = Most.Engine.Factory.Model.Shared.Transactions.Generate(rawTransactions, base.Cancellation.Token);

          this.CheckCancel();

          if (transactions.Count > 0)
          {
            this.Model.IsProlonged = true;

            this.Execute(transactions, true);
          }
        }

        isUploaded = true;
      }
      catch (Exception any)
      {
        this.Model.Error = new SharedFailed(any);
        Logger.Log(this.Model.Error);

        this.Model.IsProlonged = true;

        isUploaded = false;
      }
      return isUploaded;
    }
    protected override void OnCompleted(Object sender, RunWorkerCompletedEventArgs e)
    {
      this.Status.State = this.State(e);
    }
    /// <summary>
    /// Cancellation counts as ShareError here, and an internet error is checked before the boolean
    /// result.
    /// </summary>
    protected Model.States State(RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        return Background.Configurations.Model.States.ShareError;
      }

      if (this.Model.IsInternetError)
      {
        return Background.Configurations.Model.States.InternetError;
      }

      if (!base.IsSuccess(e.Result))
      {
        return Background.Configurations.Model.States.ShareError;
      }

      return Background.Configurations.Model.States.Shared;
    }
    /// <summary>
    /// Builds a new list that copies Version and From and keeps only transactions whose Path is not
    /// in the cache's technical file set. Null input returns null. For example, three entries with
    /// one technical path give a list of two.
    /// </summary>
    private Configuration.Model.Raw.Transactions RemoveTechnicalFiles(Configuration.Model.Raw.Transactions rawTransactions)
    {
      Configuration.Model.Raw.Transactions transactions = null;

      if (rawTransactions != null)
      {
        HashSet<String> technicalFiles = Configuration.Storage.Raw.Storage.Cache.File.TechnicalFiles;
        transactions = new Configuration.Model.Raw.Transactions()
        {
          Version = rawTransactions.Version,
          From = rawTransactions.From
        };

        foreach (var transaction in rawTransactions)
        {
          if (!technicalFiles.Contains(transaction.Path))
          {
            transactions.Add(transaction);
          }
        }
      }
      return transactions;
    }
  }
}
