/*
 * Creates OracleCliModel wrappers. The service, settings manager, storage adapter factory and
 * messenger are captured once in the constructor and shared by every wrapper it creates, so two
 * wrappers differ only in the model they hold.
 */
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Messaging;

namespace garvoTor.Discovery.CLI.CliModels;

public class OracleCliModelFactory : ICliModelFactory<OracleCliModel, OracleModel>
{
    private readonly IService<OracleModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;
    private readonly IMessenger _messenger;

    public OracleCliModelFactory(IService<OracleModel> service,
                                 SettingsManager settingsManager,
                                 IDiscoveryStorageAdapterFactory storageAdapterFactory,
                                 IMessenger messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
        _messenger = messenger;
    }

    public OracleCliModel Create(OracleModel model)
    {
        return new OracleCliModel(_service, _settingsManager, model, _storageAdapterFactory, _messenger);
    }

    public IEnumerable<OracleCliModel> Create(IEnumerable<OracleModel> models)
    {
        // The method group binds to the single-model overload. Because Select defers work, each
        // enumeration of the result constructs fresh wrappers, so holding on to instances requires
        // materialising the sequence first.
        return models.Select(Create);
    }
}
