/*
 * Creates UnityCatalogCliModel wrappers, handing each the same service, settings manager, storage
 * adapter factory and messenger captured by the primary constructor.
 */
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Config;
namespace garvoTor.Discovery.CLI.CliModels;

public class UnityCatalogCliModelFactory(IService<UnityCatalogModel> service, SettingsManager settingsManager, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger) : ICliModelFactory<UnityCatalogCliModel, UnityCatalogModel>
{
    public UnityCatalogCliModel Create(UnityCatalogModel model)
    {
        // Returns a new wrapper on every call, even for the same model.
        return new UnityCatalogCliModel(service, settingsManager, model, storageAdapterFactory, messenger);
    }
        
    public IEnumerable<UnityCatalogCliModel> Create(IEnumerable<UnityCatalogModel> models)
    {
        // Deferred via Select, so enumerating twice builds two sets of wrappers.
        return models.Select(Create);
    }
}
