/*
 * An observable list of files that also exposes a Visible flag, collapsed when the list is empty.
 */
using Talritra.Application;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Most.UI.Model.Modifications
{
    public class Files : ObservableCollection<File>
    {
        public Visibility Visible => Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Each read builds a new placeholder entry with a localized name and no size.
        /// </summary>
        public static File DefaultFile => File.GetDefaultFile(Talritra.Resources.Message("Most.Modifications.Files.LotOfFiles.ItemName"));

        public static int LotOfItemsCount => 50;

        /// <summary>
        /// Passes 0 as the expected size, so the entry's FormattedSize shows only the converted
        /// actual size.
        /// </summary>
        public void Add(string name, long actualSize, string location)
        {
            Add(name, 0, actualSize, location);
        }
        
        public void Add(string name, long expectedSize, long actualSize, string location = null)
        {
            // Visible can change only when going from zero to one item, so the change event is
            // raised just for the first add through these overloads.
            bool notify = Count == 0;
            File file = new File(name, new FileSize(expectedSize, actualSize), location);

            base.Add(file);

            if (notify)
            {
                NotifyVisibleChanged();
            }
        }

        protected override void ClearItems()
        {
            // Clearing an empty list raises nothing. Clearing a non-empty list signals that
            // Visible went to Collapsed.
            bool notify = Count > 0;
            base.ClearItems();
            if (notify)
            {
                NotifyVisibleChanged();
            }
        }

        protected void NotifyVisibleChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Visible)));
        }
    }
}
