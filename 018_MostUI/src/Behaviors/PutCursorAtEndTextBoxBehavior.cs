/*
 * Moves the caret to the end of a text box each time it gains focus. Attached to anything other
 * than a TextBox, the behavior subscribes to nothing and does nothing.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace Most.UI.Behaviors
{
	public class PutCursorAtEndTextBoxBehavior : Behavior<UIElement>
	{
		private TextBox _textBox;

		protected override void OnAttached()
		{
			base.OnAttached();
			// The "as" cast leaves the field null for a non-TextBox, and both attach and detach
			// check for that before touching events.
			_textBox = AssociatedObject as TextBox;
			if (_textBox == null)
			{
				return;
			}

			_textBox.GotFocus += TextBoxGotFocus;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			if (_textBox == null)
			{
				return;
			}

			_textBox.GotFocus -= TextBoxGotFocus;
		}

		private void TextBoxGotFocus(object sender, RoutedEventArgs routedEventArgs)
		{
			// For the text "123" the caret goes to index 3, just after the last character.
			_textBox.CaretIndex = _textBox.Text.Length;
		}
	}
}
