/*
 * Converts between the on-disk cache and Model.Configurations. Deserialize reads the
 * .Configurations index, then reads each listed version's configuration, localizations,
 * transactions, additions and updates files, checks them with Verifier.Configurations and builds
 * one model per version through Factory. After all versions are loaded, it reconciles the user's
 * saved record of updated modifications with the newest update times and saves the record again
 * when it changes. Serialize works the other way: it writes every version's files and then writes
 * the index. The shared state is configurations.UpdatedModifications, which is read from json
 * during loading and then changed by the check.
 */
using System.Linq;

namespace Most.Configuration.Storage
{
    public static class Configurations
    {
        /// <summary>
        /// Returns null when the index file is missing or cannot be read. A failed verification is
        /// not caught here, so its exception reaches the caller and no partial result is returned.
        /// </summary>
        public static Model.Configurations Deserialize()
        {
            Model.Configurations configurations = null;
            var rawConfigurations = Raw.Configurations.Deserialize();
            if(rawConfigurations != null)
            {
                configurations = new Model.Configurations();
                // Computed once from the whole index before the loop, so every version's model
                // gets the same expected release date.
                var releaseExpectedDate = Factory.Releases.ExpectedDate.Generate(rawConfigurations);

                foreach (var rawConfiguration in rawConfigurations)
                {
                    var version = rawConfiguration.Version;
                    var releases = rawConfiguration.Releases;
                    // The Configuration, Localizations and Additions readers return null when the
                    // file is missing or cannot be read. The verifier below then turns that null
                    // into FileNotFound.
                    var configuration = Raw.Configuration.Deserialize(version);
                    var localizations = Raw.Localizations.Deserialize(version);
                    var transactions = Raw.Transactions.Deserialize(version);
                    var additions = Raw.Additions.Deserialize(version);
                    var updates = Raw.Updates.Deserialize(version);

                    // Must run before Generate. It rejects a null or version-mismatched file, a
                    // transaction count that differs from the index, or an addition that names
                    // something not in the configuration. Updates is not passed in, so it is not
                    // checked here.
                    Verifier.Configurations.Verify(rawConfiguration, configuration, localizations, transactions, additions);
                    var model = Factory.Configuration.Generate(releases, releaseExpectedDate, configuration, localizations, transactions, additions, updates);
                    
                    // Получаем список обновленных модификаций из json
                    Talritra.Logger.Log($"Получаем список обновленных модификаций версии {version} из json");
                    // This is assigned again on every pass, so after the loop it holds the record
                    // read for the last version in the index's order.
                    configurations.UpdatedModifications = Raw.UpdatedModifications.Deserialize(version);
                    Talritra.Logger.Log($"Получен список обновленных модификаций из json - модов в версии: {configurations.UpdatedModifications.UpdatedModificationsCount}/отображаем пользователю: {configurations.UpdatedModifications.UnseenUpdatedModifications.Count}");

                    configurations.Add(model);
                }

                // Проверяем конфигурации на обновленные модификации
                CheckConfigurationsForUpdatedModifications(configurations);
            }
            // Null exactly when the index could not be read. Otherwise it is a collection with one
            // model per index entry.
            return configurations;
        }

        /// <summary>
        /// Does nothing for null input. The per-version files are written inside the loop, and the
        /// index is written only after the loop finishes.
        /// </summary>
        public static void Serialize(Model.Configurations configurations)
        {
            if(configurations != null)
            {
                var rawConfigurations = new Model.Raw.Configurations();
                foreach (var configuration in configurations.Values)
                {
                    var version = configuration.Version;

                    // The Transactions count stored here is the value that Verifier.Transactions
                    // later compares against the number of entries in the .Transactions file.
                    rawConfigurations.Add(new Model.Raw.Configurations.Configuration()
                    {
                        Version = version,
                        Transactions = configuration.Transactions.Count,
                        Releases = Factory.Releases.Generate(configuration.Releases)
                    });

                    var rawConfguration = Factory.Configuration.Generate(configuration);
                    var rawLocalizations = Factory.Localization.Generate(configuration);
                    var rawTransactions = Factory.Transactions.Generate(configuration);
                    var rawAdditions = Factory.Additions.Generate(configuration);
                    var rawUpdates = Factory.Updates.Generate(configuration);

                    
                    Raw.Configuration.Serialize(rawConfguration);
                    Raw.Localizations.Serialize(rawLocalizations);
                    Raw.Transactions.Serialize(rawTransactions);
                    Raw.Additions.Serialize(rawAdditions);
                    // Updates is the only writer here that also receives the version as a separate
                    // argument; the others take the version from the model itself.
                    Raw.Updates.Serialize(rawUpdates, version);
                }
                // Written after every version folder exists, so the index never lists a version
                // whose files have not been written.
                Raw.Configurations.Serialize(rawConfigurations);
            }
        }

