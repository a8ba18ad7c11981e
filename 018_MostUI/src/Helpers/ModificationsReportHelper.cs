/*
 * Writes a plain-text report of a modification tree. It starts with a header of system and memory
 * details, the title, platform and path, and an optional timestamp. Next comes each group and
 * modification, indented by depth. Last come the unidentified and modified files.
 * GetModificationsInfo drives the walk: the recursive Append handles nesting, and the nested
 * Modification, Files and File classes each format one kind of line into the same StringBuilder.
 */
namespace Most.UI.Helpers
{
    using System;
    using System.Text;

    using Talritra;
    using Talritra.Application;
    using Talritra.Common;

    using Model;
    using Model.Modifications;

    using UI.ViewModel;

    using File = Model.Modifications.File;

    public static class ModificationsReportHelper
    {
        public const string Indent = "  ";

        private const string TimestampFormat = "[{0} {1}]";

        public static StringBuilder GetModificationsInfo(string title, string platform, string path, DateTime timestamp, ModificationGroupsModel viewModel)
        {
            // A null view model gives a null builder rather than an empty report.
            if (viewModel is null) { return null; }
            // The "0" format drops the decimals from the converted memory figure.
            var memoryTotalKB = VolumeConverter.FromKiloBytes(Computer.Memory.Total).ToString("0");
            var report = new StringBuilder();
                
            report.AppendLine($"{Talritra.OperatingSystem.Title} {Platform.Name} [{memoryTotalKB}]");
            report.AppendLine($"{title} ({platform})");
            report.AppendLine(path);
            Append(report, timestamp);
            report.AppendLine();
            foreach (var item in viewModel)
            {
                Append((ModificationItemModel)item, string.Empty, report);
            }
            Files.Append(viewModel.UnidentifiedFiles, Files.UnidentifiedFilesMessage, report);
            Files.Append(viewModel.ModifiedFiles, Files.ModifiedFilesMessage, report);
            return report;
        }

        static void Append(StringBuilder report, DateTime timestamp)
        {
            // DateTime.MinValue means no timestamp, so no line is written for it.
            if (timestamp == DateTime.MinValue) { return; }
            report.AppendFormat(TimestampFormat, timestamp.ToShortDateString(), timestamp.ToLongTimeString());
            report.AppendLine();
        }
        /// <summary>
        /// Writes the item's own line, then recurses into its children with two more spaces. A
        /// group at depth 0 has no indent, its children get "  " and their children get "    ".
        /// </summary>
        static void Append(ModificationItemModel viewModel, string indent, StringBuilder report)
        {
            Modification.Append(viewModel, indent, report);
            indent += Indent;
            foreach (var item in viewModel)
            {
                Append(item, indent, report);
            }
        }

        public static class Modification
        {
            public const string EnabledPrefix = "+ ";
            public const string DisabledPrefix = "- ";

            public static void Append(ModificationItemModel viewModel, string indent, StringBuilder report)
            {
                report.Append(indent);
                // Only modification items get a "+ " or "- " prefix for enabled or disabled.
                // Groups print their bare title, so a leaf under a group reads "  + Title".
                if (viewModel.IsModification)
                {
                    report.Append(viewModel.Enabled ? EnabledPrefix : DisabledPrefix);
                }
                report.AppendLine(viewModel.Title);
            }
        }

        public static class Files
        {
            public const string UnidentifiedFilesMessage = "Most.Modifications.Files.Unidentified.Message";
            public const string ModifiedFilesMessage = "Most.Modifications.Files.Modified.Message";

            public static void Append(Model.Modifications.Files files, string messageName, StringBuilder report)
            {
                // An empty list adds nothing, not even the blank separator line.
                if (files.Count <= 0) { return; }
                report.AppendLine();
                // The header is the localized message for the key, followed by a colon.
                report.AppendLine(Resources.Message(messageName) + ":");
                foreach (var item in files)
                {
                    File.Append(item, report, Indent);
                }   
            }
        }
        
        public static class File
        {
            public static void Append(Model.Modifications.File file, StringBuilder report, string indent = null)
            {
                // A null indent adds nothing to the string, so the line starts directly with the
                // title, followed by a space and the location.
                report.AppendLine(indent + file.Title + " " + file.Location);
            }
        }
    }
}
