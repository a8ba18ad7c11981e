/*
 * Reads and writes a version's .Localizations file as XML, using a Wrapper whose root is
 * "Configuration", with a Version attribute and "Item" elements. After reading, the wrapper's
 * version is copied onto the returned list, so Verifier.Localizations can compare it with the
 * index. Writing follows the same remove, write and hide sequence as the other raw files.
 */
namespace Most.Configuration.Storage.Raw
{
    public static class Localizations
    {
        public const string FileName = ".Localizations";

        /// <summary>
        /// Returns null for a missing file, or after logging any exception thrown while reading it.
        /// </summary>
        public static Model.Raw.Localizations Deserialize(string version)
        {
            Model.Raw.Localizations localizations = null;

            var relativePath = Talritra.Factory.Path.Combine(version, FileName);

            if (Storage.Cache.File.Exists(relativePath))
            {
                try
                {
                    using (var stream = new System.IO.FileStream(Storage.Cache.File.AbsolutePath(relativePath), System.IO.FileMode.Open))
                    {
                        var wrapper = (Wrapper)Serializer.Deserialize(stream);
                        localizations = wrapper.Items;
                        // The version is kept on the root element, so it is copied onto the list
                        // for the verifier to check.
                        localizations.Version = wrapper.Version;
                    }
                }
                catch (System.Exception exception)
                {
                    Talritra.Logger.Log(exception);
                    localizations = null;
                }
            }

            return localizations;
        }

        public static void Serialize(Model.Raw.Localizations model)
        {
            var relativePath = Talritra.Factory.Path.Combine(model.Version, FileName);
            // The old, hidden file is deleted first, then written again.
            Storage.Cache.File.Remove(relativePath);

            using (var stream = new System.IO.FileStream(Storage.Cache.File.CreateDirectory(relativePath), System.IO.FileMode.Create))
            {
                var wrapper = new Wrapper
                {
                    Version = model.Version,
                    Items = model,
                };

                Serializer.Serialize(stream, wrapper, Talritra.Storage.Namespace.Serializer);
            }

            Storage.Cache.File.Hide(relativePath);
        }

        public static System.Xml.Serialization.XmlSerializer Serializer = new System.Xml.Serialization.XmlSerializer(typeof(Wrapper));

        [System.Xml.Serialization.XmlRoot("Configuration")]
        public class Wrapper
        {
            [System.Xml.Serialization.XmlAttribute]
            [System.ComponentModel.DefaultValue(default(string))]
            public string Version { get; set; }

            /// <summary>
            /// Each localization entry is written as an "Item" element.
            /// </summary>
            [System.Xml.Serialization.XmlArrayItem("Item")]
            public Model.Raw.Localizations Items { get; set; }
        }
    }
}
