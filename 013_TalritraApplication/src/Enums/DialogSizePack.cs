/*
 * Lists dialog size presets with explicit, consecutive values from 0 through 13.
 */
namespace Talritra.Application.Enums
{
    public enum DialogSizePack
    {
        /// <summary>
        /// Because it is zero, an unassigned DialogSizePack field defaults to this member.
        /// </summary>
        SizeToContent = 0,
        MessageBoxDefault = 1,
        MessageBoxSmall = 2, 
        MessageBoxLarge = 3,
        AuthenticationDialog = 4,
        AuthenticationUserInfo = 5,
        Settings = 6,
        ExternalWebBrowser = 7,
        PresetComposition = 8,
        Medium = 9,
        MediumLarge = 10,
        ExragSmall = 11,
        BigSquare = 12,
        NoSquare = 13,
    }
}
