/*
 * Builds the full install plan for a client. Enabled selected modifications are keyed by name, and
 * the configuration's item tree is walked depth first. Every item whose name is enabled
 * contributes its package and patch transactions. The matching addition comes after them, and
 * SortItems reorders the whole list at the end.
 */
using Talritra;
using static Talritra.AppLogger;
using Talritra.Factory;
using Most.Configuration.Model;
using Most.Engine.Model;
using Most.Modification.Model;
using Most.Web;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Most.Engine.Factory.Model.Install
{
  public static class Transactions
  {
    static public Engine.Model.Transactions Generate(Engine.Model.Client client, CancellationToken cancellationToken)
    {
      // Both the remote url and the cache path are scoped to the client version.
      var url = Host.Combine(client.Version);
      var cachePath = Configuration.Storage.Raw.Storage.Cache.Combine(client.Version);
      var clientPath = client.Extensions.Path;
      var resModsPath = client.Extensions.PathResMods;
      var modsPath = client.Extensions.PathMods;
      var transactions = new Engine.Model.Transactions();
      if (client?.Configuration != null)
      {
        if (client.Modifications?.Selected != null)
        {
          // Disabled modifications are dropped here, so they produce nothing below. Two enabled
          // modifications with the same name make ToDictionary throw.
          var modifications = client.Modifications.Selected
          .Where(x => x.Enabled)
          .ToDictionary(x => x.Name, x => x);
          Log(modifications);
          foreach (var item in client.Configuration.Items)
          {
            Generate(url, cachePath, clientPath, modsPath, resModsPath, item, modifications, transactions, cancellationToken);
          }
          // The res mods folder is passed as the additions' client path, so each item.To is
          // resolved under res mods.
          Transaction.Additions.Generate(url, cachePath, resModsPath, client?.Configuration?.Additions, modifications, transactions, cancellationToken);
        }
      }
      transactions = transactions.SortItems();
      return transactions;
    }

    static void Generate(string url, string cachePath, string clientPath, string modsPath, string resModsPath, Configuration.Model.Item item, Dictionary<string, Modification.Model.Modification> modifications, Engine.Model.Transactions transactions, CancellationToken cancellationToken)
    {
      if (modifications.TryGetValue(item.Name, out Modification.Model.Modification modification))
      {
        Transaction.Package.Generate(url, cachePath, modsPath, resModsPath, item.Name, modification.Package, transactions, cancellationToken);
        // The patch receives the res mods folder as its mods path.
        Transaction.Patch.Generate(url, cachePath, clientPath, resModsPath, item.Name, modification.Patch, transactions, cancellationToken);
      }
      // Children are visited whether or not their parent item is enabled.
      foreach (var item2 in item.Items)
      {
        Generate(url, cachePath, clientPath, modsPath, resModsPath, item2, modifications, transactions, cancellationToken);
      }
    }

    static void Log(Dictionary<string, Modification.Model.Modification> modifications)
    {
      // Names are logged in sorted order inside one Buffered scope.
      using (new Buffered())
      {
        Logger.Log("Install mods:");
        foreach (var name in from x in modifications.Keys
                             orderby x
                             select x)
        {
          Logger.Log(name);
        }
      }
    }
  }
}
