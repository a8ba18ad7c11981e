/*
 * Fetches the raw configurations descriptor stored at '.Configurations' under the current cache
 * address. It can parse it straight into memory from a WebClient or save it as a file in the local
 * cache. Both paths build the URL from Host.Cache.Url, so Host must be initialized and loaded
 * first, and each failure surfaces as CannotDownloadFile carrying the URL.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Talritra;

namespace Most.Web
{
    public static class Configurations
    {
        public static string Url => Host.Combine(".Configurations");

        public static Configuration.Model.Raw.Configurations Load(WebClient host)
        {
            var url = Host.Combine(".Configurations");
            byte[] data = null;
            try
            {
                data = host.DownloadData(url);
                Configuration.Model.Raw.Configurations configurations = null;
                using (Stream stream = new MemoryStream(data))
                {
                    configurations = (Configuration.Model.Raw.Configurations)Configuration.Storage.Raw.Configurations.Serializer.Deserialize(stream);
                }

                return configurations;
            }
            catch (Exception exception)
            {
                // data is still null when DownloadData itself threw; a parse failure instead logs
                // the received bytes decoded with the client's encoding.
                Logger.Log(data, host.Encoding);
                throw new CannotDownloadFile(url, exception);
            }
        }

        public static async Task DownloadAsync(CancellationToken token)
        {
            var url = Url;
            try
            {
                // The cached copy is removed before the directory is prepared and the download
                // written, and the file is hidden only after the download completes.
                Configuration.Storage.Raw.Storage.Cache.File.Remove(".Configurations");
                var path = Configuration.Storage.Raw.Storage.Cache.File.CreateDirectory(".Configurations");
                Logger.Log($"Load '{url}'");
                await Talritra.Factory.Http.DownloadFileTransactionAsync(url, path, default, token);
                Configuration.Storage.Raw.Storage.Cache.File.Hide(".Configurations");
            }
            catch (Exception exception)
            {
                throw new CannotDownloadFile(url, exception);
            }
        }
    }
}
