using System.Collections.Generic;
using System.Linq;
using File = Most.Game.Model.Raw.File;
using Most.Game.Model;

namespace Most.Game.Factory.Model
{
    public static class Files
    {
        /// <summary>
        /// Null input yields an empty set; duplicate file names throw.
        /// </summary>
        public static Most.Game.Model.Files Generate(IEnumerable<File> rawFiles)
        {
            Most.Game.Model.Files files = new Most.Game.Model.Files();

            if (rawFiles != null)
            {
                foreach (var rawFile in rawFiles)
                {
                    files.Add(rawFile.Name, rawFile.Size);
                }
            }

            return files;
        }

        /// <summary>
        /// Returns null for null input so the client XML can keep the list absent.
        /// </summary>
        public static List<File> Generate(Most.Game.Model.Files files)
        {
            List<File> rawFiles = null;

            if (files != null)
            {
                rawFiles = new List<File>();

                //Для избежания формирования разных XML-ек для одинаковых конфигураций локальных клиентов
                //объекты содержимого окна сначала упорядочиваются по полю File.Name, потом на их основе
                //формируются объекты для последующей сериализации, тем самым заведомо исключается неопределённость 
                //в XML-е, опреляемая неопределённостью перебора элементов в конкретных коллекциях

                foreach (var file in files.OrderBy(x => x.Key))
                {
                    rawFiles.Add(new File { Name = file.Key, Size = file.Value });
                }
            }

            return rawFiles;
        }
    }
}
