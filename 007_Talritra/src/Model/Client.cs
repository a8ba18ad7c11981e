/*
 * Describes one installed game client. IsActiveChanged is raised only when the IsActive value
 * actually changes.
 */
using System;
using Talritra.Model;

namespace Talritra.Model
{
    public class Client
    {
        public const string DefaultRealm = "RU";
        public Client() { }
        /// <summary>
        /// Strings and the platform value are shared, while executables, runner and extensions are
        /// cloned, so changing those objects on the copy leaves the source alone. All three must be
        /// non-null.
        /// </summary>
        public Client(Client client)
        {
            Abbreviation = client.Abbreviation;
            Platform = client.Platform;
            Version = client.Version;
            Realm = client.Realm;
            Path = client.Path;
            Executables = (Executables)client.Executables.Clone();
            Runner = (Executable)client.Runner.Clone();
            Extensions = (Extensions)client.Extensions.Clone();
        }

        private bool isActive = false;

        public string Abbreviation { get; set; }
        public PlatformType Platform { get; set; }
        public string Version { get; set; }
        public string Realm { get; set; }
        public string Path { get; set; }
        public Executables Executables { get; set; }
        public Executable Runner { get; set; }
        public Extensions Extensions { get; set; }
        public event EventHandler<bool> IsActiveChanged;
        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    // Handlers receive the new value; setting the same value again raises nothing.
                    IsActiveChanged?.Invoke(this, value);
                }
            }
        }
    }
}
