/*
 * Describes one listed file by name, optional size and location, and turns the size into display
 * text.
 */
using Talritra.Application;


namespace Most.UI.Model.Modifications
{
    public class File
    {
        /// <summary>
        /// Used only by GetDefaultFile. It leaves Size null, so FormattedSize returns null for such
        /// placeholder entries.
        /// </summary>
        private File(string name) 
        {
            Name = name;
            Size = null;
        }

        public File(string name, FileSize size, string location = null)
        {
            Name = name;
            Size = size;
            Location = location;
        }

        public static File GetDefaultFile(string name)
        {
            return new File(name);
        }

        public string Name { get; protected set; }
        public FileSize Size { get; protected set; }
        public string Location { get; protected set; }
        public string FormattedSize
        {
            get
            {
                if (Size == null)
                {
                    return null;
                }
                // A positive expected size shows raw byte counts as "expected/actual", for example
                // "2048/1024". Otherwise only the actual bytes are shown, converted to a volume
                // with no decimals.
                if (Size.Expected > 0)
                {
                    return $"{Size.Expected}/{Size.Actual}";
                }
                else
                {
                    return VolumeConverter.FromBytes(Size.Actual).ToString("0") ?? "";
                }
            }

        }
        public string Title { get => Name; }
    }
}
