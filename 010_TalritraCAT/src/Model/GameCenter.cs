/*
 * Data contract that holds only the game center's installation id.
 */
using System.Runtime.Serialization;

namespace Talritra.CAT.Model
{
	[DataContract]
	public class GameCenter
	{
		[DataMember(IsRequired = true)]
		public string installation_id;
	}
}
