/*
 * Remove adds nothing to Transaction; its type alone marks the step.
 */
namespace Most.Configuration.Model.Transaction
{
	public class Remove : Transaction
	{
	};
}
