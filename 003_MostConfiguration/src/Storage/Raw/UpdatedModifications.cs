/*
 * Loads and saves a version's UpdatedModsUserInfo as JSON under Cache.Path. Loading yields an
 * empty object when the file is missing, unreadable or holds JSON null. Saving deletes the old
 * file first and logs failures instead of throwing.
 */
using System;
using System.IO;

using Newtonsoft.Json;

using Talritra;

using Namespace=Talritra.Storage.Namespace;
using Path = Talritra.Factory.Path;
using Cache = Most.Configuration.Storage.Raw.Storage.Cache;

using Most.Configuration.Model.UpdatedModifications;

namespace Most.Configuration.Storage.Raw
{
	public static class UpdatedModifications
	{
		public static JsonSerializer Serializer = new JsonSerializer();

        public const string FileName = "updatedModifications.json";

		public static UpdatedModsUserInfo Deserialize(string version)
		{
			var result = new UpdatedModsUserInfo();
			var fileName = Path.Combine(Cache.Path, version, FileName);
			if (Talritra.Storage.File.Exists(fileName))
			{
				try
				{
					Logger.Log($"Load '{fileName}'");
					// The ?? covers content that deserializes to null, such as the literal null.
					return JsonConvert.DeserializeObject<UpdatedModsUserInfo>(File.ReadAllText(fileName)) ?? new UpdatedModsUserInfo();
				}
				catch (Exception e)
				{
					Logger.Log(new LoadFailed(e));
				}
			}
			return result;
		}

		public static void Serialize(UpdatedModsUserInfo updatedModifications)
		{
			// The object's own Version picks the folder, so it must match the version later passed
			// to Deserialize.
			var fileName = Path.Combine(Cache.Path, updatedModifications.Version, FileName);
			// The old file is gone before writing, so if the write fails the next load gives an
			// empty object.
			Talritra.Storage.File.Remove(fileName);

			try
			{
				Logger.Log($"Save '{fileName}'");
				var content = JsonConvert.SerializeObject(updatedModifications);
				File.WriteAllText(fileName, content);
			}
			catch (Exception e)
			{
				Logger.Log("Store updatedModifications is failed", e);
			}
		}
	}
}
