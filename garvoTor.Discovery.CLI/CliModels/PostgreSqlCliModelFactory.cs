/*
 * Builds PostgreSqlCliModel wrappers around the given models, reusing the same four
 * constructor-captured dependencies for each one.
 */
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Config;
namespace garvoTor.Discovery.CLI.CliModels;

public class PostgreSqlCliModelFactory(IService<PostgreSqlModel> service, SettingsManager settingsManager, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger) : ICliModelFactory<PostgreSqlCliModel, PostgreSqlModel>
{
    public PostgreSqlCliModel Create(PostgreSqlModel model)
    {
        // Returns a new wrapper on each call, even for the same model.
        return new PostgreSqlCliModel(service, settingsManager, model, storageAdapterFactory, messenger);
    }
        
    public IEnumerable<PostgreSqlCliModel> Create(IEnumerable<PostgreSqlModel> models)
    {
        // Deferred via Select, so each enumeration of the result creates new wrapper instances.
        return models.Select(Create);
    }
}
