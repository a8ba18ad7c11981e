/*
 * Reads and writes a version's transaction list as a hidden XML file, .Transactions, in that
 * version's folder in the cache. A Wrapper root named Configuration carries Version and From as
 * attributes and the transactions as a typed array whose element names pick the subtype. Loading
 * returns null when the file is missing or fails to parse. Saving removes any old file, writes a
 * new one and hides it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

using Talritra;

using Namespace=Talritra.Storage.Namespace;
using Path=Talritra.Factory.Path;
using Cache=Most.Configuration.Storage.Raw.Storage.Cache;

using Most.Configuration.Model.Raw.Transaction;

namespace Most.Configuration.Storage.Raw
{
	public static class Transactions
	{
		/// <summary>
		/// One shared instance serves every read and write; the extra known types come from
		/// Model.Raw.Transactions.Types.
		/// </summary>
		public static XmlSerializer Serializer = new XmlSerializer(typeof(Wrapper), Model.Raw.Transactions.Types);

		public const string FileName = ".Transactions";

		#pragma warning disable S101
		[XmlRoot("Configuration")]
		public class Wrapper
		{
			[XmlAttribute]
			[DefaultValue(null)]
			public string Version { get; set; }

			[XmlAttribute]
			[DefaultValue(null)]
			public string From { get; set; }

			/// <summary>
			/// Each element name maps to one type, so a Move element reads back as Move and not as
			/// its base Copy or Load.
			/// </summary>
			[XmlArrayItem("Transaction", typeof(Model.Raw.Transaction.Transaction))]
			[XmlArrayItem("Copy", typeof(Copy))]
			[XmlArrayItem("Load", typeof(Load))]
			[XmlArrayItem("Move", typeof(Move))]
			[XmlArrayItem("Remove", typeof(Remove))]
			public Model.Raw.Transactions Transactions { get; set; }
		}
		#pragma warning restore S101

		public static Model.Raw.Transactions Deserialize(string version)
		{
			Model.Raw.Transactions result = null;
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

		public static Model.Raw.Transactions Deserialize(Stream stream)
		{
			var content = (Wrapper)Serializer.Deserialize(stream);
			var transactions = content.Transactions;
			// In XML, Version and From sit on the wrapper, so they are copied back onto the list
			// here; Serialize moves them the other way.
			transactions.Version = content.Version;
			transactions.From = content.From;
			return transactions;
		}

		public static void Serialize(Model.Raw.Transactions model)
		{
			// model.Version picks the folder, so it must be set before saving.
			var fileName = Path.Combine(model.Version, FileName);
			Cache.File.Remove(fileName);
			using (Stream stream = new FileStream(Cache.File.CreateDirectory(fileName), FileMode.Create))
			{
				Serialize(model, stream);
			}
			// Hide runs after the using block has closed the stream.
			Cache.File.Hide(fileName);
		}

		public static void Serialize(Model.Raw.Transactions model, Stream stream)
		{
			var wrapper = new Wrapper
			{
				Version = model.Version,
				From = model.From,
				Transactions = model
			};
			Serializer.Serialize(stream, wrapper, Namespace.Serializer);
		}
	}
}
