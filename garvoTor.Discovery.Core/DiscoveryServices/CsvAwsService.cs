using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Handlers.DataFormatHandler;
using garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.Core.DiscoveryServices;

/// <summary>
/// Service for AWS S3 CSV-specific discovery operations.
/// </summary>
public class CsvAwsService : BaseService<CsvAwsModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CsvAwsService"/> class.
    /// </summary>
    public CsvAwsService(IDiscoveryFileGenerator generator, IRepository<CsvAwsModel> repository, IMessenger messenger)
        : base(generator, repository, messenger)
    {
    }

    /// <summary>
    /// Loads source system data from an AWS S3 CSV file.
    /// </summary>
    /// <param name="model">The CSV AWS model containing connection and file information.</param>
    /// <returns>The source system model.</returns>
    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(CsvAwsModel model)
    {
        // Storage, handler and CSV model are built fresh on each call, so changed credentials take
        // effect on the next load.
        var fileStorage = CreateFileStorage(model);
        var handler = CreateCsvHandler(fileStorage);
        // The connection model is turned into a format-level CSV model, so the handler stays the
        // same across storage platforms.
        var csvModel = CsvModel.FromCsvAwsModel(model);
        return await handler.Handle(csvModel);
    }

    /// <summary>
    /// Creates the file storage adapter for AWS S3.
    /// </summary>
    /// <param name="model">The CSV AWS model.</param>
    /// <returns>The file storage adapter.</returns>
    /// <remarks>Virtual for unit testing.</remarks>
    protected virtual IFileStorage CreateFileStorage(CsvAwsModel model)
    {
        // Credentials and bucket are read from the model on every call. Overriding this method in
        // a test avoids building a real S3 client.
        return Files.AmazonS3(
            factory: Files.Of,
            accessKeyId: model.AccessKey,
            secretAccessKey: model.SecretAccessKey,
            bucketName: model.S3Bucket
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
        // Overridable so tests can replace the handler and keep the real storage.
        return new CsvHandler(fileStorage);
    }
}
