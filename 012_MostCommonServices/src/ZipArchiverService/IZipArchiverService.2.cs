/*
 * Contract that builds a zip archive at outputPath from a files dictionary and an in-memory
 * content dictionary. It takes a password and an Ionic.Zlib compression level, can be cancelled,
 * and returns success.
 */
using Ionic.Zip;
using Ionic.Zlib;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.ZipArchiverService
{
	public interface IZipArchiverService
	{
		Task<bool> CreateZipArchiveAsync(
			Dictionary<string, string> files,
			Dictionary<string, string> inMemoryContent,
			string outputPath,
			string password,
			CompressionLevel compressionLevel = CompressionLevel.BestCompression,
			CancellationToken cancellationToken = default);
	}
}
