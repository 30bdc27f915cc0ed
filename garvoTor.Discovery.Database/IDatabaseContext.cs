/*
 * Declares a data context that hands out each discovery model type as a list, tracks modified
 * collections by type or name, and saves or reloads them asynchronously.
 */
using garvoTor.Discovery.Models.DiscoveryModels;

namespace garvoTor.Discovery.Database
{
    public interface IDatabaseContext
    {
        Task InitializeAsync();
        Task ReloadDataAsync();
        List<TEntity> Set<TEntity>() where TEntity : IDiscoveryModel;
        void MarkCollectionAsModified<T>() where T : IDiscoveryModel;
        void MarkCollectionAsModified(string collectionName);
        Task SaveChangesAsync();
        Task ForceSaveAllAsync();
        bool IsNameUnique<T>(T entity) where T : IDiscoveryModel;
        /// <summary>
        /// The optional ID lets a caller skip one entity in the name check.
        /// </summary>
        bool IsNameUnique<T>(string name, Guid? excludeId = null) where T : IDiscoveryModel;
    }
}
