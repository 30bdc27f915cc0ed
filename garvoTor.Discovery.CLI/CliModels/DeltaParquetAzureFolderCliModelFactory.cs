/*
 * Builds DeltaParquetFolderAzureCliModel objects from DeltaParquetFolderAzureModel instances,
 * giving each the same service, settings manager, storage adapter factory and messenger this
 * factory was constructed with.
 */
using System.Collections.Generic;
using System.Linq;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.CLI.CliModels;

public class DeltaParquetAzureFolderCliModelFactory : ICliModelFactory<DeltaParquetFolderAzureCliModel, DeltaParquetFolderAzureModel>
{
    private readonly IService<DeltaParquetFolderAzureModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;
    private readonly IMessenger _messenger;

    /// <summary>
    /// The injected service is typed to DeltaParquetFolderAzureModel, matching the models this
    /// factory wraps.
    /// </summary>
    public DeltaParquetAzureFolderCliModelFactory(IService<DeltaParquetFolderAzureModel> service, SettingsManager settingsManager, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
        _messenger = messenger;
    }

    public DeltaParquetFolderAzureCliModel Create(DeltaParquetFolderAzureModel model)
    {
       // Arguments are passed in the order service, settings manager, model, storage adapter
       // factory, messenger.
       return new DeltaParquetFolderAzureCliModel(_service, _settingsManager, model, _storageAdapterFactory, _messenger);
    }

    public IEnumerable<DeltaParquetFolderAzureCliModel> Create(IEnumerable<DeltaParquetFolderAzureModel> models)
    {
       // Select defers the work: each enumeration creates new wrappers, and a null sequence throws
       // ArgumentNullException at call time.
       return models.Select(Create);
    }
}
