using Talritra;
using Talritra.Model;
using Most.Configuration.Model;
using Most.Engine.Factory.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Most.Engine.Model
{
    /// <summary>
    /// Модель клиента игры с расширенными функциями
    /// </summary>
    public class Client : Talritra.Model.Client
    {
        private bool isReadOnly;
        private Most.Configuration.Model.Configuration configuration;

        /// <summary>
        /// Reachable only through GetEmptyClient.
        /// </summary>
        private Client() : base() { }

        public Client(Talritra.Model.Client client) : base(client) { }
        static public Client GetEmptyClient()
        {
            return new Client();
        }

        #region  Properties

        /// <summary>
        /// A null part becomes an empty string, which leaves doubled spaces in the title.
        /// </summary>
        public string Title { get { return Abbreviation + " " + Realm + " " + Version; } }
        /// <summary>
        /// Emptiness depends on Path alone.
        /// </summary>
        public bool IsEmpty { get { return string.IsNullOrEmpty(Path); } }


        /// <summary>
        /// Только для чтения
        /// </summary>
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                // ReadOnly is rebuilt before the event is raised, so handlers see the new state.
                // Setting the same value does nothing.
                if (isReadOnly != value)
                {
                    isReadOnly = value;
                    Factory.Model.Modifications.Selected.ReadOnly.Build(this);
                    NotifyModificationsUpdated();
                }
            }
        }

        /// <summary>
        /// Конфигурация клиента
        /// </summary>
        public Most.Configuration.Model.Configuration Configuration
        {
            get { return configuration; }
            set
            {
                // Transactions are regenerated first, then Selected is rebuilt, then the event is
                // raised. A null configuration passes null transactions to Generate.
                if (configuration != value)
                {
                    configuration = value;
                    Transactions = Factory.Model.Client.ClientTransactions.Generate(configuration?.Transactions);
                    Factory.Model.Modifications.Selected.Build(this);
                    ConfigurationChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Событие изменения конфигурации клиента
        /// </summary>
        public event EventHandler<Most.Configuration.Model.Configuration> ConfigurationChanged;

        /// <summary>
        /// Транзакции клиента
        /// </summary>
        public ClientTransactions Transactions { get; set; }

        #region ClientTransactions

        /// <summary>
        /// Транзакции установки модов
        /// </summary>
        public class ClientTransactions
        {
            /// <summary>
            /// Callers compare against these after upper-casing. Only the backslash separator is
            /// recognised.
            /// </summary>
            private static class DestinationConstants
            {
                public const string Mods = "MODS";
                public const string ResMods = "RES_MODS";
                public const string ModsVersion = "MODS\\VERSION";
                public const string ResModsVersion = "RES_MODS\\VERSION";
            }

            /// <summary>
            /// All three maps are keyed by the same path and filled together by Add. They use the
            /// default case-sensitive comparer, which is why paths must be normalised.
            /// </summary>
            private Dictionary<string, int> indexes = new Dictionary<string, int>();
            private Dictionary<string, long> sizes = new Dictionary<string, long>();
            private Dictionary<string, string> destinations = new Dictionary<string, string>();

            /// <summary>
            /// Добавляет транзакцию в список. Обратите внимание - путь должен быть нормализован!
            /// </summary>
            /// <param name="path">Нормализованный путь к объекту транзакции.</param>
            /// <param name="index">Номер транзакции.</param>
            /// <param name="size">Размер объекта транзакции.</param>
            /// <param name="destination">Назначение транзакции.</param>
            public void Add(string path, int index, long size, string destination)
            {
                // A null path is ignored. A repeated path overwrites all three values.
                if (path != null)
                {
                    indexes[path] = index;
                    sizes[path] = size;
                    destinations[path] = destination;
                }
            }

            /// <summary>
            /// Возвращает путь к объекту транзакции по её номеру. 
            /// Если объект транзакции отсутствует - вернет null.
            /// </summary>
            /// <param name="index">Номер транзакции.</param>
            /// <returns>Путь к объекту транзакции или null.</returns>
            public string PathFromIndex(int index)
            {
                // Linear scan. When several paths share one index, which path is returned depends
                // on dictionary enumeration order.
                if (!indexes.Values.Contains(index))
                    return null;
                return indexes.FirstOrDefault(x => x.Value == index).Key;
            }

            /// <summary>
            /// Возвращает назначение транзакции в виде элемента перечисления TransactionDestination.
            /// Если транзакция отсутствует - вернет res_mods_version_folder.
            /// </summary>
            /// <param name="path">Нормализованный путь к объекту транзакции.</param>
            /// <returns>Назначение транзакции или res_mods_version_folder.</returns>
            public Most.Modification.Model.TransactionDestination DestinationOf(string path)
            {
                // TryGetValue sets destination to null on a miss. Missing and unknown values both
                // decode to res_mods_version_folder.
                string destination = "";
                if (!string.IsNullOrEmpty(path))
                    destinations.TryGetValue(path, out destination);
                return DecodeTransactionDestination(destination);
            }

            /// <summary>
            /// Возвращает номер транзакции или 0, если транзакция отсутствует.
            /// </summary>
            /// <param name="path">Нормализованный путь к объекту транзакции.</param>
            /// <returns>Номер транзакции или 0.</returns>
            public int IndexOf(string path)
            {
                // 0 also means "not found", so a stored index of 0 cannot be told apart from a
                // missing path.
                int index = 0;
                if (!string.IsNullOrEmpty(path))
                    indexes.TryGetValue(path, out index);
                return index;
            }

            /// <summary>
            /// Возвращает размер объекта транзакции или 0, если транзакция отсутствует.
            /// </summary>
            /// <param name="path">Нормализованный путь к объекту транзакции.</param>
            /// <returns>Размер транзакции или 0.</returns>
            public long SizeOf(string path)
            {
                long size = 0;
                if (!string.IsNullOrEmpty(path))
                    sizes.TryGetValue(path, out size);
                return size;
            }

            /// <summary>
            /// Преобразует строковое значение назначения в элемент перечисления TransactionDestination
            /// </summary>
            /// <param name="destination">Строковое значение назначения транзакции.</param>
            /// <returns>Элемент перечисления TransactionDestination.</returns>
            private static Most.Modification.Model.TransactionDestination DecodeTransactionDestination(string destination)
            {
                // Matching ignores case, so "mods\\version" gives mods_version_folder. "MODS/VERSION" or
                // any other unknown string falls back to res_mods_version_folder.
                if (string.IsNullOrEmpty(destination))
                    return Most.Modification.Model.TransactionDestination.res_mods_version_folder;

                // Сравниваем с константами вместо хардкоднутых строк
                switch (destination.ToUpperInvariant())
                {
                    case DestinationConstants.ModsVersion:
                        return Most.Modification.Model.TransactionDestination.mods_version_folder;
                    case DestinationConstants.Mods:
                        return Most.Modification.Model.TransactionDestination.mods_outside_version_folder;
                    case DestinationConstants.ResModsVersion:
                        return Most.Modification.Model.TransactionDestination.res_mods_version_folder;
                    case DestinationConstants.ResMods:
                        return Most.Modification.Model.TransactionDestination.res_mods_outside_version_folder;
                    default:
                        return Most.Modification.Model.TransactionDestination.res_mods_version_folder;
                }
            }
        }

        #endregion

        /// <summary>
        /// Установленные на данный клиент модификации
        /// </summary>
        public Modifications Modifications { get; set; }

        /// <summary>
        /// Событие изменения установленных на данный клиент модификаций
        /// </summary>
        public event EventHandler<Modifications> ModificationsUpdated;

        /// <summary>
        /// Вызывает событие о том, что    модификации обновлены
        /// </summary>
        public void NotifyModificationsUpdated()
        {
            // Dispatcher.Invoke blocks until the handlers finish on the UI thread. Without a WPF
            // Application the event is not raised at all.
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                ModificationsUpdated?.Invoke(this, Modifications);
            });
        }
        /// <summary>
        /// Настройки клиента
        /// </summary>
        public Settings Settings { get; set; }

        #region Launcher

        // Проверяем наличие лаунчера
        public bool HasLauncher => Platform != PlatformType.Custom;

        // Получаем путь к лаунчеру    
        public string LauncherPath
        {
            get
            {
                // Returns null for None and for any platform not listed.
                switch (Platform)
                {
                    case PlatformType.TalritraGameCenter:
                        return TalritraGameCenter.Executable.FullPath;
                    case PlatformType.BASE:
                        return BASEGameCenter.Executable.FullPath;
                    case PlatformType.Steam:
                        return Steam.Executable.FullPath;
                    case PlatformType.VKPlay:
                        return VkPlayGameCenter.Executable.FullPath;
                    default:
                        return null;
                }
            }
         }

        #endregion Launcher

        /// <summary>
        /// Needs Modifications and its Actual set, or this throws. Returns installed names that the
        /// configuration's groups do not produce.
        /// </summary>
        public IEnumerable<string> GetModificationsNames()
        {
            var actualNames = Modifications.Actual.Names;
            var configurationNames = Most.Configuration.Factory.Groups.Names.Generate(Configuration);
            return actualNames.Except(configurationNames);
        }

        #endregion Properties
    }
}
