/*
 * Contract for applying decorations to a panel host, switching them on or off, and stopping panel
 * animations.
 */
using System.Windows.Controls;

namespace Talritra.Interfaces
{
	public interface IDecorationService
	{
		void Decorate(IHasDecoratorPanel panel);

		void SetDecorationsState(bool enabledState);

        void DisableAnimations(Panel panel);
	}
}
