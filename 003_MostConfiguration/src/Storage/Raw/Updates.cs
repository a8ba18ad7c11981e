/*
 * Reads and writes a version's updates as a hidden XML file, .Updates, in the cache. The
 * Configuration root holds the Update array and a nullable list of Mod elements for updated
 * modifications. Deserialize joins the two into one Model.Raw.Updates, and Serialize splits them
 * again. A missing or unreadable file loads as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Talritra;

using Namespace=Talritra.Storage.Namespace;
using Path=Talritra.Factory.Path;
using Cache=Most.Configuration.Storage.Raw.Storage.Cache;

using Most.Configuration.Model.Raw;
using Most.Configuration.Model.UpdatedModifications;

namespace Most.Configuration.Storage.Raw
{
	public static class Updates
	{
		public static XmlSerializer Serializer = new XmlSerializer(typeof(Wrapper));

		public const string FileName = ".Updates";

		#pragma warning disable S101
		[XmlRoot("Configuration")]
		public class Wrapper
		{
			[XmlArrayItem("Update", typeof(Update))]
			public Model.Raw.Updates Updates { get; set; }

			/// <summary>
			/// With IsNullable, a null list is written as an element marked nil rather than left
			/// out, and reads back as null.
			/// </summary>
			[XmlArray(IsNullable = true)]
			[XmlArrayItem("Mod")]
			public List<UpdatedModification> UpdatedModifications { get; set; }
		}
		#pragma warning restore S101

		public static Model.Raw.Updates Deserialize(string version)
		{
			Model.Raw.Updates result = null;
			var fileName = Path.Combine(version, FileName);
			if (Cache.File.Exists(fileName))
			{
				try
				{
					using (Stream stream = new FileStream(Cache.File.AbsolutePath(fileName), FileMode.Open))
					{
						result = Deserialize(stream);
					}
				}
				catch (Exception e)
				{
					Logger.Log(e);
					result = null;
				}
			}
			return result;
		}

		public static Model.Raw.Updates Deserialize(Stream stream)
		{
			var content = (Wrapper)Serializer.Deserialize(stream);
			var updates = content.Updates;
			// The list is stored beside the updates, not inside them, so it is attached here.
			updates.UpdatedModifications = content.UpdatedModifications;
			return updates;
		}

		/// <summary>
		/// The updated modifications are written next to the updates, as Deserialize reads them.
		/// </summary>
		public static void Serialize(Model.Raw.Updates model, string version)
		{
			var fileName = Path.Combine(version, FileName);
			Cache.File.Remove(fileName);
			using (Stream stream = new FileStream(Cache.File.CreateDirectory(fileName), FileMode.Create))
			{
				var wrapper = new Wrapper
				{
					Updates = model,
					UpdatedModifications = model?.UpdatedModifications
				};
				Serializer.Serialize(stream, wrapper, Namespace.Serializer);
			}
			// Hide runs after the using block has closed the stream.
			Cache.File.Hide(fileName);
		}
	}
}
