using System.Configuration;
using System.IO;
using System.Reflection;

/// <summary>
/// Static manager for loading and managing configuration constants
/// from App.config file. Uses static constructor for automatic initialization.
/// </summary>
public static class CoreConstantsManager
{
    /// <summary>
    /// System.Configuration Configuration instance for accessing configuration settings.
    /// Null if no App.config was found.
    /// </summary>
    private static readonly System.Configuration.Configuration configuration;

    /// <summary>
    /// Reads the config once, on first use of the class; the file sits beside the add-in assembly,
    /// named after it, not beside the host executable.
    /// </summary>
    static CoreConstantsManager()
    {
        string configFileName = Assembly.GetExecutingAssembly().Location + ".config";

        if (File.Exists(configFileName))
        {
            var configFile = new ExeConfigurationFileMap() { ExeConfigFilename = configFileName };
            configuration = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
        }
        else
        {
            configuration = null;
        }
    }

    public static string GetValue(string key)
    {
        // A missing config file and a blank key both yield null rather than throwing, so callers
        // must handle null.
        if (configuration == null || string.IsNullOrWhiteSpace(key))
            return null;

        var element = configuration.AppSettings.Settings[key];
        return element?.Value;
    }
}
