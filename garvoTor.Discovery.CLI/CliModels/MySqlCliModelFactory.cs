/*
 * Builds MySqlCliModel wrappers. Every wrapper gets the same service, settings manager, storage
 * adapter factory and messenger that were injected into the factory, so only the wrapped model
 * differs between instances.
 */
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Messaging;

namespace garvoTor.Discovery.CLI.CliModels;

public class MySqlCliModelFactory : ICliModelFactory<MySqlCliModel, MySqlModel>
{
    private readonly IService<MySqlModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;
    private readonly IMessenger _messenger;

    public MySqlCliModelFactory(IService<MySqlModel> service, SettingsManager settingsManager, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
        _messenger = messenger;
    }

    public MySqlCliModel Create(MySqlModel model)
    {
        return new MySqlCliModel(_service, _settingsManager, model, _storageAdapterFactory, _messenger);
    }

    public IEnumerable<MySqlCliModel> Create(IEnumerable<MySqlModel> models)
    {
        // Select is lazy, so wrappers are created only when the result is enumerated. Enumerating
        // it twice yields new, separate wrappers around the same models.
        return models.Select(Create);
    }
}
