/*
 * Contract for showing, hiding or toggling a window and for querying whether it is visible and
 * active.
 */
namespace Most.UI.Services
{
    public interface IThemeDebugWindowService
    {
        void ToggleWindow();
        void ShowWindow();
        void HideWindow();
        bool IsWindowVisible { get; }
        bool IsWindowActive { get; }
    }
}
