/*
 * Adapts a SqlServerModel to the command line: nullable string properties read the model and write
 * through only on change. The password is kept in a private field that its getter returns, and
 * only a non-null password is copied to the model, so setting null clears the field while the
 * model keeps its value. A static list marked LookupReference offers three authentication types.
 * Save and cancel pass Model to the injected service, while loading and discovery generation hand
 * the service, the storage adapter factory and, for file output, the settings manager to
 * base-class helpers.
 */
using System.Collections.Generic;
using garvoTor.Discovery.CLI.Attributes;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Config;
namespace garvoTor.Discovery.CLI.CliModels;

public class SqlServerCliModel : BaseCliModel<SqlServerModel>, ICliModel
{
    private readonly IService<SqlServerModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    public SqlServerCliModel(IService<SqlServerModel> service, SettingsManager settingsManager, SqlServerModel model, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger)
        : base(model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }

    #region Lookup References
    /// <summary>
    /// A new list on each read, holding the three SqlServerModel constants in this order.
    /// </summary>
    [LookupReference]
    public static IList<string> AuthenticationTypes => [SqlServerModel.SqlServerAuthentication, SqlServerModel.WindowsAuthentication, SqlServerModel.ActiveDirectoryInteractiveAuthentication];
    #endregion

    #region Properties
    public string? Server
    {
        get => Model.Server;
        set
        {
            // Equal strings, including null against null, return early with no write.
            if (value == Model.Server)
            {
                return;
            }

            // The ! quiets the nullable warning only, so a differing null is still stored.
            Model.Server = value!;
        }
    }

    public string? Database
    {
        get => Model.Database;
        set
        {
            if (value == Model.Database)
            {
                return;
            }

            Model.Database = value!;
        }
    }

    public string? Schema
    {
        get => Model.Schema;
        set
        {
            if (value == Model.Schema)
            {
                return;
            }

            // Schema is assigned without !, so null passes through to the model.
            Model.Schema = value;
        }
    }

    public string? AuthenticationType
    {
        get => Model.AuthenticationType;
        set
        {
            if (value == Model.AuthenticationType)
            {
                return;
            }

            Model.AuthenticationType = value!;
        }
    }

    public string? User
    {
        get => Model.User;
        set
        {
            if (value == Model.User)
            {
                return;
            }

            Model.User = value!;
        }
    }

    /// <summary>
    /// Starts out unrelated to the model, so a password the model already has reads as null.
    /// </summary>
    private string? _password;
    public string? Password
    {
        get => _password;
        set
        {
            if (value == _password)
            {
                return;
            }

            _password = value;

            // Null never reaches the model, which keeps its existing password.
            if (value != null)
            {
                Model.Password = value;
            }
        }
    }
    #endregion

    #region Methods
    public async Task<bool> SaveConfigurationAsync()
    {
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
        await GenerateDiscoveryWithFileStorageAdapterInternAsync(_service, _storageAdapterFactory, _settingsManager, outputPath);
    }

    public string DiscoveryType()
    {
        return "SQL Server";
    }
    #endregion
}
