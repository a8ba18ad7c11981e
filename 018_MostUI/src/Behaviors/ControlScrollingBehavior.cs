/*
 * Forwards mouse-wheel input from the attached element to its logical parent, so the element does
 * not scroll itself and the parent, or something above it, gets the wheel instead. OnAttached and
 * OnDetaching add and remove the PreviewMouseWheel handler in pairs.
 */
using Microsoft.Xaml.Behaviors;

using System.Windows;
using System.Windows.Input;

namespace Most.UI.Behaviors
{
    public class ControlScrollingBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject is null)
                return;

            AssociatedObject.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            if (AssociatedObject is null)
                return;

            AssociatedObject.PreviewMouseWheel -= OnPreviewMouseWheel;
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Handled == false && (sender as FrameworkElement)?.Parent is UIElement parent)
            {
                // Handling the preview also stops the element's own MouseWheel from acting. The
                // copy raised on the parent keeps the same device, timestamp and delta, and it
                // bubbles up from the parent.
                e.Handled = true;
                var eventArgument = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArgument.RoutedEvent = UIElement.MouseWheelEvent;
                eventArgument.Source = sender;
                parent.RaiseEvent(eventArgument);
            }
        }
    }
}
