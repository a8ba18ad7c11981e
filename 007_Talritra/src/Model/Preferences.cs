/*
 * Plain holder for a realm string and a version string, checked by Factory.Preferences.Validate.
 */
namespace Talritra.Model
{
    public class Preferences
    {
        public string Realm { get; set; }
        public string Version { get; set; }
    }
}
