/*
 * Accepts a typed or pasted fragment only when every character is numeric; an empty or null
 * fragment also passes.
 */
using System.Linq;

namespace Most.UI.Behaviors
{
	public class NumericTextboxBehavior : TextboxWithPastedTextValidationBehavior
	{
		protected override bool IsTextValid(string text)
		{
			return string.IsNullOrEmpty(text) || text.All(char.IsNumber);
		}
	}
}
