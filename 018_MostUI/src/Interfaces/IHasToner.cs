namespace Most.UI.Interfaces
{
    /// <summary>
    /// Window content that can dim itself under a dialog.
    /// </summary>
    public interface IHasToner
    {
        bool IsTonerVisible { get; set; }
        void ShowToner();
        void HideToner();
    }
}
