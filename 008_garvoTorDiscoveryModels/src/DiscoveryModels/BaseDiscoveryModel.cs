using garvoTor.Discovery.Validation;
using System;

namespace garvoTor.Discovery.Models.DiscoveryModels;

public abstract partial class BaseDiscoveryModel : IDiscoveryModel, ICloneable
{
    public Guid Id { get; set; }

    [RequiredValidation(nameof(Name))]
    public string Name { get; set; }

    public DateTime? LastExecutionTime { get; set; }

    /// <summary>
    /// Each subclass returns a new instance of its own type, secrets included.
    /// </summary>
    public abstract object Clone();
}
