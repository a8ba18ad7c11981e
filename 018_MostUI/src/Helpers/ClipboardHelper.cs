namespace Most.UI.Helpers
{
    using System;
    using System.Windows;

    using ViewModel;

    using Most.UI.Model;

    public static class ClipboardHelper
    {
        /// <summary>
        /// The same report text goes to the clipboard and to the console.
        /// </summary>
        public static void Copy(string title, string platform, string path, DateTime timestamp, ModificationGroupsModel viewModel)
        {
            var text = ModificationsReportHelper.GetModificationsInfo(title, platform, path, timestamp, viewModel).ToString();
            Clipboard.SetText(text);
            Console.WriteLine(text);
        }
    }
}
