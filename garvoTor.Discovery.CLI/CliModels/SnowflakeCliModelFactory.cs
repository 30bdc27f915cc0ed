/*
 * Creates SnowflakeCliModel wrappers that share one set of dependencies captured by the primary
 * constructor.
 */
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Config;
namespace garvoTor.Discovery.CLI.CliModels;

public class SnowflakeCliModelFactory(IService<SnowflakeModel> service, SettingsManager settingsManager, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger) : ICliModelFactory<SnowflakeCliModel, SnowflakeModel>
{
    public SnowflakeCliModel Create(SnowflakeModel model)
    {
        // Every call yields a fresh wrapper, even for a model that is already wrapped.
        return new SnowflakeCliModel(service, settingsManager, model, storageAdapterFactory, messenger);
    }
        
    public IEnumerable<SnowflakeCliModel> Create(IEnumerable<SnowflakeModel> models)
    {
        // Select defers creation until enumeration and repeats it on each pass.
        return models.Select(Create);
    }
}
