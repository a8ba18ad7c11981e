/*
 * Data contract for the Most install: version, path and a nested data block with id and path, all
 * required.
 */
using System.Runtime.Serialization;

namespace Talritra.CAT.Model
{
	[DataContract]
	public class Most
	{
		[DataContract]
		public class Data
		{
			[DataMember(IsRequired = true)]
			public string id;

			[DataMember(IsRequired = true)]
			public string path;
		}

		[DataMember(IsRequired = true)]
		public string version;

		[DataMember(IsRequired = true)]
		public string path;

		[DataMember(IsRequired = true)]
		public Data data;
	}
}
