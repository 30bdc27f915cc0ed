/*
 * Builds CsvAzureCliModel wrappers around CsvAzureModel instances, handing each one the same
 * service, settings manager, storage adapter factory and messenger that the factory received, so
 * only the model differs between the wrappers it creates.
 */
using System.Collections.Generic;
using System.Linq;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.CLI.CliModels;

public class CsvAzureCliModelFactory : ICliModelFactory<CsvAzureCliModel, CsvAzureModel>
{
    private readonly IService<CsvAzureModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;
    private readonly IMessenger _messenger;

    public CsvAzureCliModelFactory(IService<CsvAzureModel> service, SettingsManager settingsManager, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
        _messenger = messenger;
    }

    public CsvAzureCliModel Create(CsvAzureModel model)
    {
       return new CsvAzureCliModel(_service, _settingsManager, model, _storageAdapterFactory, _messenger);
    }

    public IEnumerable<CsvAzureCliModel> Create(IEnumerable<CsvAzureModel> models)
    {
       // Select is lazy: every enumeration of the result constructs new wrappers, and a null
       // models argument throws ArgumentNullException at once.
       return models.Select(Create);
    }
}
