/*
 * Holds the result of the install comparison: a state, counts of modifications per action, and
 * download sizes in bytes for add, restore and update. The text properties format those sizes to
 * whole numbers through the library volume converter.
 */
namespace Most.Modification.Install
{
    public class Model
    {
        public enum States
        {
            Unknown,
            Install,
            Update,
            Remove
        }

        /// <remarks> not in percent </remarks>
        public long
            AddDownload, Add,
            Remove,
            RestoreDownload, Restore,
            UpdateDownload, Update,
            Disable, Enable;
        public string AddDownloadAsString => Talritra.Application.VolumeConverter.FromBytes(AddDownload).ToString("0");
        public string RestoreDownloadAsString => Talritra.Application.VolumeConverter.FromBytes(RestoreDownload).ToString("0");
        public string UpdateDownloadAsString => Talritra.Application.VolumeConverter.FromBytes(UpdateDownload).ToString("0");

        public States State { get; set; }
    }
}
