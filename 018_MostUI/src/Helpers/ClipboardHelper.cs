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

        /// <summary>
        /// The clipboard can be held by another program; a failed copy is logged instead of thrown.
        /// </summary>
        public static void SetTextSafe(string text)
        {
            try
            {
                Clipboard.SetText(text ?? string.Empty);
            }
            catch (Exception e)
            {
                Talritra.Logger.Log("Не удалось скопировать текст в буфер обмена", e);
            }
        }
    }
}