        /// <summary>
        /// Проверяем конфигурации на наличие обновленных модификаций
        /// </summary>
        private static void CheckConfigurationsForUpdatedModifications(Model.Configurations configurations)
        {
            // Any exception is logged and stops processing of the remaining configurations, but
            // loading still returns normally. This includes a version string that System.Version
            // cannot parse when it is used at the IsEmpty check.
            try
            {
                Talritra.Logger.Log("Проверяем обновленные модификации");

                var userInfo = configurations.UpdatedModifications;

                // Находим последнюю конфигурацию по версии (как System.Version)
                var latestVersion = configurations.Keys.Select(ver =>
                {
                    // Keys are compared as System.Version, not as strings, so "1.10" ranks above
                    // "1.2". A key that cannot be parsed becomes 0.0 and ranks lowest.
                    return System.Version.TryParse(ver, out var version) ? version : new System.Version();
                }).OrderBy(version => version).LastOrDefault();

                foreach (var configuration in configurations.Values)
                {
                    // A configuration without any updated modifications has nothing to merge into
                    // the user's record.
                    if (configuration.Updates is null || configuration.Updates.UpdatedModifications is null || configuration.Updates.UpdatedModifications.Count == 0)
                    {
                        Talritra.Logger.Log($"Конфигурация {configuration.Version} не содержит обновленных модификаций - идем к следующей");
                        continue;
                    }

                    // When the user has no stored record, only the newest version is used to start
                    // one. When a record exists, every version with updated modifications goes on
                    // to the date checks below.
                    if (userInfo.IsEmpty && !latestVersion.Equals(new System.Version(configuration.Version)))
                    {
                        // Если у пользователя отсутствует информация об обновленных модах - пропускаем не последнюю конфигурацию
                        Talritra.Logger.Log($"Конфигурация {configuration.Version} не самая последняя (последняя - {latestVersion}). Идем к следующей");
                        continue;
                    }

                    // Получаем последнее обновление из списка обновлений
                    var lastUpdateTime = GetLastUpdateTimeFromUpdates(configuration.Updates);
                    // This formatted string is both logged and stored as userInfo.DateTime, so the
                    // saved time keeps only whole seconds.
                    var lastUpdateFormattedDate = lastUpdateTime.ToString("dd.MM.yyyy HH:mm:ss");
                    Talritra.Logger.Log($"Найдена дата последнего изменения в списке обновлений .Updates - {lastUpdateFormattedDate}");

                    // пытаемся найти информацию об обновленных модах у пользователя
                    if (!string.IsNullOrEmpty(userInfo.DateTime) && userInfo.Time is var userTime && userTime > lastUpdateTime)
                    {
                        // Если у пользователя дата больше даты из списка - продолжаем
                        Talritra.Logger.Log($"Обновления в конфигурации {configuration.Version} младше чем у списка обновленных модов");
                        continue;
                    }

                    // An equal time means these updates were already merged on an earlier load.
                    if (!string.IsNullOrEmpty(userInfo.DateTime) && userInfo.Time == lastUpdateTime)
                    {
                        // Если у пользователя дата равна дате из списка - продолжаем
                        Talritra.Logger.Log($"Обновления в конфигурации {configuration.Version} имеют ту же версию что и у списка обновленных модов");
                        continue;
                    }

                    // Если у пользователя дата меньше даты из списка - записываем дату из списка
                    if (userInfo.IsEmpty || !userInfo.Version.Equals(configuration.Version, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Reset runs only when the version changes. For example, if the record
                        // says 2.0 and configuration 2.0 has a later update time, the new
                        // modifications are added to the existing list. For configuration 2.1, the
                        // list is cleared first.
                        var oldVersion = userInfo.IsEmpty ? "*Отсутствует*" : userInfo.Version;
                        Talritra.Logger.Log($"Версии списка обновленных модов отличаются - старая версия: {oldVersion}/ новая версия: {configuration.Version}. Сбрасываем список обновленных модификаций перед новой версией");

                        userInfo.Reset(); // Обнуляем только если версия новая
                    }

                    userInfo.AddModifications(configuration.Updates.UpdatedModifications);

                    Talritra.Logger.Log($"Устанавливаем версию списка обновленных модов как {configuration.Version}");
                    userInfo.Version = configuration.Version;

                    Talritra.Logger.Log($"Устанавливаем дату списка обновленных модов как {lastUpdateFormattedDate}");
                    userInfo.DateTime = lastUpdateFormattedDate;

                    // Сохраняем изменения
                    Talritra.Logger.Log("Сохраняем список обновленных модов в json");
                    // The record is saved once for each configuration that reaches this point, so
                    // in one load it may be written several times, once per version.
                    Raw.UpdatedModifications.Serialize(userInfo);
                    Talritra.Logger.Log("Список обновленных модов сохранен в json");
                }
            }
            catch (System.Exception exception)
            {
                Talritra.Logger.Log("Ошибка при проверке конфигураций на обновленные модификации", exception);
            }
        }

        /// <summary>
        /// Получает последнюю дату обновлений из модели
        /// </summary>
        /// <param name="updates"></param>
        /// <returns></returns>
        private static System.DateTime GetLastUpdateTimeFromUpdates(Model.Updates updates)
        {
            // Returns DateTime.MinValue for null or empty updates and on any exception. Because of
            // that, any stored record time is later and the configuration is skipped at the first
            // date check.
            try
            {
                if (updates is null || updates.Count == 0)
                {
                    Talritra.Logger.Log("В конфигурации .Updates отсутствуют данные или список пустой");
                    return System.DateTime.MinValue;
                }

                Talritra.Logger.Log("Ищем последние изменения в списке обновлений .Updates");
                // The newest UpdateDateTime across all entries in the updates collection.
                return updates.Values.Max(update => update.UpdateDateTime);
            }
            catch (System.Exception exception)
            {
                Talritra.Logger.Log("Не удалось получить DateTime из списка .Updates", exception);
                return System.DateTime.MinValue;
            }
        }
    }
}
