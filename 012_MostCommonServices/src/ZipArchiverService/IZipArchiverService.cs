using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.ZipArchiverService
{
    /// <summary>
    /// Archives files from disk and text from memory into one zip file, with optional password
    /// protection.
    /// </summary>
    public interface IZipArchiverService
    {
        /// <summary>
        /// For files, keys are source paths and values are entry names. For inMemoryContent, keys
        /// are entry names and values are text. Either dictionary may be null or empty, but not
        /// both.
        /// </summary>
        Task<bool> CreateZipArchiveAsync(
            Dictionary<string, string> files,
            Dictionary<string, string> inMemoryContent,
            string outputPath,
            string password,
            Ionic.Zlib.CompressionLevel compressionLevel = Ionic.Zlib.CompressionLevel.BestCompression,
            CancellationToken cancellationToken = default);
    }
}
