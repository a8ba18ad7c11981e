/*
 * Reads and writes the application's configuration as XML at the path taken from the current
 * application's configuration. Deserialize always returns a model: a missing or unreadable file
 * yields a new one, read errors are logged, and EnsureConfiguration runs on either result.
 * Serialize overwrites the file, logs write errors and ignores null.
 */
using Talritra;
using Talritra.Application;
using Most.UI;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Most;

/// <summary>
/// Класс для работы с конфигурационным файлом приложения.
/// </summary>
public static class Storage
{
    /// <summary>
    /// One serializer is built once and reused for both directions.
    /// </summary>
    private static readonly XmlSerializer Serializer =
        new XmlSerializer(typeof(RawAppConfiguration));

    private static CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();
    public static string Path => ((AssemblyFileNameWithOtherExtension)_currentApp.Configuration).Path;

    // Чтение.
    public static RawAppConfiguration Deserialize()
    {
        RawAppConfiguration? model = null;

        // Если нет файла конфигурации, то модель не будет создана.
        if (File.Exists(Path))
        {
            try
            {
                using Stream stream = new FileStream(Path, FileMode.Open);
                model = (RawAppConfiguration)Serializer.Deserialize(stream);
            }
            catch (Exception ex)
            {
                model = null;
                Logger.Log(new CannotLoadFile(Path, ex));
            }
        }

        // Если модель не загружена, создаем новую.
        model ??= RawAppConfiguration.Create();
        model.EnsureConfiguration();

        return model;
    }

    // Запись.
    public static void Serialize(RawAppConfiguration model)
    {
        if (model != null)
        {
            try
            {
                // FileMode.Create replaces any existing file, truncating it before the new XML is
                // written.
                using (Stream stream = new FileStream(Path, FileMode.Create))
                {
                    Serializer.Serialize(stream, model, Talritra.Storage.Namespace.Serializer);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new CannotSaveFile(Path, ex));
            }
        }
    }
}
