/*
 * Obtains the raw transactions file for each configuration version, stored at
 * '<version>/.Transactions' under the cache address. The Load overloads read it from a WebClient
 * straight into memory. DownloadAsync first writes each file into the local cache, then
 * deserializes it from storage by version. Both list methods process versions in the order the
 * configurations enumerate them and stop at the first failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Talritra;

namespace Most.Web
{
    public static class Transactions
    {
        public static Configuration.Model.Raw.Transactions Load(WebClient host, string version)
        {
            // E.g. version '1.2' gives Cache.Url combined with '1.2' and '.Transactions'.
            var url = Host.Combine(version, ".Transactions");
            try
            {
                var data = host.DownloadData(url);
                Configuration.Model.Raw.Transactions transactions = null;
                using (Stream stream = new MemoryStream(data))
                {
                    transactions = Configuration.Storage.Raw.Transactions.Deserialize(stream);
                }

                return transactions;
            }
            catch (Exception exception)
            {
                // Download and parse errors are rethrown as CannotDownloadFile with the URL;
                // unlike the configurations loader, the received bytes are not logged.
                throw new CannotDownloadFile(url, exception);
            }
        }

        public static List<Configuration.Model.Raw.Transactions> Load(WebClient host, Configuration.Model.Raw.Configurations configurations)
        {
            var transactionsList = new List<Configuration.Model.Raw.Transactions>();
            foreach (var configuration in configurations)
            {
                var transactions = Load(host, configuration.Version);
                // A null result aborts the whole list with TransactionsBroken for that version.
                if (transactions == null) throw new Most.Configuration.TransactionsBroken(configuration.Version);

                transactionsList.Add(transactions);
            }

            return transactionsList;
        }
        public static async Task<List<Configuration.Model.Raw.Transactions>> DownloadAsync(Configuration.Model.Raw.Configurations configurations, CancellationToken token)
        {
            var transactionsList = new List<Configuration.Model.Raw.Transactions>();
            foreach (var configuration in configurations)
            {
                // The download must finish before Deserialize, which is given only the version and
                // reads the cached file for it.
                await DownloadAsync(configuration.Version, token);
                var transactions = Configuration.Storage.Raw.Transactions.Deserialize(configuration.Version);
                if (transactions == null) throw new Most.Configuration.TransactionsBroken(configuration.Version);

                transactionsList.Add(transactions);
            }

            return transactionsList;
        }

        private static async Task DownloadAsync(string version, CancellationToken token)
        {
            var url = Host.Combine(version, ".Transactions");
            try
            {
                var relativePath = Talritra.Factory.Path.Combine(version, ".Transactions");
                // Same sequence as the configurations download: clear the cached copy, prepare the
                // directory, download, then hide the file once it is complete.
                Configuration.Storage.Raw.Storage.Cache.File.Remove(relativePath);
                var path = Configuration.Storage.Raw.Storage.Cache.File.CreateDirectory(relativePath);
                Logger.Log($"Load '{url}'");
                await Talritra.Factory.Http.DownloadFileTransactionAsync(url, path, default, token);
                Configuration.Storage.Raw.Storage.Cache.File.Hide(relativePath);
            }
            catch (Exception exception)
            {
                throw new CannotDownloadFile(url, exception);
            }
        }
    }
}
