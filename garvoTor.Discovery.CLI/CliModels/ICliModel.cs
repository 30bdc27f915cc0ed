using garvoTor.Discovery.Models.DataStructureModels;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace garvoTor.Discovery.CLI.CliModels;

/// <summary>
/// Represents a command-line model that encapsulates settings and operations for managing data structure discovery
/// configurations.
/// </summary>
/// <remarks>ICliModel defines a contract for classes that manage properties such as the model's unique
/// identifier and descriptive name, and supports asynchronous configuration management for data source systems.
/// Implementations of this interface are typically used to control and automate the loading, configuration, and
/// generation of data structure models within the garvoTor Discovery CLI workflow.</remarks>
public interface ICliModel
{
    /// <summary>
    /// Gets or sets the unique identifier for the entity.
    /// </summary>
    Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the name associated with this instance.
    /// </summary>
    /// <remarks>Use this property to retrieve or update the display name or label for the object. The
    /// value can be used for identification, display, or logging purposes, depending on the context in which the
    /// object is used.</remarks>
    string Name { get; set; }

    /// <summary>
    /// Discards pending edits to the configuration; the contract gives no return value, so callers
    /// cannot tell whether anything was discarded.
    /// </summary>
    void CancelConfiguration();
    /// <summary>
    /// The returned flag reports whether the save succeeded, so callers should check it rather than
    /// assume persistence.
    /// </summary>
    Task<bool> SaveConfigurationAsync();
    /// <summary>
    /// Loads data from the source system, which fills SourceObjectModels for the generation
    /// methods.
    /// </summary>
    Task LoadSourceSystemData();
    Task GenerateDiscoveryWithApiStorageAdapter();
    /// <summary>
    /// Writes generated results to files under outputPath instead of the storage service used by
    /// the API variant.
    /// </summary>
    Task GenerateDiscoveryWithFileStorageAdapter(string outputPath);
    /// <summary>
    /// A method rather than a property, returning the type name of this discovery configuration.
    /// </summary>
    string DiscoveryType();
    /// <summary>
    /// Get-only and observable, so consumers subscribe to changes instead of replacing the
    /// collection.
    /// </summary>
    ObservableCollection<SourceObjectModel> SourceObjectModels { get; }
}
