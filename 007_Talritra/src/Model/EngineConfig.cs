/*
 * Plain holder for a single Realm string, with no logic of its own.
 */
namespace Talritra.Model
{
    public class EngineConfig
    {
        public string Realm { get; set; }
    }
}
