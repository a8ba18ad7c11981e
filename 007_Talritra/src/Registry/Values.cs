/*
 * Maps the registry locations the program reads onto nested static classes whose nesting follows
 * the key path, and reads string values from them. Each class's Key is built from its parent's
 * Key, so CurrentUser.Software.Valve.Steam.Key is Software\Valve\Steam. The hive comes from the
 * outermost class, CurrentUser or LocalMachine. Value and the named properties pass hive, key path
 * and value name to Computer.GetValue, which opens the key for reading and returns the string or
 * null. No member here writes to the registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.AccessControl;

using Microsoft.Win32;

namespace Talritra.Registry
{
    /// <summary>
    /// Keys under HKEY_CURRENT_USER; this hive is passed with each nested path to
    /// Computer.GetValue.
    /// </summary>
    public static class CurrentUser
    {
        public static readonly RegistryHive Key = RegistryHive.CurrentUser;

        /// <summary>
        /// Раздел базы данных реестра для HKEY_CURRENT_USER \ Software верхнего уровня.
        /// </summary>
        public static class Software
        {
            public const string Key = "Software";

            public static class Talritra
            {
                public static string Key = $@"{Software.Key}\Talritra";

                public static class ErrorMonitor
                {
                    /// <summary>
                    /// A nested class's static fields are initialized before its first use, and
                    /// reading Talritra.Key initializes that class first, so the composed path is
                    /// complete before HardwareId runs.
                    /// </summary>
                    public static string Key = $@"{Talritra.Key}\Error Monitor";

                    /// <summary>
                    /// Reads hardware_id from Software\Talritra\Error Monitor, or null if the key
                    /// or value is missing or not stored as a plain string.
                    /// </summary>
                    public static string HardwareId
                    {
                        get
                        {
                            return Computer.GetValue(Registry.CurrentUser.Key, Key, "hardware_id");
                        }
                    }
                }
            }

            public static class Valve
            {
                public static string Key = $@"{Software.Key}\Valve";

                public static class Steam
                {
                    public static string Key = $@"{Valve.Key}\Steam";

                    public static string Path
                    {
                        get
                        {
                            // SteamPath under Software\Valve\Steam; null if it is absent or not
                            // stored as REG_SZ.
                            return Computer.GetValue(Registry.CurrentUser.Key, Key, "SteamPath");
                        }
                    }
                }
            }

            public static class Microsoft
            {
                public static string Key = $@"{Software.Key}\Microsoft";

                public static class Windows
                {
                    public static string Key = $@"{Microsoft.Key}\Windows";

                    public static class CurrentVersion
                    {
                        public static string Key = $@"{Windows.Key}\CurrentVersion";

                        public static class Uninstall
                        {
                            public static string Key = $@"{CurrentVersion.Key}\Uninstall";

                            /// <summary>
                            /// Games the VK Play game center installs for the user: one Uninstall
                            /// subkey per game, named by the game's id, holding its InstallLocation.
                            /// </summary>
                            public static class VkPlayGameCenterGame
                            {
                                public const string InstallLocation = "InstallLocation";

                                /// <summary>
                                /// Reads InstallLocation from the Uninstall subkey named by id, for
                                /// example id 12 gives
                                /// Software\Microsoft\Windows\CurrentVersion\Uninstall\12 under the
                                /// current user; the id is inserted as given.
                                /// </summary>
                                public static string GamePathById(string id)
                                {
                                    return Computer.GetValue(Registry.CurrentUser.Key, $@"{Uninstall.Key}\{id}", InstallLocation);
                                }
                            }
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Keys under HKEY_LOCAL_MACHINE, which Computer.GetValue reads in the 64-bit view on 64-bit
    /// Windows.
    /// </summary>
    public static class LocalMachine
    {
        public static readonly RegistryHive Key = RegistryHive.LocalMachine;

        /// <summary>
        /// Корневая группа реестра для компьютерных настроек операционной системы и программного обеспечения.
        /// </summary>
        public static class Software
        {
            public const string Key = @"SOFTWARE";

            public static class Microsoft
            {
                public static string Key = $@"{Software.Key}\Microsoft";

                public static class Windows
                {
                    public static string Key = $@"{Microsoft.Key}\Windows";

                    public static class CurrentVersion
                    {
                        public static string Key = $@"{Windows.Key}\CurrentVersion";

                        public static class Uninstall
                        {
                            public static string Key = $@"{CurrentVersion.Key}\Uninstall";

                            public static class Most
                            {
                                /// <summary>
                                /// A fixed Uninstall subkey holding the InstallLocation and
                                /// DisplayVersion values read below.
                                /// </summary>
                                public static string Key = $@"{Uninstall.Key}\" + "{81844157-B508-47FB-A886-CF02EC1FB8AE}_is1";

                                public static class InstallLocation
                                {
                                    public const string Key = "InstallLocation";

                                    public static string Value
                                    {
                                        get
                                        {
                                            // Inside this property, Key resolves to the nested
                                            // InstallLocation.Key, the value name, while Most.Key
                                            // supplies the key path; DisplayVersion works the same
                                            // way.
                                            return Computer.GetValue(LocalMachine.Key, Most.Key, Key);
                                        }
                                    }
                                }

                                public static class DisplayVersion
                                {
                                    public const string Key = "DisplayVersion";

                                    public static string Value
                                    {
                                        get
                                        {
                                            return Computer.GetValue(LocalMachine.Key, Most.Key, Key);
                                        }
                                    }
                                }
                            }

                            public static class Steam
                            {
                                /// <summary>
                                /// Do not change this! It can brake registry!
                                /// </summary>
                                public static string Key = $@"{Uninstall.Key}";

                                public static class Korabli
                                {
                                    /// <summary>
                                    /// Gives ...\Uninstall\Steam App 552990. ApplicationId can be
                                    /// used above its declaration because it is a const, fixed at
                                    /// compile time rather than by static initialization order.
                                    /// </summary>
                                    public static string Key = Steam.Key + @"\Steam App " + ApplicationId;

                                    public const string ApplicationId = "552990";

                                    public static class InstallLocation
                                    {
                                        public const string Key = "InstallLocation";

                                        public static string Value
                                        {
                                            get
                                            {
                                                // Korabli.Key is the key path, and the inner Key is
                                                // the value name InstallLocation.
                                                return Computer.GetValue(LocalMachine.Key, Korabli.Key, Key);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            public static class Talritra
            {
                public static string Key = $@"{Software.Key}\Talritra";

                public static class Most
                {
                    public static string Key = Talritra.Key + @"\Most Korabli";

                    public static class Data
                    {
                        /// <summary>
                        /// Computed on every read, unlike the sibling static fields, giving
                        /// SOFTWARE\Talritra\Most Korabli\Data.
                        /// </summary>
                        public static string Key
                        {
                            get
                            {
                                return Most.Key + @"\Data";
                            }
                        }

                        public static class Id
                        {
                            public const string Key = "Id";

                            public static string Value
                            {
                                get
                                {
                                    // Id and Path are both read from the Data key; Key here
                                    // resolves to the innermost class and is the value name.
                                    return Computer.GetValue(LocalMachine.Key, Data.Key, Key);
                                }
                            }
                        }

                        public static class Path
                        {
                            public const string Key = "Path";

                            public static string Value
                            {
                                get
                                {
                                    return Computer.GetValue(LocalMachine.Key, Data.Key, Key);
                                }
                            }
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Reads values from registry keys opened for reading, turning every failure into null or an
    /// empty result instead of an exception.
    /// </summary>
    public static class Computer
    {
        /// <summary>
        /// The the requested permission levels.
        /// </summary>
        private const RegistryKeyPermissionCheck PermissionCheck = RegistryKeyPermissionCheck.ReadSubTree;

        /// <summary>
        /// The requested access rights.
        /// </summary>
        private const RegistryRights Rights = RegistryRights.ExecuteKey;


        /// <summary>
        /// Returns the value only when it is stored as REG_SZ; an expandable string, a
        /// multi-string, a number, or a missing key or value gives null. A missing value name makes
        /// GetValueKind throw, and the catch turns that into null.
        /// </summary>
        public static string GetValue(RegistryHive registryHive, string path, string name)
        {
            string value = null;
            try
            {
                // The 64-bit view on 64-bit Windows makes a 32-bit process read the same keys a
                // 64-bit one sees, rather than the redirected WOW6432Node branch.
                RegistryKey subKey = RegistryKey.OpenBaseKey(registryHive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                RegistryKey key = subKey.OpenSubKey(path, PermissionCheck, Rights);
                if (key != null)
                {
                    if (key.GetValueKind(name) == RegistryValueKind.String)
                    {
                        value = key.GetValue(name) as string;
                    }
                    else
                    {
                        value = null;
                    }
                }
                else
                {
                    // OpenSubKey also returns null for a key that does not exist, so this trace
                    // line appears in that case too.
                    Trace.WriteLine($"Access denies: {registryHive}/{path}");
                }
            }
            catch
            {
                value = null;
            }

            return value;
        }

        /// <summary>
        /// Opens path under the given key with no view selection, unlike GetValue, and maps every
        /// value name to its value as a string, storing null for non-string values. An exception
        /// stops the loop, and the values collected so far are returned.
        /// </summary>
        public static Dictionary<string, string> GetValues(RegistryKey registryKey, string path)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            try
            {
                RegistryKey key = registryKey.OpenSubKey(path, PermissionCheck, Rights);
                if (key != null)
                {
                    // ReSharper disable once AssignNullToNotNullAttribute
                    foreach (string name in key.GetValueNames())
                    {
                        values.Add(name, key.GetValue(name) as string);
                    }
                }
                else
                {
                    Trace.WriteLine($"Access denies: {registryKey}/{path}");
                }
            }
            catch
            {
            }

            return values;
        }
    }
}
