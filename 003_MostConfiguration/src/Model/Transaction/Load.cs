/*
 * A Load transaction adds whether the step is required.
 */
namespace Most.Configuration.Model.Transaction
{
	public class Load : Transaction
	{
		public bool IsRequired { get; set; }
	};
}
