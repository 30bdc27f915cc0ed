/*
 * Turns a source system model into a discovery file schema, then writes that schema out through a
 * storage adapter, reporting success.
 */
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryFileSchemas;

namespace garvoTor.Discovery.Core.DiscoveryFileGenerators;

public interface IDiscoveryFileGenerator
{
    IDiscoveryFileSchema CalculateDiscoveryFileSchema(SourceSystemModel sourceSystemModel);

    Task<bool> GenerateDiscoveryFileAsync(IDiscoveryFileSchema discoveryFileSchema, IDiscoveryStorageAdapter storageAdapter);
}
