/*
 * Keeps discovery models of one type in a collection held by the database context, and persists
 * each change by marking that type's collection as modified and then saving. A write that goes
 * through sends an Added, Updated or Deleted message through the messenger, always after its save
 * has been awaited. The update paths then reload the context's data. Reads and name checks run
 * synchronously on the collection and are wrapped in completed tasks.
 */
using garvoTor.Discovery.Database;
using garvoTor.Discovery.Extensions;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels;

namespace garvoTor.Discovery.DAL
{
    public interface IRepository<T> where T : IDiscoveryModel
    {

        Task<T> GetAsync(Guid id);
        Task<List<T>> GetAllAsync();
        Task AddAsync(T entity);
        Task UpdateAsync(T entity);
        Task DeleteAsync(Guid id);
        Task AddOrUpdateAsync(T entity);
        Task<bool> ExistsAsync(Guid id);
        // Name uniqueness validation methods
        Task<bool> IsNameUniqueAsync(T entity);
        Task<bool> IsNameUniqueAsync(string name, Guid? excludeId = null);
        
        // LastExecutionTime update method
        Task UpdateLastExecutionTimeAsync(Guid id, DateTime? executionTime = null);
    }

    /// <summary>
    /// Both dependencies come from the primary constructor, and the class holds no other state, so
    /// all entity data lives in the context.
    /// </summary>
    public class RepositoryBase<T>(IDatabaseContext dbContext, IMessenger messenger) : IRepository<T> where T : IDiscoveryModel
    {
        private readonly IDatabaseContext _dbContext = dbContext;
        private readonly IMessenger _messenger = messenger;

        public Task<T> GetAsync(Guid id)
        {
            // A missing id throws instead of returning null, so callers that expect absence should
            // call ExistsAsync first.
            var entity = _dbContext.Set<T>().Find(x => x.Id == id);

            if (entity == null)
                throw new InvalidOperationException();

            return Task.FromResult(entity);
        }

        /// <summary>
        /// Returns the list built by ToDeepClonedList rather than the stored collection itself.
        /// </summary>
        public Task<List<T>> GetAllAsync() => Task.FromResult(_dbContext.Set<T>().ToDeepClonedList());

        public async Task AddAsync(T entity)
        {
            // Check for name uniqueness before adding
            if (!_dbContext.IsNameUnique<T>(entity.Name))
            {
                // A duplicate name is only logged, and the method returns without throwing or
                // saving, so a completed task does not prove the entity was added.
                _messenger.Send(new LogMessageError($"An entity with the name '{entity.Name}' already exists in the {typeof(T).Name} collection. Names must be unique."));
                return;
            }

            // Generate ID if not already set (Guid.Empty means no ID assigned)
            if (entity.Id == Guid.Empty)
            {
                // A non-empty id supplied by the caller is kept unchanged.
                entity.Id = Guid.NewGuid();
            }

            _dbContext.Set<T>().Add(entity);
            // Every write path here marks the collection, awaits the save, and only then sends its
            // message.
            _dbContext.MarkCollectionAsModified<T>();
            await _dbContext.SaveChangesAsync();

            _messenger.Send(new ModelMessage<T>(entity, ModelEvent.Added));
        }

        public async Task UpdateAsync(T entity)
        {
            // The entity is swapped into its existing slot, which keeps the collection's order. An
            // unknown id throws.
            var index = _dbContext.Set<T>().FindIndex(x => x.Id == entity.Id);

            if (index == -1)
                throw new InvalidOperationException();

            _dbContext.Set<T>()[index] = entity;
            _dbContext.MarkCollectionAsModified<T>();
            await _dbContext.SaveChangesAsync();

            _messenger.Send(new ModelMessage<T>(entity, ModelEvent.Updated));
            
            // Force reload to ensure other components get the updated data
            // This is crucial for the scheduler worker that monitors config changes
            await _dbContext.ReloadDataAsync();
        }

        public async Task AddOrUpdateAsync(T entity)
        {
            // An entity with Guid.Empty falls through to AddAsync, which gives it a new id, unless
            // a stored entity also has an empty id.
            var item = _dbContext.Set<T>().Find(x => x.Id == entity.Id);

            if (item != null)
            {
                await UpdateAsync(entity);
                return;
            }

            await AddAsync(entity);
        }

        public Task<bool> ExistsAsync(Guid id)
        {
            return Task.FromResult(_dbContext.Set<T>().Exists(x => x.Id == id));
        }

        public async Task DeleteAsync(Guid id)
        {
            // Unlike GetAsync and UpdateAsync, a missing id is a silent no-op, with no save and no
            // message.
            var entity = _dbContext.Set<T>().Find(x => x.Id == id);

            if (entity == null)
                return;
            
            _dbContext.Set<T>().Remove(entity);
            _dbContext.MarkCollectionAsModified<T>();
            await _dbContext.SaveChangesAsync();

            _messenger.Send(new ModelMessage<T>(entity, ModelEvent.Deleted));
        }

        // Name uniqueness validation methods
        public Task<bool> IsNameUniqueAsync(T entity)
        {
            return Task.FromResult(_dbContext.IsNameUnique(entity));
        }

        public Task<bool> IsNameUniqueAsync(string name, Guid? excludeId = null)
        {
            return Task.FromResult(_dbContext.IsNameUnique<T>(name, excludeId));
        }
        
        /// <summary>
        /// Updates only the LastExecutionTime field of the entity with the given id,
        /// using the current time when no execution time is given.
        /// </summary>
        public async Task UpdateLastExecutionTimeAsync(Guid id, DateTime? executionTime = null)
        {
            var index = _dbContext.Set<T>().FindIndex(x => x.Id == id);

            if (index == -1)
                throw new InvalidOperationException($"Entity with ID {id} not found for LastExecutionTime update.");

            var updatedEntity = _dbContext.Set<T>()[index];
            
            // With no executionTime, the local DateTime.Now is used, so calling with only an id
            // stamps the moment of the call.
            updatedEntity.LastExecutionTime = executionTime ?? DateTime.Now;
            
            // Writing the item back into its slot keeps the change even when T is a value type,
            // where updatedEntity would be a copy.
            _dbContext.Set<T>()[index] = updatedEntity;
            _dbContext.MarkCollectionAsModified<T>();
            await _dbContext.SaveChangesAsync();

            _messenger.Send(new ModelMessage<T>(updatedEntity, ModelEvent.Updated));
            
            // Force reload to ensure LastExecutionTime updates are picked up by the scheduler's configuration monitoring
            await _dbContext.ReloadDataAsync();
        }
    }
}
