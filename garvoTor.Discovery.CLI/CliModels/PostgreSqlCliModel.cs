/*
 * Wraps a PostgreSqlModel for command-line editing: each nullable property reads the model and
 * writes through on change, and the equality check avoids redundant assignments. The password is
 * held in a private field that the getter returns, and only non-null values reach the model, so
 * setting null clears the field but keeps the model's password. Save and cancel delegate to the
 * injected service with Model, while loading and discovery generation route the service, the
 * storage adapter factory and, for file output, the settings manager into base-class helpers.
 */
using System.Collections.Generic;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Config;
namespace garvoTor.Discovery.CLI.CliModels;

public class PostgreSqlCliModel : BaseCliModel<PostgreSqlModel>, ICliModel
{
    private readonly IService<PostgreSqlModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    public PostgreSqlCliModel(IService<PostgreSqlModel> service, SettingsManager settingsManager, PostgreSqlModel model, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger)
    : base(model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }

    #region Lookup References
    /// <summary>
    /// A single-entry list, rebuilt on every read.
    /// </summary>
    public static IList<string> AuthenticationTypes => [PostgreSqlModel.PasswordAuthentication];
    #endregion

    #region Properties
    public string? Server
    {
        get => Model.Server;
        set
        {
            // Strings are compared by value, so an unchanged value returns without touching the
            // model.
            if (value == Model.Server)
            {
                return;
            }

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
    /// Independent of the model, so a password already in the model reads back as null here until
    /// one is set.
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

            // Null is kept out of the model, so clearing the field never erases the stored
            // password.
            if (value != null)
            {
                Model.Password = value;
            }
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

            // Assigned without !, so a differing null goes into the model as is.
            Model.Schema = value;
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
        // A constant string for this source type.
        return "PostgreSQL";
    }
    #endregion
}
