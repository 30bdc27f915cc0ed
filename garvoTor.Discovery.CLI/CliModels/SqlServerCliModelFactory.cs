/*
 * Produces SqlServerCliModel wrappers, injecting into each the same four dependencies captured by
 * the primary constructor.
 */
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Config;
namespace garvoTor.Discovery.CLI.CliModels;

public class SqlServerCliModelFactory(IService<SqlServerModel> service, SettingsManager settingsManager, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger) : ICliModelFactory<SqlServerCliModel, SqlServerModel>
{
    public SqlServerCliModel Create(SqlServerModel model)
    {
        // Constructs a new wrapper on each call, and nothing is cached.
        return new SqlServerCliModel(service, settingsManager, model, storageAdapterFactory, messenger);
    }
        
    public IEnumerable<SqlServerCliModel> Create(IEnumerable<SqlServerModel> models)
    {
        // Lazy, so wrappers are built as the result is enumerated, and built anew on every
        // enumeration.
        return models.Select(Create);
    }
}
