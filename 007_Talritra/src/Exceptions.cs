/*
 * Defines the error types for file, download and detection failures, with messages built by
 * TalritraException from resource keys. Most derive from PathException, which keeps the path the
 * error concerns. Single-path errors hand it a key. Errors needing more values (copy, move, URL
 * load, version or realm detection) format the message themselves and use the four-argument
 * constructor. CannotDownloadFile and CancelledByUser derive straight from System.Exception and
 * carry no Path.
 */
using System;

namespace Talritra
{
	/// <summary>
	/// An error about one path; the text is the resource "Talritra.Error.{Name}.Format" with the
	/// path (or the key itself where no resource is loaded).
	/// </summary>
	public abstract class PathException : System.Exception
	{
		public String Path { get; }

		protected PathException(String key, String path, System.Exception innerException)
			: base(TalritraException.Format(key, path), innerException)
		{
			Path = path;
		}

		/// <summary>
		/// The message is used as given. The Boolean only makes this signature differ from the
		/// key-taking constructor, which has the same first three parameter types.
		/// </summary>
		protected PathException(String message, String path, System.Exception innerException, Boolean formatted)
			: base(message, innerException)
		{
			Path = path;
		}
	}

	public class FileNotFound : PathException
	{
		public FileNotFound(String path) : base("Talritra.Error.FileNotFound.Format", path, null) { }
	}

	public class InvalidPath : PathException
	{
		public InvalidPath(String path, System.Exception innerException) : base("Talritra.Error.InvalidPath.Format", path, innerException) { }
	}

	public class AccessDenied : PathException
	{
		public AccessDenied(String path, System.Exception innerException) : base("Talritra.Error.AccessDenied.Format", path, innerException) { }
	}

	public class CannotDeleteFolder : PathException
	{
		public CannotDeleteFolder(String path, System.Exception innerException) : base("Talritra.Error.CannotDeleteFolder.Format", path, innerException) { }
	}

	public class CannotRemovePath : PathException
	{
		public CannotRemovePath(String path, System.Exception innerException) : base("Talritra.Error.CannotRemovePath.Format", path, innerException) { }
	}

	public class CannotSaveFile : PathException
	{
		public CannotSaveFile(String path, System.Exception innerException) : base("Talritra.Error.CannotSaveFile.Format", path, innerException) { }
	}

	public class CannotPatchFile : PathException
	{
		public CannotPatchFile(String path, System.Exception innerException) : base("Talritra.Error.CannotPatchFile.Format", path, innerException) { }
	}

	public class CannotLoadFile : PathException
	{
		public String Url { get; }

		/// <summary>
		/// This form leaves Url null.
		/// </summary>
		public CannotLoadFile(String path, System.Exception innerException) : base("Talritra.Error.CannotLoadFile.Format", path, innerException) { }

		public CannotLoadFile(String url, String path, System.Exception innerException)
			: base(TalritraException.Format("Talritra.Error.CannotLoadUrl.Format", url, path), path, innerException, true)
		{
			Url = url;
		}
	}

	/// <summary>
	/// Not a PathException, so handlers catching PathException do not catch it.
	/// </summary>
	public class CannotDownloadFile : System.Exception
	{
		public String Url { get; }

		public CannotDownloadFile(String url, System.Exception innerException) : base(TalritraException.Format("Talritra.Error.CannotDownloadFile.Format", url), innerException)
		{
			Url = url;
		}
	}

	public class CannotCopyFile : PathException
	{
		public String From { get; }

		/// <summary>
		/// Path is the destination and From the source.
		/// </summary>
		public CannotCopyFile(String from, String path, System.Exception innerException)
			: base(TalritraException.Format("Talritra.Error.CannotCopyFile.Format", from, path), path, innerException, true)
		{
			From = from;
		}
	}

	public class CannotMoveFile : PathException
	{
		public String From { get; }

		public CannotMoveFile(String from, String path, System.Exception innerException)
			: base(TalritraException.Format("Talritra.Error.CannotMoveFile.Format", from, path), path, innerException, true)
		{
			From = from;
		}
	}

	/// <summary>
	/// The key names what could not be read (a value name, or the folders tried).
	/// </summary>
	public class CannotDetectVersion : PathException
	{
		public String Key { get; }

		/// <summary>
		/// Raised without an inner exception. Key tells what could not be read.
		/// </summary>
		public CannotDetectVersion(String path, String key)
			: base(TalritraException.Format("Talritra.Error.CannotDetectVersion.Format", path, key), path, null, true)
		{
			Key = key;
		}
	}

	public class CannotDetectRealm : PathException
	{
		public String Key { get; }

		public CannotDetectRealm(String path, String key)
			: base(TalritraException.Format("Talritra.Error.CannotDetectRealm.Format", path, key), path, null, true)
		{
			Key = key;
		}
	}

	/// <summary>
	/// Uses Message instead of Format, since the text has no arguments.
	/// </summary>
	public class CancelledByUser : System.Exception
	{
		public CancelledByUser() : base(TalritraException.Message("Talritra.Error.CancelledByUser.Message")) { }
	}
}
