/*
 * Creates the modifications view and its handlers, and works out whether the installed
 * modifications match the selected ones. State collects install metrics against the cache folder
 * for the client's version. When the client has transactions, CheckMetrics first fills in the
 * files expected in the mods folder from the enabled packages, then runs a second metrics pass
 * with mod-file checking turned off. The final metrics are returned through the out parameter and
 * reduced to Ready or Changed.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Talritra.Extensions;

using Most.Configuration.Storage.Raw;

using Most.Game.Model;
using Most.Game.Model.Raw;

using Most.Background.Modifications;

using Most.UI.Handlers.Modifications;
using Most.UI.View;

namespace Most.UI.Factories
{
	using Model = Most.Modification.Install.Model;
	using Factory = Most.Modification.Install.Factory;


	public static class ModificationsFactory
	{
      /// <summary>
      /// Used as the metrics for read-only or missing models instead of collecting them; every such
      /// call gets this same instance.
      /// </summary>
      static readonly Model Default = new Model();

      public static ModificationsView View(MediaPlayer model)
      {
        var view = new ModificationsView(model);
        GroupsFactory.Build(view.Groups);
        ModificationsStatusFactory.Build(view.Status);
        return view;
      }

      public static ModificationsHandlers Handler()
      {
         // Reads the shared modifications view, so it must exist before Handler runs.
         // StateProcessor, Install and StateMaker all act on that same view.
         View.ModificationsView view = Context.MainView.Modifications;
         return new ModificationsHandlers
         {
            Selector = new Selector(),
            StateProcessor = new StateProcessor
            {
               View = view,
               Configurations = Context.MainView.Configurations
            },
            Install = new Install { View = view },
            StateMaker = new StateMaker { View = view }
         };
      }

      public static States State(Engine.Model.Modifications model, HashSet<string> names, HashCodeRules hashCodeRules, out Model metrics)
      {
        // The cache path is the storage cache folder combined with the client's version. A null
        // model passes a null version to Combine.
        return CheckMetrics(model, names, Most.Configuration.Storage.Raw.Storage.Cache.Combine(model?.Client.Version), hashCodeRules, out metrics);
      }

      static States CheckMetrics(Engine.Model.Modifications model, HashSet<string> names, string cachePath, HashCodeRules hashCodeRules, out Model metrics)
      {
        // A null model counts as read-only, so it gets the Default metrics and no collection work.
        bool isReadOnly = model?.IsReadOnly ?? true;

        Model metricsCollected = isReadOnly ? Default : Factory.State(model?.Selected, model?.Actual, hashCodeRules, names, cachePath);
        metrics = metricsCollected;

        // Without client transactions, the first pass's metrics are final. This also catches a
        // null model, so model is non-null from here on.
        if (model?.Client?.Transactions == null)
          return GetStatesFromMetrics(metricsCollected);

        // The expected mod-folder files are derived only when missing or empty, and are written
        // back into the model, so a filled list is kept on later calls.
        if (model.Actual.Files.ModsExpected == null
          || model.Actual.Files.ModsExpected.IsEmpty)
        {
          var modNames = GetPossiblePackagesInModsFolder(model);
          model.Actual.Files.ModsExpected = GetExpectedFilesFromModFolder(model.Actual?.Files?.ModsActual, modNames);
        }

        Model metricsInModsFolder = isReadOnly ? Default : Factory.State(model?.Selected, model?.Actual, hashCodeRules, names, cachePath, isCheckModFiles: false);
        // The second pass runs with isCheckModFiles false. If the first pass says Unknown but the
        // second does not, the second pass's state is used.
        if (metricsCollected.State == Model.States.Unknown && metricsInModsFolder.State != Model.States.Unknown)
        {
          metricsCollected.State = metricsInModsFolder.State;
        }

        metrics = metricsCollected;
        return GetStatesFromMetrics(metricsCollected);
      }

      /// <summary>
      /// Unknown maps to Ready. Every other metrics state maps to Changed.
      /// </summary>
      static States GetStatesFromMetrics(Model metrics)
      {
        if (metrics.State == Model.States.Unknown)
          return States.Ready;

        return States.Changed;
      }

      public static IEnumerable<string> GetPossiblePackagesInModsFolder(Engine.Model.Modifications model)
      {
        // Takes every package of each enabled modification and maps its transaction index to a
        // path. The path is null when the client has no transactions.
        IEnumerable<string> paths = from modification in model.Actual.Where(x => x.Enabled)
                                    from package in modification.Package
                                    let transition = package.Transaction
                                    select model.Client?.Transactions?.PathFromIndex(transition);

        // Keeps only paths whose destination is the versioned mods folder, strips directory and
        // extension, and drops duplicates. Example: two enabled mods that both reference
        // "mods/core.pkg" yield the single name "core". The query is lazy, so it runs again each
        // time the result is enumerated.
        IEnumerable<string> onlyModspacksPaths = paths.Where(path => model.Client.Transactions.DestinationOf(path) == Modification.Model.TransactionDestination.mods_version_folder)
                                                             .Select(path => Path.GetFileNameWithoutExtension(path))
                                                             .Distinct();
        return onlyModspacksPaths;
      }

      private static Files GetExpectedFilesFromModFolder(Files actualFiles, IEnumerable<string> possibleFileNamesInModsFolder)
      {
        var result = new Files();
        // With no candidate names, an empty Files is returned.
        if (possibleFileNamesInModsFolder == null || !possibleFileNamesInModsFolder.Any())
          return result;

        foreach (var possibleFileName in possibleFileNamesInModsFolder)
        {
          if (!Path.HasExtension(possibleFileName))
          {
            // A name without an extension stands for a folder. It matches keys whose first '/'
            // comes right after the name. Example: for "core", the keys "core/a.xml" and
            // "core/x/b.xml" match, but "coreextra/c.xml" does not, because its first '/' is at
            // index 9, not 4.
            actualFiles.Where(actualFile => actualFile.Key.StartsWith(possibleFileName) && actualFile.Key.IndexOf(Path.AltDirectorySeparatorChar) == possibleFileName.Length)
                    .ForEach(pair => result.Add(pair.Key, pair.Value));
          }
          else if (actualFiles.TryGetValue(possibleFileName, out long hash))
          {
            result.Add(possibleFileName, hash);
          }
          else
          {
            // A name with an extension but no matching key is still listed as expected, with hash
            // 0.
            result.Add(possibleFileName, 0);
          }
        }

        return result;
      }
	}

}
