/*
 * Wraps a MySqlModel for the command-line layer: its connection fields are exposed as properties
 * that write straight through to the model, and save, cancel, load and discovery generation are
 * handed to the injected service. Each setter writes only when the new value differs from the
 * current one. The password is kept in a field of its own and copied into the model only when it
 * is non-null. Discovery runs go through base-class helpers, and the file variant also needs the
 * settings manager and an output path.
 */
using garvoTor.Discovery.CLI.Attributes;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Messaging;

namespace garvoTor.Discovery.CLI.CliModels;

public class MySqlCliModel : BaseCliModel<MySqlModel>, ICliModel
{
    private readonly IService<MySqlModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    private string? _password;

    public MySqlCliModel(IService<MySqlModel> service,
                         SettingsManager settingsManager,
                         MySqlModel model,
                         IDiscoveryStorageAdapterFactory storageAdapterFactory,
                         IMessenger messenger)
        : base(model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }

    [LookupReference]
    public static IList<string> AuthenticationTypes => new List<string>() { MySqlModel.MySqlAuthentication };

    public string Server
    {
        get => Model.Server;
        set
        {
            // The default string comparer is ordinal and case-sensitive, so "Db1" and "db1" count
            // as different and the model is written. All setters here use the same early return.
            if (EqualityComparer<string>.Default.Equals(value, Model.Server))
            {
                return;
            }

            Model.Server = value;
        }
    }

    public string Database
    {
        get => Model.Database;
        set
        {
            if (EqualityComparer<string>.Default.Equals(value, Model.Database))
            {
                return;
            }

            Model.Database = value;
        }
    }

    public string AuthenticationType
    {
        get => Model.AuthenticationType;
        set
        {
            if (EqualityComparer<string>.Default.Equals(value, Model.AuthenticationType))
            {
                return;
            }

            Model.AuthenticationType = value;
        }
    }

    public string User
    {
        get => Model.User;
        set
        {
            if (EqualityComparer<string>.Default.Equals(value, Model.User))
            {
                return;
            }

            Model.User = value;
        }
    }

    public string? Password
    {
        // Returns the local copy, not Model.Password, so a model that arrives with a password
        // still reports null here until a value is set.
        get => _password;
        set
        {
            if (EqualityComparer<string?>.Default.Equals(value, _password))
            {
                return;
            }

            _password = value;

            // Setting null clears only the local copy and leaves Model.Password as it was. For
            // example, after setting "a" and then null, the getter returns null while the model
            // keeps "a".
            if (value is not null)
            {
                Model.Password = value;
            }
        }
    }

    public async Task<bool> SaveConfigurationAsync()
    {
        // Passes the service's success flag through unchanged.
        return await _service.SaveConfigurationAsync(Model);
    }

    public void CancelConfiguration()
    {
        _service.CancelConfiguration(Model);
    }

    public async Task LoadSourceSystemData()
    {
        await LoadSourceSystemDataInternAsync(_service);
    }

    public async Task GenerateDiscoveryWithApiStorageAdapter()
    {
        await GenerateDiscoveryWithApiStorageAdapterInternAsync(_service, _storageAdapterFactory);
    }

    public async Task GenerateDiscoveryWithFileStorageAdapter(string outputPath)
    {
        // The base helper also receives the settings manager and the caller's output path.
        await GenerateDiscoveryWithFileStorageAdapterInternAsync(_service, _storageAdapterFactory, _settingsManager, outputPath);
    }

    /// <summary>
    /// Fixed label naming this wrapper's discovery kind.
    /// </summary>
    public string DiscoveryType() => "MySQL";
}
