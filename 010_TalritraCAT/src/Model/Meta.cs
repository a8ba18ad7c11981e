/*
 * Data contract for the meta section of a registration. Most fields are left out of the JSON when
 * null, but user_id and executable are required, so they are always written, as null if unset. The
 * meta factory fills platform, os, executable, command_line, the two ids, cause, lgc, clients,
 * most, mods and corrupted, and the rest stay null and are omitted. The JSON keys are the field
 * names as spelled, so renaming a field changes the output.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Talritra.CAT.Model
{
	[DataContract]
	public class Meta
	{
		[DataMember(EmitDefaultValue = false)]
		public string system_uptime;

		[DataMember(EmitDefaultValue = false)]
		public string network;

		[DataMember(EmitDefaultValue = false)]
		public string computer_id;

		[DataMember(EmitDefaultValue = false)]
		public string os;

		[DataMember(EmitDefaultValue = false)]
		public string platform;

		[DataMember(IsRequired = true)]
		public string user_id;

		[DataMember(IsRequired = true)]
		public string executable;

		[DataMember(EmitDefaultValue = false)]
		public string command_line;

		[DataMember(EmitDefaultValue = false)]
		public string long_descr;

		[DataMember(EmitDefaultValue = false)]
		public string monitor_version;

		[DataMember(EmitDefaultValue = false)]
		public string user_agent;

		[DataMember(EmitDefaultValue = false)]
		public string cause;

		[DataMember(EmitDefaultValue = false)]
		public string assert_expression;

		[DataMember(EmitDefaultValue = false)]
		public string assert_message;

		[DataMember(EmitDefaultValue = false)]
		public string user_coments;

		[DataMember(EmitDefaultValue = false)]
		public string proces_duration;

		[DataMember(EmitDefaultValue = false)]
		public string instruction_point;

		[DataMember(EmitDefaultValue = false)]
		public string product_franchise;

		[DataMember(EmitDefaultValue = false)]
		public string other_property;

		[DataMember(EmitDefaultValue = false)]
		public string tags;

		[DataMember(EmitDefaultValue = false)]
		public GameCenter lgc;

		[DataMember(EmitDefaultValue = false)]
		public IEnumerable<Client> clients;

		[DataMember(EmitDefaultValue = false)]
		public Most most;

		[DataMember(EmitDefaultValue = false)]
		public IEnumerable<string> mods;

		[DataMember(EmitDefaultValue = false)]
		public string corrupted;
	}
}
