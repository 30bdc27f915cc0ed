/*
 * Wraps an OracleModel for the command-line layer. User id, server, database, schema, privilege
 * type and authentication type write straight through to the model, while save, cancel, load and
 * discovery generation are delegated to the injected service. The two static lookup lists supply
 * the allowed authentication and privilege values. Setters skip the write when the value is
 * unchanged, and the password is held locally and copied into the model only when non-null. The
 * file-based discovery run additionally passes the settings manager and the caller's output path
 * to the base helper.
 */
using garvoTor.Discovery.CLI.Attributes;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Messaging;

namespace garvoTor.Discovery.CLI.CliModels;

public class OracleCliModel : BaseCliModel<OracleModel>, ICliModel
{
    private readonly IService<OracleModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    private string? _password;

    public OracleCliModel(IService<OracleModel> service,
                          SettingsManager settingsManager,
                          OracleModel model,
                          IDiscoveryStorageAdapterFactory storageAdapterFactory,
                          IMessenger messenger)
        : base(model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }

    [LookupReference]
    public static IList<string> AuthenticationTypes => new List<string>() { OracleModel.PasswordAuthentication };

    [LookupReference]
    public static IList<string> PrivilegeTypes => new List<string>() { OracleModel.UserPrivilegeType, OracleModel.DbaPrivilegeType };

    public string UserId
    {
        get => Model.UserId;
        set
        {
            // Ordinal, case-sensitive comparison: a value that differs only in letter case is
            // still written to the model.
            if (EqualityComparer<string>.Default.Equals(value, Model.UserId))
            {
                return;
            }

            Model.UserId = value;
        }
    }

    public string? Password
    {
        // Reads the local copy rather than Model.Password, so this is null until a password is
        // assigned through this property.
        get => _password;
        set
        {
            if (EqualityComparer<string?>.Default.Equals(value, _password))
            {
                return;
            }

            _password = value;

            // A null assignment clears only the local copy, and the model keeps its previous
            // password. For example, after setting "x" and then null, the getter returns null
            // while Model.Password is still "x".
            if (value is not null)
            {
                Model.Password = value;
            }
        }
    }

    public string Server
    {
        get => Model.Server;
        set
        {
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

    public string Schema
    {
        get => Model.Schema;
        set
        {
            if (EqualityComparer<string>.Default.Equals(value, Model.Schema))
            {
                return;
            }

            Model.Schema = value;
        }
    }

    public string PrivilegeType
    {
        get => Model.PrivilegeType;
        set
        {
            if (EqualityComparer<string>.Default.Equals(value, Model.PrivilegeType))
            {
                return;
            }

            Model.PrivilegeType = value;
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

    public async Task<bool> SaveConfigurationAsync()
    {
        // Returns whatever success flag the service reports.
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
        // Unlike the API variant, this path also needs the settings manager and an output path.
        await GenerateDiscoveryWithFileStorageAdapterInternAsync(_service, _storageAdapterFactory, _settingsManager, outputPath);
    }

    /// <summary>
    /// Constant label for this discovery kind.
    /// </summary>
    public string DiscoveryType() => "Oracle";
}
