using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels;

namespace garvoTor.Discovery.Core.DiscoveryServices;

/// <summary>
/// Base service class for discovery operations with customizable behavior.
/// </summary>
public abstract class BaseService<TModel> : IService<TModel> where TModel : IDiscoveryModel
{
    private readonly IDiscoveryFileGenerator discoveryFileGenerator;
    private readonly IRepository<TModel> repository;
    private readonly IMessenger messenger;

    /// <summary>
    /// Load source system data specific to the connection type.
    /// </summary>
    public abstract Task<SourceSystemModel> LoadSourceSystemDataAsync(TModel model);
    
    /// <summary>
    /// Initializes a new instance of the <see cref="BaseService{TModel}"/> class.
    /// </summary>
    /// <param name="generator">The discovery file generator.</param>
    /// <param name="repository">The repository for data access operations.</param>
    /// <param name="messenger">The messenger for sending logs and events.</param>
    protected BaseService(IDiscoveryFileGenerator generator, IRepository<TModel> repository, IMessenger messenger)
    {
        this.discoveryFileGenerator = generator;
        this.repository = repository;
        this.messenger = messenger;
    }

    /// <summary>
    /// Generates the file from the given source data, then records the run time. Unlike the other
    /// steps in this base class, it takes the model only for its Id.
    /// </summary>
    public async Task<bool> GenerateDiscoveryAsync(SourceSystemModel sourceSystemModel, IDiscoveryStorageAdapter storageAdapter, TModel model)
    {
        // The schema is worked out from the source data alone, before any storage is touched.
        var schema = discoveryFileGenerator.CalculateDiscoveryFileSchema(sourceSystemModel);
        var generationSuccessful = await discoveryFileGenerator.GenerateDiscoveryFileAsync(schema, storageAdapter);

        // A failed generation returns before the repository call, so the last execution time moves
        // only on a successful run.
        if (!generationSuccessful)
        {
            return generationSuccessful;
        }
        
        // Runs only after the file has been written. If this call throws, the file exists but the
        // run time stays unchanged.
        await repository.UpdateLastExecutionTimeAsync(model.Id);
        
        return generationSuccessful;
    }

    public async Task<bool> SaveConfigurationAsync(TModel model)
    {
        // An empty Guid marks a model that has never been saved, so the name is checked against
        // every stored entity.
        if (model.Id == Guid.Empty)
        {
            // Creating a new connection
            if (!await repository.IsNameUniqueAsync(model.Name))
            {
                messenger.Send(new LogMessageError($"An entity with the name '{model.Name}' already exists in the {typeof(TModel).Name} collection. Names must be unique."));
                return false;
            }
        }
        else
        {
            // Updating an existing connection
            if (!await repository.IsNameUniqueAsync(model.Name, model.Id))
            {
                messenger.Send(new LogMessageError($"An entity with the name '{model.Name}' already exists in the {typeof(TModel).Name} collection. Names must be unique."));
                return false;
            }
        }
        
        // Reached only when the name check passes. A duplicate name is logged through the
        // messenger and nothing is written.
        await repository.AddOrUpdateAsync(model);
        
        return true;
    }
    
    public void CancelConfiguration(TModel model)
    {
        // Nothing is persisted here. The cancel event is only broadcast so listeners can discard
        // their edits.
        messenger.Send(new ModelMessage<TModel>(model, ModelEvent.Cancelled));
    }
    
    public async Task<List<TModel>> GetAllAsync()
    {
        return await repository.GetAllAsync();
    }
    
    public async Task DeleteAsync(TModel model)
    {
        await repository.DeleteAsync(model.Id);
    }
}
