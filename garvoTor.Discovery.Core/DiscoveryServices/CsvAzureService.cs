using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Handlers.DataFormatHandler;
using garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.Core.DiscoveryServices;

/// <summary>
/// Service for Azure Data Lake Gen2 CSV-specific discovery operations.
/// </summary>
public class CsvAzureService : BaseService<CsvAzureModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CsvAzureService"/> class.
    /// </summary>
    public CsvAzureService(IDiscoveryFileGenerator generator, IRepository<CsvAzureModel> repository, IMessenger messenger)
        : base(generator, repository, messenger)
    {
    }

    /// <summary>
    /// Loads source system data from an Azure Data Lake CSV file.
    /// </summary>
    /// <param name="model">The CSV Azure model containing connection and file information.</param>
    /// <returns>The source system model.</returns>
    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(CsvAzureModel model)
    {
        // Same order as the other services: storage first, then the handler bound to it, then the
        // CSV model that is passed to the handler.
        var fileStorage = CreateFileStorage(model);
        var handler = CreateCsvHandler(fileStorage);
        // The conversion from the Azure model decides which file the handler reads.
        var csvModel = CsvModel.FromCsvAzureModel(model);
        return await handler.Handle(csvModel);
    }

    /// <summary>
    /// Creates the file storage adapter for Azure Data Lake.
    /// </summary>
    /// <param name="model">The CSV Azure model.</param>
    /// <returns>The file storage adapter.</returns>
    /// <remarks>Virtual for unit testing.</remarks>
    protected virtual IFileStorage CreateFileStorage(CsvAzureModel model)
    {
        // The model's AccessToken is passed as the account key, and the container URL serves as
        // the service URI.
        return Files.AzureDataLakeFileStorage(
            factory: Files.Of,
            serviceUri: model.AzureContainerUrl,
            accountName: model.AzureStorageAccountName,
            accountKey: model.AccessToken
        );
    }

    /// <summary>
    /// Creates the CSV handler for processing.
    /// </summary>
    /// <param name="fileStorage">The file storage adapter.</param>
    /// <returns>The CSV handler.</returns>
    /// <remarks>Virtual for unit testing.</remarks>
    protected virtual CsvHandler CreateCsvHandler(IFileStorage fileStorage)
    {
        // Overridable so tests can substitute the handler.
        return new CsvHandler(fileStorage);
    }
}
