/*
 * Reads and writes a version's .Configuration file, mapping the XML root straight onto
 * Model.Raw.Configuration without a wrapper. Reading returns null when the file is missing or
 * fails to parse; writing removes the old file, writes the new one and hides it.
 */
namespace Most.Configuration.Storage.Raw
{
    public static class Configuration
    {
        public const string FileName = ".Configuration";

        /// <summary>
        /// The path is &lt;version&gt;/.Configuration relative to the cache. Any read exception is
        /// logged and turns into null, which Verifier.Configuration reports as FileNotFound.
        /// </summary>
        public static Model.Raw.Configuration Deserialize(string version)
        {
            Model.Raw.Configuration configuration = null;

            var relativePath = Talritra.Factory.Path.Combine(version, FileName);

            if (Storage.Cache.File.Exists(relativePath))
            {
                try
                {
                    using (var stream = new System.IO.FileStream(Storage.Cache.File.AbsolutePath(relativePath), System.IO.FileMode.Open))
                    {
                        // Because there is no wrapper, the Version that the verifier checks comes
                        // directly from the deserialized object.
                        configuration = (Model.Raw.Configuration)Serializer.Deserialize(stream);
                    }
                }
                catch (System.Exception exception)
                {
                    configuration = null;
                    Talritra.Logger.Log(exception);
                }
            }

            return configuration;
        }

        public static void Serialize(Model.Raw.Configuration model)
        {
            var relativePath = Talritra.Factory.Path.Combine(model.Version, FileName);
            // The old file is removed before writing, since it was hidden after the previous
            // write.
            Storage.Cache.File.Remove(relativePath);

            using (var stream = new System.IO.FileStream(Storage.Cache.File.CreateDirectory(relativePath), System.IO.FileMode.Create))
            {
                Serializer.Serialize(stream, model, Talritra.Storage.Namespace.Serializer);
            }

            Storage.Cache.File.Hide(relativePath);
        }

        public static System.Xml.Serialization.XmlSerializer Serializer = new System.Xml.Serialization.XmlSerializer(typeof(Model.Raw.Configuration));
    }
}
