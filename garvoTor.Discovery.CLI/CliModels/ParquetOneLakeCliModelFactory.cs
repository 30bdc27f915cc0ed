/*
 * Creates ParquetOneLakeCliModel wrappers that all share the service, settings manager, storage
 * adapter factory and messenger captured by the primary constructor, so the wrappers differ only
 * in the model they hold.
 */
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;
using garvoTor.Discovery.Config;
namespace garvoTor.Discovery.CLI.CliModels;

public class ParquetOneLakeCliModelFactory(IService<ParquetOneLakeModel> service, SettingsManager settingsManager, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger) : ICliModelFactory<ParquetOneLakeCliModel, ParquetOneLakeModel>
{
    public ParquetOneLakeCliModel Create(ParquetOneLakeModel model)
    {
        return new ParquetOneLakeCliModel(service, settingsManager, model, storageAdapterFactory, messenger);
    }
        
    public IEnumerable<ParquetOneLakeCliModel> Create(IEnumerable<ParquetOneLakeModel> models)
    {
        // Select is lazy, so wrappers are built on enumeration, and built afresh on each
        // enumeration.
        return models.Select(Create);
    }
}
