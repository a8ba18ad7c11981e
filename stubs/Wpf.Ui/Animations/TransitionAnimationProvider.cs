// Stand-in for Wpf.Ui.Animations.Transition / TransitionAnimationProvider (package WPF-UI, not served here):
// the fade-in-with-slide transition ModificationsView applies to its player controls.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Wpf.Ui.Animations
{
    /// <summary>
    /// Only two values here, unlike WPF-UI's Transition, which has more.
    /// </summary>
    public enum Transition
    {
        None,
        FadeInWithSlide,
    }

    public static class TransitionAnimationProvider
    {
        public static bool ApplyTransition(object element, Transition type, int duration)
        {
            if (type == Transition.None || duration < 10 || !(element is UIElement uiElement))
                return false;

            var time = new Duration(System.TimeSpan.FromMilliseconds(duration));
            uiElement.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0.0, 1.0, time));

            if (type == Transition.FadeInWithSlide)
            {
                var translate = new TranslateTransform();
                uiElement.RenderTransform = translate;
                translate.BeginAnimation(TranslateTransform.YProperty,
                    new DoubleAnimation(30, 0, time) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });
            }
            return true;
        }
    }
}
