using garvoTor.Discovery.CLI.CliModels;
using System.Reflection;

namespace garvoTor.Discovery.CLI.Commands;

/// <summary>
/// Defines a contract for handling discovery operations, including running discovery processes and retrieving model
/// information.
/// </summary>
/// <remarks>Implementations of this interface are responsible for initiating discovery workflows, converting CLI
/// model instances to internal models, and accessing properties marked to be ignored during serialization. This
/// interface is typically used in scenarios where discovery operations are performed based on user input and model
/// introspection is required.</remarks>
public interface IDiscoveryHandler
{
    /// <summary>
    /// Credentials arrive separately in sensitiveProperties and apiConnectionProperties rather than
    /// from saved configuration.
    /// </summary>
    Task RunDiscovery(
        string discoveryName,
        string outputPath,
        Dictionary<string, string> sensitiveProperties,
        Dictionary<string, string> apiConnectionProperties);
    /// <summary>
    /// Returns object, so callers must cast to the concrete model type for the CLI model's
    /// discovery type.
    /// </summary>
    object GetModelFromCliModel(ICliModel cliModel);
    object GetApiStorageAdapterModelFromCliModel(ICliModel cliModel);
    /// <summary>
    /// Lists the properties excluded from JSON serialization, which must be supplied by other means
    /// such as sensitiveProperties.
    /// </summary>
    List<PropertyInfo> GetJsonIgnoreProperties(object model);
}
