using System;

namespace garvoTor.Discovery.Models.DiscoveryModels;

/// <summary>
/// What every stored discovery configuration has: an id, a unique name and the time of its last run.
/// </summary>
public interface IDiscoveryModel
{
    Guid Id { get; set; }

    string Name { get; }

    DateTime? LastExecutionTime { get; set; }
}
