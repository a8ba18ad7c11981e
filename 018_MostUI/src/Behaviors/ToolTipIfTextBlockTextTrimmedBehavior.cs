/*
 * Shows a tooltip only while the attached element's text is cut off. It prefers an explicit
 * ToolTipText, and otherwise uses the text of the element itself when it is a TextBlock, or else
 * of its first TextBlock descendant. It reuses the base class's trim flag, refreshing it on every
 * hover.
 */
using Talritra.Helpers;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Most.UI.Behaviors
{
    public class ToolTipIfTextBlockTextTrimmedBehavior : ToolTipIfTextContentTrimmedBehavior
    {
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register("ToolTipText", typeof(string), typeof(ToolTipIfTextBlockTextTrimmedBehavior));

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        private TextBlock _textBlock;

        /// <summary>
        /// The found TextBlock is cached after the first hit. A null result is not cached, so the
        /// search runs again on later reads; while none exists, the tooltip ends up null.
        /// </summary>
        private TextBlock textBlock
        {
            get
            {
                if (_textBlock is not null)
                    return _textBlock;

                if (AssociatedObject is TextBlock)
                {
                    _textBlock = (TextBlock)AssociatedObject;
                    return _textBlock;
                }

                _textBlock = AppVisualTreeHelper.FindVisualChildren<TextBlock>(AssociatedObject).FirstOrDefault();

                return _textBlock;
            }
        }

        protected override void AssociatedObjectOnMouseEnter(object sender, MouseEventArgs e)
        {
            // Unlike the base handler, this one recomputes the trim flag on each hover, so changed
            // text is judged by its current width.
            UpdateIsTrimmedState();

            if (!_isTextTrimmed)
            {
                AssociatedObject.ToolTip = null;
                return;
            }

            if (!string.IsNullOrEmpty(ToolTipText))
            {
                AssociatedObject.ToolTip = ToolTipText;
                return;
            }

            AssociatedObject.ToolTip = textBlock?.Text;
        }
    }
}
