using garvoTor.Discovery.CLI.Models;
using garvoTor.Discovery.Models.ApplicationModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace garvoTor.Discovery.CLI.CliModels;

/// <summary>
/// Defines the main command-line interface model for managing discovery configuration operations.
/// </summary>
/// <remarks>Implementations of this interface provide methods for retrieving, creating, and deleting discovery
/// configurations, as well as supplying available configuration types for use in CLI-driven workflows.</remarks>
public interface IMainCliModel
{
    /// <summary>
    /// Creates a new discovery configuration from the specified discovery configuration model.
    /// </summary>
    /// <param name="discoveryConfigurationModel">The discovery configuration model for which to create a new discovery configuration.</param>
    /// <returns>An instance of <see cref="ICliModel"/> representing the newly created discovery configuration.</returns>
    ICliModel CreateNewDiscoveryConfiguration(DiscoveryConfigurationModel discoveryConfigurationModel);

    /// <summary>
    /// Deletes the specified discovery CLI model from the system.
    /// </summary>
    /// <param name="viewModel">The CLI view model containing the discovery configuration to be removed.</param>
    /// <returns>A task that represents the asynchronous delete operation.</returns>
    Task DeleteConfigurationAsync(object viewModel);

    /// <summary>
    /// Gets the dictionary of new discovery configuration type instances.
    /// </summary>
    Dictionary<string, DiscoveryConfigurationWithCliModel> NewDiscoveryConfigurationTypes { get; }

    /// <summary>
    /// Gets all available discovery configurations as a dictionary of object name to collection of CLI models.
    /// </summary>
    Task<Dictionary<string, IEnumerable<ICliModel>>> GetDiscoveryConfigurationsAsync();
    /// <summary>
    /// Gets the count of all discovery configurations.
    /// </summary>
    Task<int> GetDiscoveryConfigurationCountAsync();
}

/// <summary>
/// Defines a contract for asynchronously creating instances of the main command-line interface (CLI) model.
/// </summary>
/// <remarks>Implementations of this interface are responsible for returning a <see
/// cref="MainCliModel"/> instance, which represents the application state for a CLI-based discovery tool, and
/// expose the cached instance.</remarks>
public interface IMainCliModelFactory
{
    /// <summary>
    /// Asynchronous because building the main model may load configurations.
    /// </summary>
    Task<MainCliModel> GetMainCliModelAsync();
    /// <summary>
    /// Exposes the instance already built, without awaiting; its state before GetMainCliModelAsync
    /// completes is not fixed by this contract.
    /// </summary>
    MainCliModel CachedInstance { get; }
}
