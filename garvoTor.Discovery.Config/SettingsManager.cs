/*
 * Gathers the Discovery app's settings from three configuration sources and turns them into paths,
 * a version string and API URLs. App and endpoint settings come from JSON resources embedded in
 * the assembly, and user settings come from UserSettings.json in the user-settings directory. Each
 * setting property reads one key. For most paths, the value "default", an empty value or a missing
 * key selects a folder under LocalApplicationData/garvoTor/DiscoveryApp. The user-settings
 * directory is itself read from app settings, so app settings must be loaded before user settings.
 * The endpoint properties join a base URL and a path through BuildApiUrlString.
 */
using Microsoft.Extensions.Configuration;

using System.Reflection;
using System.Text;

namespace garvoTor.Discovery.Config;

/// <summary>
/// Provides methods to manage settings for the garvoTor Discovery application,
/// including loading embedded settings resources, managing user-specific settings,
/// and constructing endpoint URLs for API interactions.
/// </summary>
public class SettingsManager
{
    /// <summary>
    /// Source for the log path, app directories and version; those properties dereference it with
    /// !, so a null here makes them throw NullReferenceException.
    /// </summary>
    private IConfiguration? _appSettingsConfiguration;

    /// <summary>
    /// Null when the user-settings directory could not be opened; its readers use ?. and fall back
    /// to their default paths.
    /// </summary>
    private IConfiguration? _userSettingsConfiguration;

    /// <summary>
    /// When null, every endpoint URL property returns an empty string.
    /// </summary>
    private IConfiguration? _endpointSettingsConfiguration;

    private const string GarvoTor = "garvoTor";

    private const string DiscoveryApp = "DiscoveryApp";

    /// <summary>
    /// Sentinel value that path settings may hold to ask for the built-in location.
    /// </summary>
    private const string Default = "default";

    private const string DefaultVersion = "0.0.1";

    private const string AppSettingsResourceName = "garvoTor.Discovery.Config.AppSettings.json";

    private const string EndpointSettingsResourceName = "garvoTor.Discovery.Config.EndpointSettings.json";

    // The per-user folders are named even before they exist (as on a fresh Linux account);
    // PrerequisitesHelper creates them.

    public SettingsManager()
    {
        // App settings are loaded first because LoadUserSettingsConfiguration resolves
        // DiscoveryUserSettingsDirectory from them.
        _appSettingsConfiguration = LoadEmbeddedSettingsConfiguration(AppSettingsResourceName);
        _endpointSettingsConfiguration = LoadEmbeddedSettingsConfiguration(EndpointSettingsResourceName);
        _userSettingsConfiguration = LoadUserSettingsConfiguration();
    }

    /// <summary>
    /// Takes ready-made configurations instead of loading anything; an omitted user or endpoint
    /// configuration behaves as absent, with default paths and empty URLs.
    /// </summary>
    internal SettingsManager(
        IConfiguration? appSettingsConfiguration,
        IConfiguration? userSettingsConfiguration = null,
        IConfiguration? endpointSettingsConfiguration = null)
    {
        _appSettingsConfiguration = appSettingsConfiguration;
        _userSettingsConfiguration = userSettingsConfiguration;
        _endpointSettingsConfiguration = endpointSettingsConfiguration;
    }

    internal IConfiguration? AppSettingsConfiguration => _appSettingsConfiguration;
    internal IConfiguration? UserSettingsConfiguration => _userSettingsConfiguration;
    internal IConfiguration? EndpointSettingsConfiguration => _endpointSettingsConfiguration;

    public void InitializeAppSettingsConfiguration()
    {
        _appSettingsConfiguration = LoadEmbeddedSettingsConfiguration(AppSettingsResourceName);
    }

    public void InitializeEndpointSettingsConfiguration()
    {
        _endpointSettingsConfiguration = LoadEmbeddedSettingsConfiguration(EndpointSettingsResourceName);
    }

    /// <summary>
    /// Reads DiscoveryUserSettingsDirectory from the current app settings, so call it after
    /// InitializeAppSettingsConfiguration if both are being replaced.
    /// </summary>
    public void InitializeUserSettingsConfiguration()
    {
        _userSettingsConfiguration = LoadUserSettingsConfiguration();
    }

