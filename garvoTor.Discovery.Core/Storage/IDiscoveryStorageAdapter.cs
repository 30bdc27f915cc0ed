/*
 * Persists a discovery file schema, reporting success as a Boolean result.
 */
using garvoTor.Discovery.Models.DiscoveryFileSchemas;

namespace garvoTor.Discovery.Core.Storage;

public interface IDiscoveryStorageAdapter
{
    Task<bool> SaveDiscoveryFileAsync(IDiscoveryFileSchema discoveryFileSchema);
}
