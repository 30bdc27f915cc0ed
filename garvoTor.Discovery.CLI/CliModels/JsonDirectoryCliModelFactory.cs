/*
 * Creates JsonDirectoryCliModel wrappers for JsonDirectoryModel instances. Each wrapper receives
 * the single service, settings manager, storage adapter factory and messenger supplied when the
 * factory was built. Because these fields are readonly, the shared dependencies stay fixed for the
 * factory's lifetime.
 */
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.CLI.CliModels;

public class JsonDirectoryCliModelFactory : ICliModelFactory<JsonDirectoryCliModel, JsonDirectoryModel>
{
    private readonly IService<JsonDirectoryModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;
    private readonly IMessenger _messenger;

    public JsonDirectoryCliModelFactory(IService<JsonDirectoryModel> service, SettingsManager settingsManager,
        IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
        _messenger = messenger;
    }

    public JsonDirectoryCliModel Create(JsonDirectoryModel model)
    {
        return new JsonDirectoryCliModel(_service, _settingsManager, model, _storageAdapterFactory, _messenger);
    }

    public IEnumerable<JsonDirectoryCliModel> Create(IEnumerable<JsonDirectoryModel> models)
    {
        // Deferred through Select, so wrappers are built only on enumeration, and enumerating the
        // result again builds new ones. Callers needing stable instances must materialise it once,
        // for example with ToList.
        return models.Select(Create);
    }
}
