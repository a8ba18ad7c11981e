/*
 * XML model of the root descriptor: a list of configurations, each with a version, an availability
 * flag, a setup (installer URL, size, version) and a cache address. Host deserializes it and uses
 * the version indexer to pick one configuration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Talritra;

namespace Most.Web.Model
{
    public class Most
    {
        public class Setup
        {
            [XmlAttribute]
            public string Version { get; set; }

            [XmlAttribute]
            public string Url { get; set; }

            [XmlAttribute]
            public long Size { get; set; }

            #region ctor

            public Setup() { }

            #endregion
        }

        public class Cache
        {
            [XmlAttribute]
            public string Url { get; set; }

            #region ctor

            public Cache() { }

            #endregion
        }

        public class Configuration
        {
            [XmlAttribute]
            public string Available { get; set; }

            [XmlAttribute]
            public string Version { get; set; }

            public Setup Setup { get; set; }

            public Cache Cache { get; set; }

            [XmlIgnore]
            public bool IsAvailable
            {
                get
                {
                    // Missing or unparsable text counts as available; only text that bool.TryParse
                    // reads as false, such as 'false' or 'False', disables it.
                    if (!bool.TryParse(Available, out var value)) { value = true; }

                    return value;
                }
            }

            #region ctor

            public Configuration() { }

            #endregion
        }

        /// <summary>
        /// Serialized as a Configurations element with one Configuration child per entry.
        /// </summary>
        [XmlArray(IsNullable = true)]
        [System.ComponentModel.DefaultValue(null)]
        [XmlArrayItem("Configuration")]
        public List<Configuration> Configurations { get; set; }


        public Configuration this[string version]
        {
            get
            {
                // A version with no exact, case-sensitive match falls back to the first
                // configuration, e.g. asking for '3.0' among '1.0' and '2.0' returns '1.0'. An
                // empty list returns null.
                if (!string.IsNullOrEmpty(version))
                {
                    var configuration = Configurations.Where(item => item.Version == version)
                                                      .FirstOrDefault();
                    if (configuration == null) { return Configurations.FirstOrDefault(); }

                    return configuration;
                }
                else
                {
                    return Configurations
                        .FirstOrDefault();
                }
            }
        }

        #region ctor

        public Most() { }

        #endregion
    }
}
