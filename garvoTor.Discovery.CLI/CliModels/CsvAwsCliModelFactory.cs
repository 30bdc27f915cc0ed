namespace garvoTor.Discovery.CLI.CliModels;

using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;

/// <summary>
/// Factory for creating CSV AWS CLI models.
/// </summary>
public class CsvAwsCliModelFactory : ICliModelFactory<CsvAwsCliModel, CsvAwsModel>
{
    private readonly IService<CsvAwsModel> _discoveryService;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;
    private readonly IMessenger _messenger;

    /// <summary>
    /// Initializes a new instance of the <see cref="CsvAwsCliModelFactory"/> class.
    /// </summary>
    /// <param name="service">The discovery service.</param>
    /// <param name="settingsManager">The settings manager.</param>
    /// <param name="storageAdapterFactory">The storage adapter factory.</param>
    /// <param name="messenger">The messenger service.</param>
    public CsvAwsCliModelFactory(
        IService<CsvAwsModel> service,
        SettingsManager settingsManager,
        IDiscoveryStorageAdapterFactory storageAdapterFactory,
        IMessenger messenger
        )
    {
        _discoveryService = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
        _messenger = messenger;
    }

    /// <summary>
    /// Creates a CSV AWS CLI model from the specified discovery model.
    /// </summary>
    /// <param name="model">The discovery model.</param>
    /// <returns>The created CSV AWS CLI model.</returns>
    public CsvAwsCliModel Create(CsvAwsModel model) =>
        new CsvAwsCliModel(
            _discoveryService,
            _settingsManager,
            model,
            _storageAdapterFactory,
            _messenger);

    /// <summary>
    /// Creates CSV AWS CLI models from a collection of discovery models.
    /// </summary>
    /// <param name="models">Collection of discovery models.</param>
    /// <returns>Collection of created CSV AWS CLI models.</returns>
    public IEnumerable<CsvAwsCliModel> Create(IEnumerable<CsvAwsModel> models) =>
        models.Select(Create);
}
