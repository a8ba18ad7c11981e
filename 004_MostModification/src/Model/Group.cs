namespace Most.Modification.Model
{
    using Talritra.Control.Model;

    /// <summary>
    /// One selectable group in the UI list. The key and the active flag go to ImageItem.
    /// </summary>
    public class Group : ImageItem
    {
        /// <summary>
        /// Group kinds. Each matches a string in Names, and UI matches Names.UInterface, whose
        /// value is "UI".
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// item for Modification.Type.Crosshair
            /// </summary>
            Crosshair,

            /// <summary>
            /// item for Modification.Type.HudLib
            /// </summary>
            HudLib,

            /// <summary>
            /// item for Modification.Type.ShipIcons
            /// </summary>
            ShipIcons,

            /// <summary>
            /// item for Modification.Type.ShipShell
            /// </summary>
            ShipShell,

            /// <summary>
            /// item for Modification.Type.UserInterface
            /// </summary>
            UI,

            /// <summary>
            /// item for Modification.Type.Port
            /// </summary>
            Port,

            /// <summary>
            /// item for Modification.Type.Sound
            /// </summary>
            Sound,

            /// <summary>
            /// group for UI elements
            /// </summary>
            Other,

            /// <summary>
            /// a name that matches no kind above
            /// </summary>
            Unknown
        }

        /// <summary>
        /// String keys for groups. The constant UInterface holds "UI", the same text as the enum
        /// member UI.
        /// </summary>
        public static class Names
        {
            /// <summary>
            /// item for Modification.Type.Crosshair
            /// </summary>
            public const string Crosshair = "Crosshair";
            /// <summary>
            /// item for Modification.Type.HudLib
            /// </summary>
            public const string HudLib = "HudLib";
            /// <summary>
            /// item for Modification.Type.ShipIcons
            /// </summary>
            public const string ShipIcons = "ShipIcons";
            /// <summary>
            /// item for Modification.Type.ShipShell
            /// </summary>
            public const string ShipShell = "ShipShell";
            /// <summary>
            /// group for UI elements
            /// </summary>
            public const string Other = "Other";
            /// <summary>
            /// item for Modification.Type.Port
            /// </summary>
            public const string Port = "Port";
            /// <summary>
            /// item for Modification.Type.UserInterface
            /// </summary>
            public const string UInterface = "UI";
            /// <summary>
            /// item for Modification.Type.Sound
            /// </summary>
            public const string Sound = "Sound";
        }

        /// <summary>
        /// isActive defaults to false, so a new group starts inactive.
        /// </summary>
        public Group(string key, bool isActive = false) : base(key, isActive)
        {
        }
    }
}
