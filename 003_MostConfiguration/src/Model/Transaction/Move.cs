/*
 * Move is a Copy with no extra data; only its type tells them apart.
 */
namespace Most.Configuration.Model.Transaction
{
	public class Move : Copy
	{
	};
}
