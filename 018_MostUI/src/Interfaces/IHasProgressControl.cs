namespace Most.UI.Interfaces
{
    /// <summary>
    /// Window content that can show a loading message while work runs.
    /// </summary>
    public interface IHasProgressControl
    {
        void ShowProgress(string message);
        void HideProgress();
    }
}
