/*
 * Host contract: a decorator panel, its dispatcher, the kind of decoration wanted, and a way to
 * hide the default splash.
 */
using System.Windows.Controls;
using System.Windows.Threading;

namespace Talritra.Interfaces
{
	public enum DecorationType
	{
		SplashScreen,
		MainWindow
	}

	public interface IHasDecoratorPanel
	{
		Dispatcher Dispatcher { get; }

		DecorationType DecorationType { get; }
		Panel DecoratorPanel { get; }

		void HideDefaultSplash();
	}
}
