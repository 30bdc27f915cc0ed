using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Handlers.DataFormatHandler;
using garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.Core.DiscoveryServices;

/// <summary>
/// Service for local Delta Parquet folder discovery operations.
/// </summary>
public class DeltaParquetFolderService : BaseService<DeltaParquetFolderModel>
{
    /// <summary>
    /// Injected so tests can replace local disk access.
    /// </summary>
    private readonly IFileStorageFactory fileStorageFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeltaParquetFolderService"/> class.
    /// </summary>
    public DeltaParquetFolderService(
        IDiscoveryFileGenerator generator,
        IRepository<DeltaParquetFolderModel> repository,
        IMessenger messenger,
        IFileStorageFactory fileStorageFactory)
        : base(generator, repository, messenger)
    {
        // Stored for use in each LoadSourceSystemDataAsync call.
        this.fileStorageFactory = fileStorageFactory;
    }

    /// <summary>
    /// Loads source system data from a local Delta Parquet folder.
    /// </summary>
    /// <param name="model">The Delta Parquet Folder model containing directory information.</param>
    /// <returns>The source system model.</returns>
    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(DeltaParquetFolderModel model)
    {
        // Normalize path to full path for consistency
        var normalizedPath = System.IO.Path.GetFullPath(model.FilePath);

        // Use file storage factory to create LocalDisk
        var fileStorage = fileStorageFactory.CreateLocalDisk(normalizedPath);
        // The handler is bound to storage rooted at the normalized path.
        var handler = CreateParquetDeltaHandler(fileStorage);
        // The handler gets the same normalized path that rooted the storage, not model.FilePath,
        // so a relative path cannot resolve against two different bases.
        return await handler.Handle(model.Name, normalizedPath, model.FilePathType);
    }

    /// <summary>
    /// Creates the Delta Parquet handler for processing.
    /// </summary>
    /// <param name="fileStorage">The file storage adapter.</param>
    /// <returns>The Delta Parquet handler.</returns>
    /// <remarks>Virtual for unit testing.</remarks>
    protected virtual ParquetDeltaHandler CreateParquetDeltaHandler(IFileStorage fileStorage)
    {
        // Overridable so tests can inject a fake handler.
        return new ParquetDeltaHandler(fileStorage);
    }
}
