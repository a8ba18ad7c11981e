/*
 * A Copy is a Load that also records its From source.
 */
using Most.Configuration.Model.Raw;

namespace Most.Configuration.Model.Transaction
{
	public class Copy : Load
	{
		public string From { get; set; }
	};
}
