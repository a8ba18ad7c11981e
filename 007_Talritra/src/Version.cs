/*
 * Converts version strings between forms. Text separated by commas and spaces, such as 0, 9, 23,
 * 7666, becomes dotted text. Dotted text with three or four parts becomes a four-part
 * System.Version, and any parseable version becomes a four-part string with missing parts set to
 * 0. Normalize chains CommaSeparated.Normalize and System.Version.TryParse. Generate and Compare
 * parse strictly, while CSIS.Generate and Normalize fall back to Zero or to the input instead of
 * throwing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Talritra
{
    public static class Version
    {
        public static class CommaSeparated
        {
            /// <summary>
            /// Spaces count as separators too, and empty pieces are dropped, so "0, 9" yields 0 and
            /// 9 rather than a blank part between them.
            /// </summary>
            public static char[] Separators = new [] { ',', ' ' };

            /// <summary>
            /// Пример: Если указать версию 0, 9, 23, 7666 --> то результат будет 0.9.23.7666
            /// </summary>
            /// <param name="version"></param>
            /// <returns></returns>
            public static string Normalize(string version)
            {
                if (!string.IsNullOrEmpty(version))
                {
                    version = version.Trim();
                    // Text with no comma or space is returned trimmed and otherwise unchanged.
                    if (ContainsSeparators(version))
                    {
                        string[] subVersions = version.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
                        version = string.Join(Version.Separator, subVersions);
                    }
                }

                return version;
            }

            private static bool ContainsSeparators(string version)
            {
                return Separators.Any(separator => version.IndexOf(separator) >= 0);
            }
        }

        public static class CSIS
        {
            public static char[] Separators = new[] { '.' };

            /// <summary>
            /// Этот класс может генерировать 3х и 4х значные номера версий и дополнять их нулём
            /// </summary>
            /// <param name="version"></param>
            /// <returns></returns>
            public static System.Version Generate(string version)
            {
                // Any part count other than 3 or 4 leaves newVersion empty, so the System.Version
                // constructor throws and the catch returns Zero; non-numeric parts fail the same
                // way.
                if (!string.IsNullOrEmpty(version))
                {
                    try
                    {
                        string[] subVersions = version.Split(Separators);
                        string newVersion = "";

                        if (subVersions != null)
                        {
                            switch (subVersions.Length)
                            {
                                case 3:
                                    // Three parts are kept: "1.2.3" becomes 1.2.3.0.
                                    newVersion = string.Format("{0}.{1}.{2}.{3}", subVersions[0], subVersions[1], subVersions[2], 0);
                                    break;
                                case 4:
                                    newVersion = string.Format("{0}.{1}.{2}.{3}", subVersions[0], subVersions[1], subVersions[2], 0);
                                    break;
                            }

                            return new System.Version(newVersion);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return Zero;
            }
        }

        /// <summary>
        /// 0.0, the value of the default System.Version constructor; callers compare against it to
        /// mean no version.
        /// </summary>
        public static System.Version Zero = new System.Version();

        public const int DefaultDigit = 0;

        public const int InvalidDigit = -1;

        public const string Separator = ".";

        /// <summary>
        /// Null or empty gives Zero, and any other text is parsed strictly, so a string such as 1.x
        /// throws.
        /// </summary>
        public static System.Version Generate(string version)
        {
            return !string.IsNullOrEmpty(version) ? new System.Version(version) : Zero;
        }

        /// <summary>
        /// Both inputs go through Generate, so empty strings compare as 0.0 and invalid ones throw;
        /// the result is negative when version1 is lower.
        /// </summary>
        public static int Compare(string version1, string version2)
        {
            System.Version v1 = Generate(version1);
            System.Version v2 = Generate(version2);
            return v1.CompareTo(v2);
        }

        public static string Normalize(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                value = CommaSeparated.Normalize(value);

                // Text that still fails TryParse is returned in its comma-normalized form, not as
                // null.
                if (System.Version.TryParse(value, out System.Version version))
                {
                    // TryParse leaves an absent Build or Revision at -1, and these become 0 so
                    // that ToString(4) does not throw; for example 1.2 becomes 1.2.0.0.
                    System.Version normalizedVersion = new System.Version(version.Major == InvalidDigit ? DefaultDigit : version.Major,
                                                                version.Minor == InvalidDigit ? DefaultDigit : version.Minor,
                                                                version.Build == InvalidDigit ? DefaultDigit : version.Build,
                                                                version.Revision == InvalidDigit ? DefaultDigit : version.Revision);
                    value = normalizedVersion.ToString(4);
                }
            }

            return value;
        }
    }
}
