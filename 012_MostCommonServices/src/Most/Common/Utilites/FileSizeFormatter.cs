namespace Most.Common.Utilites
{
    /// <summary>
    /// Размер в байтах в виде строки с русскими единицами.
    /// </summary>
    public static class FileSizeFormatter
    {
        /// <summary>
        /// Divides by 1024 up to terabytes and prints at most two decimals: 1536 gives "1,5 КБ".
        /// </summary>
        public static string FormatBytesRussian(long bytes)
        {
            string[] sizes = { "Б", "КБ", "МБ", "ГБ", "ТБ" };
            double len = bytes;
            int order = 0;

            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }

            return string.Format(System.Globalization.CultureInfo.GetCultureInfo("ru-RU"), "{0:0.##} {1}", len, sizes[order]);
        }
    }
}
