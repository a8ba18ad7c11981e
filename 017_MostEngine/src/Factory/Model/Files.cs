/*
 * Builds a flat list of every file under a subfolder of the configuration cache, walking
 * subdirectories recursively and storing each path in normalized form.
 */
using System.IO;

using Most.Configuration.Storage.Raw;
using Most.Engine.Model;

using TalritraPath = Talritra.Factory.Path;

namespace Most.Engine.Factory.Model
{
	public static class Files
	{
		public static Engine.Model.Files Generate(string subPath = null)
		{
			var files = new Engine.Model.Files();
			CollectFiles(Configuration.Storage.Raw.Storage.Cache.Combine(subPath), files);

			return files;
		}

		private static void CollectFiles(string path, Engine.Model.Files files)
		{
			// A folder's own files are added before its subfolders are descended into, so parent
			// files come first in the list.
			foreach (var file in Directory.GetFiles(path))
			{
				files.Add(TalritraPath.Normalize(file));
			}

			foreach (var dir in Directory.GetDirectories(path))
			{
				CollectFiles(dir, files);
			}
		}
	}
}
