namespace Most.Common.Services.ReportServices
{
	/// <summary>
	/// What one collector hands to the report: text written as FileName, a list of files copied as
	/// they are, or both (the text then describes the files).
	/// </summary>
	public class LogCollectionResult
	{
		public string FileName { get; private set; }
		public string Content { get; private set; }
		/// <summary>
		/// Folder inside the archive; empty for the archive's root.
		/// </summary>
		public string SubDirectory { get; set; } = string.Empty;
		public string[] FilePaths { get; private set; } = new string[0];
		public long[] FileSizes { get; private set; } = new long[0];

		public bool HasContent => !string.IsNullOrEmpty(Content);

		public static LogCollectionResult FromContent(string content, string fileName)
		{
			return new LogCollectionResult { Content = content, FileName = fileName };
		}

		public static LogCollectionResult FromFiles(string fileName, string[] filePaths, long[] fileSizes)
		{
			return new LogCollectionResult { FileName = fileName, FilePaths = filePaths ?? new string[0], FileSizes = fileSizes ?? new long[0] };
		}

		/// <summary>
		/// Replaces the text written as FileName.
		/// </summary>
		public void UpdateContent(string content)
		{
			Content = content;
		}
	}
}
