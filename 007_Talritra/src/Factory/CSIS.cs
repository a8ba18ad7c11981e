namespace Talritra.Factory
{
    public static class CSIS
    {
        public static class Version
        {
            /// <summary>
            /// Zero when the info or its version is missing or malformed.
            /// </summary>
            public static System.Version Generate(Model.Raw.CSIS.Info info) => Talritra.Version.CSIS.Generate(info?.Version);
        }

        public static class Build
        {
            /// <summary>
            /// The fourth dotted part of a four-part version (the part Version.CSIS drops), else 0.
            /// For example, "0.12.5.7666" gives 7666.
            /// </summary>
            public static int Generate(Model.Raw.CSIS.Info info)
            {
                string[] parts = info?.Version?.Split('.');

                return parts != null && parts.Length == 4 && int.TryParse(parts[3], out int build) ? build : 0;
            }
        }
    }
}
