using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Handlers.DataFormatHandler;
using garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.Core.DiscoveryServices;

/// <summary>
/// Service for local directory CSV file discovery operations.
/// </summary>
public class CsvDirectoryService : BaseService<CsvDirectoryModel>
{
    /// <summary>
    /// Injected, unlike the cloud services that call Files directly. Tests can replace local disk
    /// access through this factory.
    /// </summary>
    private readonly IFileStorageFactory fileStorageFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="CsvDirectoryService"/> class.
    /// </summary>
    public CsvDirectoryService(
        IDiscoveryFileGenerator generator,
        IRepository<CsvDirectoryModel> repository,
        IMessenger messenger,
        IFileStorageFactory fileStorageFactory)
        : base(generator, repository, messenger)
    {
        this.fileStorageFactory = fileStorageFactory;
    }

    /// <summary>
    /// Loads source system data from a local CSV file.
    /// </summary>
    /// <param name="model">The CSV Directory model containing file information.</param>
    /// <returns>The source system model.</returns>
    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(CsvDirectoryModel model)
    {
        // The model's FilePath is passed to the factory as given, without being normalized first.
        var fileStorage = fileStorageFactory.CreateLocalDisk(model.FilePath);
        // Not behind a virtual factory method here, so the CSV handler cannot be swapped in tests.
        var handler = new CsvHandler(fileStorage);
        // The directory model becomes the generic CSV model that the handler reads.
        var csvModel = CsvModel.FromCsvDirectoryModel(model);
        return await handler.Handle(csvModel);
    }
}
