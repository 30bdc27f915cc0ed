/*
 * Generic service over a configuration model: loads source system data, generates discovery output
 * into a storage adapter, and saves, cancels, lists or deletes configurations.
 */
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Models.DataStructureModels;

namespace garvoTor.Discovery.Core.DiscoveryServices;

public interface IService<TModel>
{
    Task<SourceSystemModel> LoadSourceSystemDataAsync(TModel model);

    Task<bool> GenerateDiscoveryAsync(
        SourceSystemModel sourceSystemModel,
        IDiscoveryStorageAdapter storageAdapter,
        TModel model);

    Task<bool> SaveConfigurationAsync(TModel model);

    void CancelConfiguration(TModel model);

    Task<List<TModel>> GetAllAsync();

    Task DeleteAsync(TModel model);
}
