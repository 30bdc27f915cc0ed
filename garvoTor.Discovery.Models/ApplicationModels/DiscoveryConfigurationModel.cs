using System;

namespace garvoTor.Discovery.Models.ApplicationModels;

/// <summary>
/// One kind of discovery configuration that can be created: its group, labels and model type.
/// </summary>
public class DiscoveryConfigurationModel(string discoveryGroup, string discoveryTypeName, string description, Type discoveryType)
{
    public string DiscoveryGroup { get; } = discoveryGroup;

    public string DiscoveryTypeName { get; } = discoveryTypeName;

    public string Description { get; } = description;

    public Type DiscoveryType { get; } = discoveryType;
}
