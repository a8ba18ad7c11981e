/*
 * Sets the attached element's tooltip to its displayed text only while that text is wider than the
 * space it got. Loaded and SizeChanged recompute the shared trim flag, and MouseEnter reads that
 * flag to set or clear the tooltip. Derived classes can read the flag and replace the MouseEnter
 * step.
 */
using Talritra.Helpers;

using Microsoft.Xaml.Behaviors;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Most.UI.Behaviors
{
    public class ToolTipIfTextContentTrimmedBehavior : Behavior<FrameworkElement>
    {
        protected private bool _isTextTrimmed;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += AssociatedObjectOnLoaded;
            AssociatedObject.SizeChanged += AssociatedObjectOnSizeChanged;
            AssociatedObject.MouseEnter += AssociatedObjectOnMouseEnter;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.Loaded -= AssociatedObjectOnLoaded;
            AssociatedObject.SizeChanged -= AssociatedObjectOnSizeChanged;
            AssociatedObject.MouseEnter -= AssociatedObjectOnMouseEnter;
        }

        /// <summary>
        /// Searched again on every read rather than cached, so it follows the current visual tree
        /// and may be null.
        /// </summary>
        private ContentControl _controlWithText => AppVisualTreeHelper.FindVisualChild<ContentControl>(AssociatedObject);

        private void AssociatedObjectOnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateIsTrimmedState();
        }

        protected virtual void AssociatedObjectOnMouseEnter(object sender, MouseEventArgs e)
        {
            if (!_isTextTrimmed)
            {
                AssociatedObject.ToolTip = null;
                return;
            }

            // AccessText is tried before TextBlock, and its Text is used as is. When neither is
            // found, the tooltip is cleared.
            var access = AppVisualTreeHelper.FindVisualChild<AccessText>(_controlWithText);
            if (access is not null)
            {
                AssociatedObject.ToolTip = access.Text;
                return;
            }

            var textBlock = AppVisualTreeHelper.FindVisualChild<TextBlock>(_controlWithText);
            if (textBlock is not null)
            {
                // When Text is empty, the text is rebuilt from the Run inlines. Other inline kinds
                // give null from the cast, which string.Join treats as empty text.
                AssociatedObject.ToolTip = !string.IsNullOrEmpty(textBlock.Text) ? textBlock.Text : string.Join(string.Empty, textBlock.Inlines.Select(inl => (inl as Run)?.Text));
                return;
            }

            AssociatedObject.ToolTip = null;
        }

        private void AssociatedObjectOnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateIsTrimmedState();
        }

        protected void UpdateIsTrimmedState()
        {
            // Measuring with unbounded space makes DesiredSize the untrimmed width, which includes
            // the margins. For example, ActualWidth 100 with margins 4 and 4 gives 108, and a
            // DesiredSize of 130 marks the text trimmed.
            AssociatedObject.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            _isTextTrimmed = AssociatedObject.ActualWidth + AssociatedObject.Margin.Left + AssociatedObject.Margin.Right < AssociatedObject.DesiredSize.Width;
        }
    }
}
