/*
 * Builds HTML for an updates view from the active client's configuration updates, and relays
 * configuration, language and main-window changes as its own events. Assigning Clients wires these
 * subscriptions, and OnActiveChanged moves the configuration handler between clients. HTMLFull and
 * HTMLShort fill an embedded template, while HTMLWelcome loads a culture-specific embedded page.
 */
using Talritra.Application;
using Talritra.Application.Model;
using Most.Configuration.Model;
using Most.Engine.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;

namespace Most.UI.ViewModel
{
    public class UpdatesViewModel
    {
        public event EventHandler<Configuration.Model.Configuration> ConfigurationChanged;
        public event EventHandler<string> LanguageChanged;
        public event EventHandler<Window> WindowChanged;

        /// <summary>
        /// The tracked active client is the one whose ConfigurationChanged handler is attached,
        /// kept so it can be detached on a switch.
        /// </summary>
        private Clients gClients;
        private Client gActiveClient;
        private enum HTMLType { Full, Short}

        public MainWindowOptions WindowOptions { get; set; }
        public Clients Clients
        {
            get
            {
                return gClients;
            }
            set
            {
                gClients = value;
                gClients.ActiveChanged += (s, e) => OnActiveChanged(s, e);

                // An already active client gets the configuration handler now, without waiting for
                // an ActiveChanged event.
                if (gClients.Active != null)
                {
                    gActiveClient = gClients.Active;
                    gActiveClient.ConfigurationChanged += OnConfigurationChanged;
                }

                Talritra.Application.Language.NameChanged += (s, e) => OnLanguageChanged(s, e);

                _currentApp.MainWindow.WindowChanged += OnWindowChanged;
            }
        }
        public Client Client => Clients?.Active;

        public string HTMLFull
        {
            get
            {
                if (Client != null)
                {
                    var updates = GetUpdates(HTMLType.Full);

                    return GenerateHTML(updates);
                }

                // Without an active client the full view is an empty HTML document rather than an
                // empty string.
                return "<HTML></HTML>";
            }
        }

        public string HTMLShort
        {
            get
            {
                if (Client != null)
                {
                    var updates = GetUpdates(HTMLType.Short);

                    // No recent updates yields an empty string instead of a template with no rows.
                    if (updates.Count <= 0)
                    {
                        return "";
                    }

                    return GenerateHTML(updates);
                }

                return "";
            }
        }

        public string HTMLWelcome
        {
            get
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Takes the part after the first hyphen of the culture name, e.g. "en-US" gives
                // "US" and resource welcome_US.html.
                var culture = Talritra.Application.Language.Current.Name.Split('-')[1];

                string html;
                using (Stream stream = assembly.GetManifestResourceStream($"Most.UI.Resources.Settings.welcome_{culture}.html"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    html = reader.ReadToEnd();
                }

                    // The welcome page is returned only when LastExitTime lies more than ten years
                    // before now, e.g. DateTime.MinValue; otherwise the result is empty.
                    if (WindowOptions.LastExitTime < DateTime.Now.AddYears(-10))
                    {
                        return html;
                    }

                return "";
            }
        }

        private List<Update> GetUpdates(HTMLType vHTMLType)
        {
            var updatesList = new List<Update>();

            if (Clients.Active != null && Clients.Active.Configuration != null)
            {
                foreach (var config in Clients.Active.Configuration.Updates.Values)
                {
                    if (vHTMLType == HTMLType.Full)
                    {
                        updatesList.Add(config);
                    }
                    else if (vHTMLType == HTMLType.Short)
                    {
                        // Short mode keeps an update only when LastExitTime is within the last ten
                        // years and the update's UpdateDateTime is later. An exit time further
                        // back therefore yields no short updates, the opposite of HTMLWelcome's
                        // test.
                        if (WindowOptions.LastExitTime > DateTime.Now.AddYears(-10))
                        {
                            if (config.UpdateDateTime > WindowOptions.LastExitTime)
                            {
                                updatesList.Add(config);
                            }
                        }
                    }
                }
            }

            return updatesList;
        }

        private string GenerateHTML(List<Update> vUpdates)
        {
            var assembly = Assembly.GetExecutingAssembly();
            
            string html;
            using (Stream stream = assembly.GetManifestResourceStream("Most.UI.Resources.Settings.updatesHTML.html"))
            using (StreamReader reader = new StreamReader(stream))
            {
                html = reader.ReadToEnd();
            }

            var content = new StringBuilder();

            if (Clients.Active != null && Clients.Active.Configuration != null)
            {
                var currentLanguage = Talritra.Application.Language.Current.Name;

                for (int l = 0; l < vUpdates.Count; ++l)
                {
                    var update = vUpdates[l];

                        // Each update maps language names to entries; the current language's HTML
                        // is used if present, else the first entry.
                        if (update.ContainsKey(currentLanguage))
                        {
                            content.Append(update[currentLanguage].HTML.Trim());
                        }
                        else
                        {
                            content.Append(update.Values.First().HTML.Trim());
                        }

                    // A spacer row follows every update, including the last.
                    content.Append($@"<tr><td><br><br><br></td></tr>");
                }
            }

            // Every %TABLEROWS% occurrence receives the joined rows; with no updates it is simply
            // removed.
            return html.Replace("%TABLEROWS%", content.ToString());
        }

        private void OnConfigurationChanged(object sender, Configuration.Model.Configuration e)
        {
            ConfigurationChanged?.Invoke(this, e);
        }

        private void OnLanguageChanged(object sender, string e)
        {
            LanguageChanged?.Invoke(this, e);
        }

        private void OnActiveChanged(object sender, Client e)
        {
            if (gActiveClient != null)
            {
                gActiveClient.ConfigurationChanged -= OnConfigurationChanged;
            }

            // Tracks the new client before subscribing, then raises ConfigurationChanged with its
            // configuration so listeners catch up; nothing is raised when no client is active.
            gActiveClient = gClients.Active;

            if (gClients.Active != null)
            {
                gClients.Active.ConfigurationChanged += OnConfigurationChanged;
                ConfigurationChanged?.Invoke(this, gClients.Active.Configuration);
            }
        }

        private void OnWindowChanged(object sender, Window e)
        {
            WindowChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Resolved from the service locator on each access.
        /// </summary>
        private CurrentApplication _currentApp { get { return (CurrentApplication)Talritra.ServiceLocator.GetService<CurrentApplication>(); } }
    }
}
