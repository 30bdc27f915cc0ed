using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Handlers.DataFormatHandler;
using garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.Core.DiscoveryServices;

/// <summary>
/// Service for Azure Data Lake Gen2 Delta Parquet-specific discovery operations.
/// </summary>
public class DeltaParquetFolderAzureService : BaseService<DeltaParquetFolderAzureModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DeltaParquetFolderAzureService"/> class.
    /// </summary>
    public DeltaParquetFolderAzureService(IDiscoveryFileGenerator generator,
        IRepository<DeltaParquetFolderAzureModel> repository, IMessenger messenger)
        : base(generator, repository, messenger)
    {
    }

    /// <summary>
    /// Loads source system data from an Azure Data Lake Delta Parquet file.
    /// </summary>
    /// <param name="model">The Delta Parquet Azure model containing connection and file information.</param>
    /// <returns>The source system model.</returns>
    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(DeltaParquetFolderAzureModel model)
    {
        // The storage is created for each call from the credentials held in the model.
        var fileStorage = CreateFileStorage(model);
        var handler = CreateParquetDeltaHandler(fileStorage);
        // FilePath is passed unchanged because the Azure storage resolves it remotely.
        return await handler.Handle(model.Name, model.FilePath, model.FilePathType);
    }

    /// <summary>
    /// Creates the file storage adapter for Azure Data Lake.
    /// </summary>
    /// <param name="model">The Delta Parquet Azure model.</param>
    /// <returns>The file storage adapter.</returns>
    /// <remarks>Virtual for unit testing.</remarks>
    protected virtual IFileStorage CreateFileStorage(DeltaParquetFolderAzureModel model)
    {
        // This model uses AzureServiceUri and AzureStorageAccountKey, whereas the CSV Azure model
        // maps its container URL and access token to these parameters.
        return Files.AzureDataLakeFileStorage(
            factory: Files.Of,
            serviceUri: model.AzureServiceUri,
            accountName: model.AzureStorageAccountName,
            accountKey: model.AzureStorageAccountKey
        );
    }

    /// <summary>
    /// Creates the Delta Parquet handler for processing.
    /// </summary>
    /// <param name="fileStorage">The file storage adapter.</param>
    /// <returns>The Delta Parquet handler.</returns>
    /// <remarks>Virtual for unit testing.</remarks>
    protected virtual ParquetDeltaHandler CreateParquetDeltaHandler(IFileStorage fileStorage)
    {
        // Overridable so unit tests can avoid real Data Lake reads.
        return new ParquetDeltaHandler(fileStorage);
    }
}
