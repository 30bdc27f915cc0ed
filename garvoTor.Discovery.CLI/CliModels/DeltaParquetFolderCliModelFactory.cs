/*
 * Builds DeltaParquetFolderCliModel wrappers around DeltaParquetFolderModel instances. Each
 * wrapper gets the same service, settings manager, storage adapter factory and messenger that were
 * injected into this factory, so every wrapper it creates shares those dependencies.
 */
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.CLI.CliModels;

public class DeltaParquetFolderCliModelFactory : ICliModelFactory<DeltaParquetFolderCliModel, DeltaParquetFolderModel>
{
    private IService<DeltaParquetFolderModel> _service;
    private SettingsManager _settingsManager;
    private IDiscoveryStorageAdapterFactory _storageAdapterFactory;
    private IMessenger _messenger;

    public DeltaParquetFolderCliModelFactory(IService<DeltaParquetFolderModel> service, SettingsManager settingsManager,
        IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
        _messenger = messenger;
    }

    public DeltaParquetFolderCliModel Create(DeltaParquetFolderModel model)
    {
        return new DeltaParquetFolderCliModel(_service, _settingsManager, model, _storageAdapterFactory, _messenger);
    }

    public IEnumerable<DeltaParquetFolderCliModel> Create(IEnumerable<DeltaParquetFolderModel> models)
    {
        // Select is deferred, so no wrapper exists until the result is enumerated. Each
        // enumeration calls Create again, so iterating twice gives two distinct sets of wrappers
        // over the same models. Empty input gives an empty sequence.
        return models.Select(Create);
    }
}
