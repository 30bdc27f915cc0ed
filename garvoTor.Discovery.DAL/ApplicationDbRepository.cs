/*
 * Closes RepositoryBase over the concrete DatabaseContext, so each discovery model type gets a
 * repository without adding any members.
 */
using garvoTor.Discovery.Database;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels;

namespace garvoTor.Discovery.DAL
{

    public class ApplicationDbRepository<T>(DatabaseContext databaseContext, IMessenger messenger) : RepositoryBase<T>(databaseContext, messenger) where T : IDiscoveryModel
    {
    }
}
