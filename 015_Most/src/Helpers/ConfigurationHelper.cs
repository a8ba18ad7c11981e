using Most.Properties;

namespace Most.Helpers
{
    /// <summary>
    /// Helper class for choosing between configuration local or remote
    /// </summary>
    public static class ConfigurationHelper
    {
        /// <summary>
        /// Returns a link for a corresponding configuration
        /// </summary>
        /// <param name="type">Network - live values, Local - local server, Test - test configuration</param>
        public static string GetConfiguration(ConfigurationType type)
        {
            switch (type)
            {
                case ConfigurationType.Network:
                    return Resources.KorabliConfigurationUrl;
                case ConfigurationType.Local:
                    return Resources.KorabliConfigurationUrlLocal;
                case ConfigurationType.Test:
                    return Resources.KorabliTestConfigurationUrl;
                default:
                    // Reached only for values outside the three members, such as a cast integer.
                    return null;
            }
        }
    }

    /// <summary>
    /// Member order fixes the values at 0, 1 and 2, so Network is the default value.
    /// </summary>
    public enum ConfigurationType
    {
        Network,
        Local,
        Test
    }
}
