/*
 * Creates CsvDirectoryCliModel objects for CsvDirectoryModel instances, passing every wrapper the
 * one service, settings manager, storage adapter factory and messenger this factory was built
 * with.
 */
using System.Collections.Generic;
using System.Linq;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.CLI.CliModels;

public class CsvDirectoryCliModelFactory : ICliModelFactory<CsvDirectoryCliModel, CsvDirectoryModel>
{
    private readonly IService<CsvDirectoryModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;
    private readonly IMessenger _messenger;

    public CsvDirectoryCliModelFactory(IService<CsvDirectoryModel> service, SettingsManager settingsManager, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
        _messenger = messenger;
    }

    public CsvDirectoryCliModel Create(CsvDirectoryModel model)
    {
       // The argument order matches the wrapper constructor: service, settings manager, model,
       // storage adapter factory, messenger.
       return new CsvDirectoryCliModel(_service, _settingsManager, model, _storageAdapterFactory, _messenger);
    }

    public IEnumerable<CsvDirectoryCliModel> Create(IEnumerable<CsvDirectoryModel> models)
    {
       // Select defers the work, so each pass over the result makes fresh wrappers around the same
       // models; a null sequence throws ArgumentNullException.
       return models.Select(Create);
    }
}
