namespace garvoTor.Discovery.Models.DiscoveryFileSchemas;

/// <summary>
/// A discovery file in one version of its schema.
/// </summary>
public interface IDiscoveryFileSchema
{
}
