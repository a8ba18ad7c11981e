/*
 * Reads and writes a hidden XML config holding the installed modification records, their timestamp
 * and the recorded file lists. Deserialize combines that config with file lists read from the
 * res_mods and mods folders. When the config is absent or unreadable, it falls back to a model
 * with no records. Serialize deletes any old config first and writes a new one only when there is
 * at least one modification, stamping the model with the current time.
 */
namespace Most.Modification.Storage
{
    using Logger = Talritra.Logger;
    using Most.Game.Model.Raw;
    using Most.Game.Storage.Model.Raw;
    using Most.Modification.Model;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Xml.Serialization;
    using Raw = Most.Game.Model.Raw;

    /// <summary>
    /// работает с файлом "Korabli.Most.Modifications.config"
    /// system logs
    /// system files "Korabli.Most.Files"
    /// system files "Korabli.Most.Files.Mods"
    /// GameClient folder
    /// ModsClient folder
    /// </summary>
    public static class Modifications
    {
        public const string FileName = "Korabli.Most.Modifications.config";

        [XmlRoot("Client")]
        public class Wrapper
        {
            /// <summary>
            /// дата создания файла
            /// </summary>
            [XmlAttribute]
            public DateTime Timestamp { get; set; }

            /// <summary>
            /// список установленных модификаций
            /// </summary>
            [XmlArray(IsNullable = true)]
            [XmlArrayItem("Modification")]
            [DefaultValue(null)]
            public List<Raw.Modification> Modifications { get; set; }

            /// <summary>
            /// фиксация ожидаемого списка файлов из res_mods
            /// </summary>
            [XmlArray(IsNullable = true)]
            [XmlArrayItem("File")]
            [DefaultValue(null)]
            public List<Raw.File> Files { get; set; }
            /// <summary>
            /// фиксация ожидаемого списка файлов модов из game version mods
            /// </summary>
            [XmlArray(IsNullable = true)]
            [XmlArrayItem("File")]
            [DefaultValue(null)]
            public List<Raw.File> ModsFiles { get; set; }
        }

        public static XmlSerializer Serializer = new XmlSerializer(typeof(Wrapper));

        public static Model.Modifications Deserialize(string resModsPath, string modsPath)
        {
            Model.Modifications model = null;
            // These lists are read from the folders themselves and become the actual lists; the
            // config supplies the expected ones.
            List<Raw.File> rawExpectedFiles = Most.Game.Storage.Model.Raw.Files.Deserialize(resModsPath);
            List<Raw.File> rawModsExpectedFiles = Most.Game.Storage.Model.Raw.Files.Deserialize(modsPath);
            string path = Talritra.Factory.Path.Combine(resModsPath, FileName);

            if (System.IO.File.Exists(path))
            {
                try
                {
                    // FileMode.Open without an access argument requests read-write access, so a
                    // file that cannot be opened that way ends up in the catch.
                    using (Stream stream = new FileStream(path, FileMode.Open))
                    {
                        Wrapper wrapper = (Wrapper)Serializer.Deserialize(stream);
                        // Argument mapping: saved Files go to res_mods expected, the two folder
                        // lists go to res_mods actual and mods actual, and saved ModsFiles go to
                        // mods expected.
                        model = Factory.Model.Modifications.Generate(
                            wrapper.Timestamp,
                            wrapper.Modifications,
                            wrapper.Files,
                            rawExpectedFiles,
                            rawModsExpectedFiles,
                            wrapper.ModsFiles
                        );
                    }
                }
                catch (Exception exeption)
                {
                    // Any open or parse failure is logged and then handled like a missing file.
                    Logger.Log(exeption);
                    model = null;
                }
            }

            // The fallback keeps the folder lists as the actual lists but has no records and no
            // saved expected lists.
            if (model == null)
                model = Factory.Model.Modifications.Generate(DateTime.UtcNow, null, null, rawExpectedFiles, rawModsExpectedFiles);

            return model;
        }

        public static void Serialize(string folderPath, Model.Modifications model)
        {
            string path = Talritra.Factory.Path.Combine(folderPath, FileName);
            // Removed first, so a null or empty model leaves no config behind.
            Talritra.Storage.File.Remove(path);

            if ((model?.Count ?? 0) > 0)
            {
                Talritra.Storage.Folder.Create(folderPath);

                using (Stream stream = new FileStream(path, FileMode.Create))
                {
                    // Set on the model itself, so the caller also sees the write time.
                    model.Timestamp = DateTime.UtcNow;
                    Wrapper wrapper = new Wrapper
                    {
                        Timestamp = model.Timestamp,
                        Modifications = Factory.Model.Modifications.Generate(model),
                        Files = Most.Game.Factory.Model.Files.Generate(model.Files.ResModsExpected),
                        ModsFiles = Most.Game.Factory.Model.Files.Generate(model.Files.ModsExpected)
                    };
                    // Modifications are written sorted by name. The conversion would give null
                    // only for an empty set, which this branch excludes.
                    Serializer.Serialize(stream, wrapper, Talritra.Storage.Namespace.Serializer);
                }
                // Runs after the using block has closed the stream.
                Talritra.Storage.File.Hide(path);
            }
        }
    }
}