    /// <summary>
    /// Loads the embedded settings configuration from the specified resource.
    /// </summary>
    /// <param name="appSettingsResourceName">The name of the embedded resource containing the settings.</param>
    internal static IConfiguration LoadEmbeddedSettingsConfiguration(string appSettingsResourceName)
    {
        var configurationBuilder = new ConfigurationBuilder();

        // A null stream means no resource of that manifest name is embedded in this assembly.
        using (Stream? stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(appSettingsResourceName))
        {
            if (stream != null)
            {
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string configMemoryStreamContent = reader.ReadToEnd();
                    // The text is copied into a MemoryStream because AddJsonStream reads its
                    // stream only at Build, after the using blocks have disposed the resource
                    // stream and reader.
                    var configMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(configMemoryStreamContent));

                    configurationBuilder.AddJsonStream(configMemoryStream);
                }
            }
            else
            {
                // The fallback file name is AppSettings.json whichever resource was requested;
                // because it is optional, a missing file yields an empty configuration.
                configurationBuilder
                    .SetBasePath(Directory.GetCurrentDirectory())
                    .AddJsonFile("AppSettings.json", optional: true, reloadOnChange: true);
            }
        }

        return configurationBuilder.Build();
    }

    /// <summary>
    /// Loads the user settings configuration from the appropriate directory.
    /// </summary>
    private IConfiguration? LoadUserSettingsConfiguration()
    {
        IConfigurationBuilder? builder = null;
        try
        {
            // SetBasePath throws DirectoryNotFoundException when the folder does not exist, which
            // leaves builder null; the file itself is optional, so its absence does not throw.
            builder = new ConfigurationBuilder()
                .SetBasePath(DiscoveryUserSettingsDirectory)
                .AddJsonFile("UserSettings.json", optional: true, reloadOnChange: true);
        }
        catch (DirectoryNotFoundException)
        {
            Console.WriteLine("User Settings Directory not found. The directory will be automatically created...");
        }
        catch (FileNotFoundException)
        {
            Console.WriteLine("UserSettings.ini not found. The file will be automatically created...");
        }
        catch (Exception ex)
        {
            // This also catches the NullReferenceException raised when app settings are null,
            // since DiscoveryUserSettingsDirectory is evaluated inside the try.
            Console.WriteLine($"An error occurred while loading the user settings configuration: {ex.Message}");
        }

        // A null builder gives a null configuration rather than an empty one.
        return builder?.Build();
    }

    public string LogFilePath
    {
        get
        {
            var logFilePath = _appSettingsConfiguration!["LogFilePath"];
            var defaultLogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), GarvoTor, DiscoveryApp, "Logs", "log.txt");

            // The literal "default", an empty value and a missing key all select the per-user
            // path, e.g. LocalApplicationData/garvoTor/DiscoveryApp/Logs/log.txt.
            return (logFilePath == Default || string.IsNullOrEmpty(logFilePath))
                ? defaultLogFilePath
                : logFilePath;
        }
    }

    public string DiscoveryAppDirectory
    {
        get 
        {
            var discoveryAppDirectory = _appSettingsConfiguration!["DiscoveryAppDirectory"];
            // Like LogFilePath, a configured value is returned as written, with no conversion to a
            // full path.
            var defaultDiscoveryAppDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), GarvoTor, DiscoveryApp);

            return (discoveryAppDirectory == Default || string.IsNullOrEmpty(discoveryAppDirectory))
                ? defaultDiscoveryAppDirectory
                : discoveryAppDirectory;
        }
    }

    public string DiscoveryUserSettingsDirectory
    {
        get
        {
            var discoveryUserSettingsDirectory = _appSettingsConfiguration!["DiscoveryUserSettingsDirectory"];
            var defaultDiscoveryUserSettingsDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                GarvoTor,
                DiscoveryApp,
                "UserSettings");

            return (discoveryUserSettingsDirectory == Default || string.IsNullOrEmpty(discoveryUserSettingsDirectory))
                ? defaultDiscoveryUserSettingsDirectory
                : discoveryUserSettingsDirectory;
        }
    }

    public string Version
    {
        get
        {
            var version = _appSettingsConfiguration!["Version"];
            // Unlike the path settings, "default" is not special here and would be returned as the
            // version.
            if (string.IsNullOrEmpty(version))
            {
                try
                {
                    var assemblyVersion = Assembly.GetExecutingAssembly()
                        .GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                    if (assemblyVersion != null)
                    {
                        // Build metadata after '+' is dropped, e.g. "1.2.3+9f8e" becomes "1.2.3";
                        // a value without '+' is returned whole.
                        return assemblyVersion.InformationalVersion.Split('+')[0];
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Application version could not be determined: {ex}");
                }
                // Reached when the attribute is absent or reading it threw.
                return DefaultVersion;
            }
            return version;
        }
    }

    public string GarvotorConnectionAuthenticationEndpointUrl
    {
        get 
        {
            var authorityApiBaseUrl = _endpointSettingsConfiguration?["AuthorityApiBaseUrl"];
            return BuildApiUrlString(authorityApiBaseUrl, "oauth/token");
        }
    }

    public string GarvotorConnectionAudienceEndpointUrl
    {
        get
        {
            var apiBaseUrl = _endpointSettingsConfiguration?["ApiBaseUrl"];
            // An empty extension returns the base URL with its trailing slashes removed.
            return BuildApiUrlString(apiBaseUrl, string.Empty);
        }
    }

    public string GarvotorConnectionDataMarketPlaceEndpointUrl
    {
        get
        {
            var apiBaseUrl = _endpointSettingsConfiguration?["ApiBaseUrl"];
            return BuildApiUrlString(apiBaseUrl, "workspace/datamarketplace/datacontracts");
        }
    }

    public string GarvotorConnectionSourceSystemsEndpointUrl
    {
        get
        {
            var apiBaseUrl = _endpointSettingsConfiguration?["ApiBaseUrl"];
            return BuildApiUrlString(apiBaseUrl, "workspace/datamarketplace/sourcesystems");
        }
    }

    public virtual string DataStorageDirectory
    {
        get
        {
            // Reading from a null user configuration gives null, which selects the default folder.
            var dataStorageDirectory = _userSettingsConfiguration?["DataStorageDirectory"];
            var defaultDataStorageDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                GarvoTor,
                DiscoveryApp,
                "DataStorage");

            return (dataStorageDirectory == Default || string.IsNullOrEmpty(dataStorageDirectory))
                ? defaultDataStorageDirectory
                : Path.GetFullPath(dataStorageDirectory);
        }
    }

    public string DiscoveryFileStorageDirectory
    {
        get
        {
            var discoveryFileStorageDirectory = _userSettingsConfiguration?["DiscoveryFileStorageDirectory"];
            var defaultDiscoveryFileStorageDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                GarvoTor,
                DiscoveryApp,
                "Discoveries");

            return (discoveryFileStorageDirectory == Default || string.IsNullOrEmpty(discoveryFileStorageDirectory))
                ? defaultDiscoveryFileStorageDirectory
                : Path.GetFullPath(discoveryFileStorageDirectory);
        }
    }

    /// <summary>
    /// Formats an API URL by combining the base URL with an optional endpoint or path extension,
    /// ensuring that there is exactly one slash between the two parts.
    /// </summary>
    /// <param name="baseUrl">The base API URL, which may contain a trailing slash.</param>
    /// <param name="urlExtension">Optional path or endpoint to append to the base URL.</param>
    /// <returns>A properly formatted API URL.</returns>
    private static string BuildApiUrlString(string? baseUrl, string? urlExtension)
    {
        if (string.IsNullOrEmpty(baseUrl))
        {
            return string.Empty;
        }

        if (baseUrl.EndsWith('/'))
        {
            baseUrl = baseUrl.TrimEnd('/');
        }

        if (string.IsNullOrEmpty(urlExtension))
        {
            return baseUrl;
        }

        // Only the base is trimmed, so an extension starting with '/' still produces a double
        // slash.
        return baseUrl + "/" + urlExtension;
    }
}
