/*
 * Data contract for the JSON body posted to the registration endpoint. event_subtype and meta are
 * dropped when null; the other fields are required and written even when null. The field names are
 * the JSON keys.
 */
using System.Runtime.Serialization;

namespace Talritra.CAT.Model
{
	[DataContract]
	public class Registration
	{
		[DataMember(IsRequired = true)]
		public string app_id;

		[DataMember(IsRequired = true)]
		public string app_version;

		[DataMember(IsRequired = true)]
		public string hw_id;

		[DataMember(IsRequired = true)]
		public string instance_id;

		[DataMember(IsRequired = true)]
		public string event_type;

		[DataMember(EmitDefaultValue = false)]
		public string event_subtype;

		[DataMember(IsRequired = true)]
		public string event_hash;

		[DataMember(IsRequired = true)]
		public string event_time;

		[DataMember(EmitDefaultValue = false)]
		public Meta meta;
	}
}
