// Stand-in for Ookii.Dialogs.Wpf.VistaOpenFileDialog / VistaSaveFileDialog (package Ookii.Dialogs.Wpf,
// not served here): the members LocalPresetsProvider sets and reads, handed on to Microsoft.Win32's dialogs.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public abstract class VistaFileDialog
    {
        public string Title { get; set; }

        public string Filter { get; set; }

        public string InitialDirectory { get; set; }

        public bool RestoreDirectory { get; set; }

        public string DefaultExt { get; set; }

        public string FileName { get; set; }

        public string[] FileNames { get; protected set; } = new string[0];

        protected abstract FileDialog CreateDialog();

        public bool? ShowDialog()
        {
            var dialog = CreateDialog();
            dialog.Title = Title;
            dialog.Filter = Filter;
            dialog.InitialDirectory = InitialDirectory;
            dialog.RestoreDirectory = RestoreDirectory;
            dialog.DefaultExt = DefaultExt;
            dialog.FileName = FileName;

            var result = dialog.ShowDialog();
            if (result == true)
            {
                FileName = dialog.FileName;
                FileNames = dialog.FileNames;
            }
            return result;
        }
    }

    public class VistaOpenFileDialog : VistaFileDialog
    {
        public bool Multiselect { get; set; }

        protected override FileDialog CreateDialog()
        {
            return new OpenFileDialog { Multiselect = Multiselect };
        }
    }

    public class VistaSaveFileDialog : VistaFileDialog
    {
        protected override FileDialog CreateDialog()
        {
            return new SaveFileDialog();
        }
    }
}
