using Talritra;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Most.Game.Storage.Model.Raw
{
    /// <summary>
    /// Loads and saves a raw Client as an XML file through one shared serializer. Neither call
    /// throws for a bad path or broken content. Failures are logged and the caller sees only a null
    /// result or an unchanged return.
    /// </summary>
    public static class Client
    {
        /// <summary>
        /// Built once for the Client type and reused by both calls.
        /// </summary>
        public static XmlSerializer Serializer = new XmlSerializer(typeof(Most.Game.Model.Raw.Client));

        public static Most.Game.Model.Raw.Client Deserialize(string path)
        {
            Most.Game.Model.Raw.Client result = null;
            // An empty path or a missing file returns null without logging.
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                try
                {
                    using (Stream stream = new FileStream(path, FileMode.Open))
                    {
                        result = (Most.Game.Model.Raw.Client)Serializer.Deserialize(stream);
                    }
                }
                catch (Exception exception)
                {
                    // A read or parse failure is logged as CannotLoadFile and the method returns
                    // null.
                    Logger.Log(new CannotLoadFile(path, exception));
                }
            }
            return result;
        }

        public static void Serialize(Most.Game.Model.Raw.Client rawModel, string path)
        {
            // A null model or an empty path does nothing.
            if (rawModel != null && !string.IsNullOrEmpty(path))
            {
                try
                {

                    if (File.Exists(path))
                    {
                        // Any existing file is removed before a new one is created at the path.
                        File.Delete(path);
                    }

                    using (Stream stream = new FileStream(path, FileMode.Create))
                    {
                        // Writes with the namespace set from
                        // Talritra.Storage.Namespace.Serializer.
                        Serializer.Serialize(stream, rawModel, Talritra.Storage.Namespace.Serializer);
                    }
                }
                catch (Exception exception)
                {
                    // Failures are logged as CannotSaveFile and are not rethrown.
                    Logger.Log(new CannotSaveFile(path, exception));
                }
            }
        }
    }
}
