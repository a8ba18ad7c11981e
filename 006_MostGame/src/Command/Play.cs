/*
 * Declares a routed command registered under the name PlayClient, owned by Window.
 */
using System.Windows;
using System.Windows.Input;

namespace Most.Game.Command
{
    public class Play : RoutedCommand
    {
        public Play()
            : base("PlayClient", typeof(Window))
        {
        }
    }
}
