/*
 * Keeps one sibling snapshot of a directory at its path plus ".backup", so a caller can take a
 * snapshot and later either roll back to it or drop it. Backup moves the live folder aside and
 * recreates it empty, Restore moves the snapshot back over it, and Apply deletes the snapshot.
 * Null or empty paths make these methods do nothing, and their failures are rethrown as
 * AccessDenied carrying the path.
 */
using System;
using System.IO;

namespace Talritra.Storage
{
	public static class Backups
	{
		public const string Extension = ".backup";
		/// <summary>
		/// Maps "data" to "data.backup"; a null path gives null.
		/// </summary>
		private static string FullPath(string path)
		{
			bool num = path == null;
			string result = default(string);
			if (!num)
			{
				result = path + ".backup";
			}
			return result;
		}
		public static void Backup(string path)
		{
			try
			{
				bool flag = string.IsNullOrEmpty(path);
				bool flag2 = !flag;
				if (flag2)
				{
					string text = Backups.FullPath(path);
					bool flag3 = Directory.Exists(text);
					// A stale snapshot is removed first because Directory.Move fails when the
					// target already exists.
					if (flag3)
					{
						Backups.MakeDirectoryWritable(text);
						Directory.Delete(text, true);
					}
					bool flag4 = Directory.Exists(path);
					if (flag4)
					{
						Backups.MakeDirectoryWritable(path);
						Directory.Move(path, text);
					}
					// Runs whether or not the folder existed, so the caller always gets an empty
					// live folder.
					Directory.CreateDirectory(path);
				}
			}
			catch (Exception innerException)
			{
				throw new AccessDenied(path, innerException);
			}
		}
		public static void Restore(string path)
		{
			try
			{
				bool flag = string.IsNullOrEmpty(path);
				bool flag2 = !flag;
				if (flag2)
				{
					string text = Backups.FullPath(path);
					// With no snapshot there is nothing to roll back to, so the live folder is
					// only ensured to exist.
					bool flag3 = Directory.Exists(text);
					if (flag3)
					{
						bool flag4 = Directory.Exists(path);
						if (flag4)
						{
							Backups.MakeDirectoryWritable(path);
							Directory.Delete(path, true);
						}
						Backups.MakeDirectoryWritable(text);
						Directory.Move(text, path);
					}
					else
					{
						Directory.CreateDirectory(path);
					}
				}
			}
			catch (Exception innerException)
			{
				throw new AccessDenied(path, innerException);
			}
		}
		/// <summary>
		/// Commits the current contents by discarding the snapshot; the live folder is left
		/// untouched.
		/// </summary>
		public static void Apply(string path)
		{
			try
			{
				bool flag = string.IsNullOrEmpty(path);
				bool flag2 = !flag;
				if (flag2)
				{
					string text = Backups.FullPath(path);
					bool flag3 = Directory.Exists(text);
					if (flag3)
					{
						Backups.MakeDirectoryWritable(text);
						Directory.Delete(text, true);
					}
				}
			}
			catch (Exception innerException)
			{
				throw new AccessDenied(path, innerException);
			}
		}
		/// <summary>
		/// Deletes the folder's contents but keeps the folder itself.
		/// </summary>
		public static void ClearFolderIfExists(string path)
		{
			try
			{
				bool flag = string.IsNullOrEmpty(path);
				bool flag2 = !flag;
				if (flag2)
				{
					bool flag3 = Directory.Exists(path);
					if (flag3)
					{
						Backups.MakeDirectoryWritable(path);
						DirectoryInfo directoryInfo = new DirectoryInfo(path);
						foreach (FileInfo fileInfo in directoryInfo.EnumerateFiles())
						{
							fileInfo.Delete();
						}
						foreach (DirectoryInfo directoryInfo2 in directoryInfo.EnumerateDirectories())
						{
							Backups.MakeDirectoryWritable(directoryInfo2.FullName);
							directoryInfo2.Delete(true);
						}
					}
				}
			}
			catch (Exception innerException)
			{
				throw new AccessDenied(path, innerException);
			}
		}
		/// <summary>
		/// Resets attributes such as ReadOnly on the folder and everything below it so recursive
		/// deletes and moves are not blocked; failures here propagate unwrapped.
		/// </summary>
		public static void MakeDirectoryWritable(string path)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			directoryInfo.Attributes = FileAttributes.Normal;
			foreach (FileSystemInfo fileSystemInfo in directoryInfo.GetFileSystemInfos("*", SearchOption.AllDirectories))
			{
				fileSystemInfo.Attributes = FileAttributes.Normal;
			}
		}
	}
}
