// Stand-in for Microsoft.Xaml.Behaviors.Behavior / Behavior<T> (package Microsoft.Xaml.Behaviors.Wpf,
// not served here): the base 018's behavior classes derive from; nothing attaches them, so AssociatedObject stays null.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior : Animatable
    {
        protected DependencyObject AssociatedObject { get; }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
