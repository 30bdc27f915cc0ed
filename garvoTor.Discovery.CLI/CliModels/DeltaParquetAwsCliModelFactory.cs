/*
 * Produces DeltaParquetAwsCliModel wrappers, one per DeltaParquetAwsModel, each sharing the
 * service, settings manager, storage adapter factory and messenger held by this factory.
 */
using System.Collections.Generic;
using System.Linq;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.CLI.CliModels;

public class DeltaParquetAwsCliModelFactory : ICliModelFactory<DeltaParquetAwsCliModel, DeltaParquetAwsModel>
{
    private readonly IService<DeltaParquetAwsModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;
    private readonly IMessenger _messenger;

    public DeltaParquetAwsCliModelFactory(IService<DeltaParquetAwsModel> service, SettingsManager settingsManager, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
        _messenger = messenger;
    }

    public DeltaParquetAwsCliModel Create(DeltaParquetAwsModel model)
    {
       // Every call makes a new wrapper, so two calls with the same model give two objects around
       // one model.
       return new DeltaParquetAwsCliModel(_service, _settingsManager, model, _storageAdapterFactory, _messenger);
    }

    public IEnumerable<DeltaParquetAwsCliModel> Create(IEnumerable<DeltaParquetAwsModel> models)
    {
       // The Select result is lazy: enumerating it twice makes two sets of wrappers, and a null
       // models argument throws ArgumentNullException immediately.
       return models.Select(Create);
    }
}
