using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Talritra.Factory
{
    public static class Video
    {
        /// <summary>
        /// Downloads the video into the folder under its file name from the url (a partial file is
        /// resumed, a complete one kept) and returns the local path.
        /// </summary>
        public static async Task<string> GetVideoAsync(string url, string folder, IProgress<double> status, CancellationToken token)
        {
            Uri uri = new Uri(url);
            string path = System.IO.Path.Combine(folder, System.IO.Path.GetFileName(uri.LocalPath));

            Directory.CreateDirectory(folder);
            await Http.DownloadAndSaveFileAsync(uri, path, status, token).ConfigureAwait(false);

            return path;
        }
    }
}
