using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Handlers.DataFormatHandler;
using garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.Core.DiscoveryServices;

/// <summary>
/// Service for AWS S3 Delta Parquet-specific discovery operations.
/// </summary>
public class DeltaParquetAwsService : BaseService<DeltaParquetAwsModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DeltaParquetAwsService"/> class.
    /// </summary>
    public DeltaParquetAwsService(IDiscoveryFileGenerator generator, IRepository<DeltaParquetAwsModel> repository,
        IMessenger messenger)
        : base(generator, repository, messenger)
    {
    }

    /// <summary>
    /// Loads source system data from an AWS S3 Delta Parquet file.
    /// </summary>
    /// <param name="model">The Delta Parquet AWS model containing connection and file information.</param>
    /// <returns>The source system model.</returns>
    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(DeltaParquetAwsModel model)
    {
        // Delta Parquet needs no intermediate model. The handler receives name, path and path type
        // directly.
        var fileStorage = CreateFileStorage(model);
        var handler = CreateParquetDeltaHandler(fileStorage);
        // FilePath is passed as given and read through the S3 storage created above. FilePathType
        // tells the handler how to treat the path.
        return await handler.Handle(model.Name, model.FilePath, model.FilePathType);
    }

    /// <summary>
    /// Creates the file storage adapter for AWS S3.
    /// </summary>
    /// <param name="model">The Delta Parquet AWS model.</param>
    /// <returns>The file storage adapter.</returns>
    /// <remarks>Virtual for unit testing.</remarks>
    protected virtual IFileStorage CreateFileStorage(DeltaParquetAwsModel model)
    {
        // Uses the same S3 setup as the CSV service, so both read with the same credential fields.
        return Files.AmazonS3(
            factory: Files.Of,
            accessKeyId: model.AccessKey,
            secretAccessKey: model.SecretAccessKey,
            bucketName: model.S3Bucket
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
        // Overridable so tests can return a handler that does not read real Parquet data.
        return new ParquetDeltaHandler(fileStorage);
    }
}
