/*
 * Data contract for one game client in the report. Every field except active is required and
 * written even when null, while active is dropped when null.
 */
using System.Runtime.Serialization;

namespace Talritra.CAT.Model
{
	[DataContract]
	public class Client
	{
		[DataMember(IsRequired = true)]
		public string type;

		[DataMember(IsRequired = true)]
		public string platform;

		[DataMember(IsRequired = true)]
		public string realm;

		[DataMember(IsRequired = true)]
		public string version;

		[DataMember(IsRequired = true)]
		public string path;

		[DataMember(IsRequired = true)]
		public string res_mods; // ResModsPathVersioned

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string active;
	}
}
