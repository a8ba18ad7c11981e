using System;

namespace Most.UI.Helpers.Classes
{
    /// <summary>
    /// A byte-size unit (1024 steps) with its short name.
    /// </summary>
    public class SizeUnit
    {
        public static readonly SizeUnit B = new SizeUnit("Б", 1L);
        public static readonly SizeUnit KB = new SizeUnit("КБ", 1L << 10);
        public static readonly SizeUnit MB = new SizeUnit("МБ", 1L << 20);
        public static readonly SizeUnit GB = new SizeUnit("ГБ", 1L << 30);
        public static readonly SizeUnit TB = new SizeUnit("ТБ", 1L << 40);

        private static readonly SizeUnit[] Units = { B, KB, MB, GB, TB };

        private SizeUnit(string name, long bytes)
        {
            Name = name;
            Bytes = bytes;
        }

        public string Name { get; }

        public long Bytes { get; }

        /// <summary>
        /// The largest unit in which the size is at least 1; bytes for sizes under 1 KB.
        /// </summary>
        public static SizeUnit GetBestSizeUnit(long b)
        {
            var best = B;
            foreach (var unit in Units)
            {
                if (Math.Abs(b) >= unit.Bytes)
                {
                    best = unit;
                }
            }
            return best;
        }

        public static double Convert(long b, SizeUnit from, SizeUnit to)
        {
            return (double)b * from.Bytes / to.Bytes;
        }
    }
}
