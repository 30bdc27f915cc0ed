/*
 * Holds the identity, display name and optional last run time shared by the discovery models; each
 * subclass adds its own settings and must supply Clone.
 */
using garvoTor.Discovery.Validation;
using System;

namespace garvoTor.Discovery.Models.DiscoveryModels;

public abstract partial class BaseDiscoveryModel : IDiscoveryModel, ICloneable
{
    protected BaseDiscoveryModel(Guid id, string name, DateTime? lastExecutionTime)
    {
        Id = id;
        Name = name;
        LastExecutionTime = lastExecutionTime;
    }

    public Guid Id { get; set; }

    [RequiredValidation(nameof(Name))]
    public string Name { get; set; }

    public DateTime? LastExecutionTime { get; set; }

    public abstract object Clone();
}
