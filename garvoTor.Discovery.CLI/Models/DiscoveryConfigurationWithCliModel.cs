using garvoTor.Discovery.Models.ApplicationModels;

namespace garvoTor.Discovery.CLI.Models;

/// <summary>
/// A kind of discovery configuration together with the CLI model type that edits it.
/// </summary>
public class DiscoveryConfigurationWithCliModel(string discoveryGroup, string discoveryTypeName, string description, Type discoveryType, Type cliModel)
    : DiscoveryConfigurationModel(discoveryGroup, discoveryTypeName, description, discoveryType)
{
    public Type CliModel { get; } = cliModel;
}
