/*
 * Reads and writes the .Configurations index in the cache root, which lists each version with its
 * expected transaction count and releases. Storage.Configurations reads it first to learn which
 * version folders to load, and writes it last.
 */
namespace Most.Configuration.Storage.Raw
{
    public static class Configurations
    {
        public const string FileName = ".Configurations";

        /// <summary>
        /// Unlike the per-version readers, the path has no version folder; it is the file name
        /// alone.
        /// </summary>
        public static Model.Raw.Configurations Deserialize()
        {
            Model.Raw.Configurations configurations = null;

            var relativePath = FileName;

            if (Storage.Cache.File.Exists(relativePath))
            {
                try
                {
                    Talritra.Logger.Log($"Load '{relativePath}'");
                    using (var stream = new System.IO.FileStream(Storage.Cache.File.AbsolutePath(relativePath), System.IO.FileMode.Open))
                    {
                        configurations = (Model.Raw.Configurations)Serializer.Deserialize(stream);
                    }
                }
                catch (System.Exception exception)
                {
                    // The failure is wrapped in LoadFailed and logged instead of thrown, so the
                    // whole load returns null rather than failing.
                    Talritra.Logger.Log(new LoadFailed(exception));
                    configurations = null;
                }
            }

            return configurations;
        }

        public static void Serialize(Model.Raw.Configurations model)
        {
            var relativePath = FileName;
            Storage.Cache.File.Remove(relativePath);

            using (var stream = new System.IO.FileStream(Storage.Cache.File.CreateDirectory(relativePath), System.IO.FileMode.Create))
            {
                Serializer.Serialize(stream, model, Talritra.Storage.Namespace.Serializer);
            }

            // FileName and relativePath are the same value here, so this hides the file that was
            // just written.
            Storage.Cache.File.Hide(FileName);
        }

        /// <summary>
        /// The root element name "Configurations" is supplied through XmlRootAttribute rather than
        /// an attribute on the model type.
        /// </summary>
        public static System.Xml.Serialization.XmlSerializer Serializer = new System.Xml.Serialization.XmlSerializer(typeof(Model.Raw.Configurations), new System.Xml.Serialization.XmlRootAttribute("Configurations"));
    }
}
