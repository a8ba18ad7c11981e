/*
 * Filters text entering a text box through a check that each subclass supplies, covering both
 * typed input and paste, and always swallows the space key. Attach and detach are sealed, so a
 * subclass can only supply the check. Each handler hooked up on attach is removed again on detach.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Most.UI.Behaviors
{
    public abstract class TextboxWithPastedTextValidationBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Receives only the fragment being inserted, not the text the box would end up holding, so
        /// a check cannot see what is already there.
        /// </summary>
        protected abstract bool IsTextValid(string text);

        protected sealed override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                AssociatedObject.PreviewTextInput += PreviewTextInput;
                AssociatedObject.PreviewKeyDown += PreviewKeyDown;
                DataObject.AddPastingHandler(AssociatedObject, Pasting);
            }
        }

        protected sealed override void OnDetaching()
        {
            base.OnDetaching();
            if (AssociatedObject != null)
            {
                AssociatedObject.PreviewTextInput -= PreviewTextInput;
                AssociatedObject.PreviewKeyDown -= PreviewKeyDown;
                DataObject.RemovePastingHandler(AssociatedObject, Pasting);
            }
        }

        private void Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Only string data is checked; a paste in any other format goes through untouched.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));
                if (!IsTextValid(text))
                {
                    // One bad character rejects the whole paste. For example, "12a" under the
                    // numeric rule inserts nothing at all.
                    e.CancelCommand();
                }
            }
        }

        private void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked on key down whatever IsTextValid would say about it.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!IsTextValid(e.Text))
            {
                // Marking the input handled stops the typed fragment from reaching the text box.
                e.Handled = true;
            }
        }
    }
}
