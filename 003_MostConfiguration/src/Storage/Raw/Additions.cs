/*
 * Reads and writes a version's .Additions file in the cache as XML. The root element is
 * "Configuration", with a Version attribute and one "Addition" element per entry. Wrapper holds
 * both parts, and after reading, its version is copied onto the returned list so the verifier can
 * compare it. Writing removes the old file, makes sure the folders exist, writes the XML and then
 * hides the file.
 */
namespace Most.Configuration.Storage.Raw
{
    public static class Additions
    {
        public const string FileName = ".Additions";


        /// <summary>
        /// Reads the file at &lt;version&gt;/.Additions relative to the cache folder. Returns null
        /// when the file does not exist, or when reading it throws, in which case the exception is
        /// logged.
        /// </summary>
        public static Model.Raw.Additions Deserialize(string version)
        {
            Model.Raw.Additions additions = null;

            var relativePath = Talritra.Factory.Path.Combine(version, FileName);

            if (Storage.Cache.File.Exists(relativePath))
            {
                try
                {
                    using (var stream = new System.IO.FileStream(Storage.Cache.File.AbsolutePath(relativePath), System.IO.FileMode.Open))
                    {
                        additions = Deserialize(stream);
                    }
                }
                catch (System.Exception exception)
                {
                    Talritra.Logger.Log(exception);
                    additions = null;
                }
            }

            return additions;
        }

        /// <summary>
        /// Has no catch of its own, so a malformed stream throws to the caller. The path-based
        /// overload above catches and logs it.
        /// </summary>
        public static Model.Raw.Additions Deserialize(System.IO.Stream stream)
        {
            var serialized = (Wrapper)Serializer.Deserialize(stream);
            var additions = serialized.Additions;
            // The version is stored on the root element, not on the list, so it is copied across
            // for Verifier.Additions to compare with the index.
            additions.Version = serialized.Version;

            return additions;
        }

        public static void Serialize(Model.Raw.Additions model)
        {
            var relativePath = Talritra.Factory.Path.Combine(model.Version, FileName);
            // Removed first because the file is hidden after each write, and on Windows opening an
            // existing hidden file with FileMode.Create fails.
            Storage.Cache.File.Remove(relativePath);

            // CreateDirectory makes the cache and parent folders if needed and returns the
            // absolute file path that FileStream opens.
            using (var stream = new System.IO.FileStream(Storage.Cache.File.CreateDirectory(relativePath), System.IO.FileMode.Create))
            {
                var wrapper = new Wrapper
                {
                    Version = model.Version,
                    Additions = model,
                };

                Serializer.Serialize(stream, wrapper, Talritra.Storage.Namespace.Serializer);
            }

            // The file is hidden only because ".Additions" is listed in Cache.File.TechnicalFiles.
            Storage.Cache.File.Hide(relativePath);
        }

        /// <summary>
        /// One serializer is built once and shared by both reading and writing, because building an
        /// XmlSerializer is costly.
        /// </summary>
        public static System.Xml.Serialization.XmlSerializer Serializer = new System.Xml.Serialization.XmlSerializer(typeof(Wrapper));

        [System.Xml.Serialization.XmlRoot("Configuration")]
        public class Wrapper
        {
            [System.Xml.Serialization.XmlAttribute]
            [System.ComponentModel.DefaultValue(default(string))]
            public string Version { get; set; }

            /// <summary>
            /// Each list entry is written as an "Addition" element of type Model.Raw.Addition.
            /// </summary>
            [System.Xml.Serialization.XmlArrayItem("Addition", typeof(Model.Raw.Addition))]
            public Model.Raw.Additions Additions { get; set; }
        }
    }
}
