/*
 * XML-serializable form of the saved configuration, written under a root element named Model. It
 * mirrors AppConfiguration's three parts and adds a language attribute tied to the global language
 * setting. EnsureConfiguration replaces any missing part with an empty default.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Talritra;
using Talritra.Application;
using Talritra.Application.Model;
using Most.Game.Model.Raw;

namespace Most.UI
{
    [XmlRoot("Model")]
    public class RawAppConfiguration
    {
        private CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();

        [XmlIgnore]
        public AssemblyInfo AssemblyInfo => _currentApp.AssemblyInfo;

        /// <summary>
        /// With no assembly info this yields "Unknown." and with only a company it yields the
        /// company name followed by a dot.
        /// </summary>
        [XmlIgnore]
        public string Name => (AssemblyInfo?.Company ?? "Unknown") + "." + (AssemblyInfo?.Product ?? string.Empty);

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        [XmlAttribute]
        public string Language
        {
            // Reading and writing go straight to the global Language.Name, so deserializing this
            // attribute changes the application's language.
            get => global::Talritra.Application.Language.Name;
            set => global::Talritra.Application.Language.Name = value;
        }

        public MainWindowOptions Options { get; set; }

        /// <summary>
        /// A null list is left out of the XML instead of being written as a nil element; each entry
        /// is written as a Client element.
        /// </summary>
        [XmlArray(IsNullable = false)]
        [XmlArrayItem("Client")]
        public List<Client> Clients { get; set; }

        public MediaPlayer MediaPlayer { get; set; }

        public static RawAppConfiguration Create()
        {
            return new RawAppConfiguration();
        }

        public static RawAppConfiguration Create(AppConfiguration configuration)
        {
            // The new object shares the same list and option objects as the given configuration
            // rather than copies.
            return new RawAppConfiguration { Clients = configuration.Clients, Options = configuration.Options, MediaPlayer = configuration.MediaPlayer };
        }

        public void EnsureConfiguration()
        {
            if (Options == null)
            {
                Options = new MainWindowOptions();
            }

            if (Clients == null)
            {
                Clients = new List<Client>();
            }

            if (MediaPlayer == null)
            {
                MediaPlayer = new MediaPlayer();
            }
        }
    }
}
