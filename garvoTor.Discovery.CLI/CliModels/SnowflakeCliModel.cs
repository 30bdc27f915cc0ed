/*
 * Presents a SnowflakeModel as nullable string properties for the command line, each reading the
 * model and writing through only when the value changes. Only the password lives in a private
 * field returned by its getter, and it reaches the model only when non-null, so setting null
 * clears the field but not the model. No lookup lists are defined. Save and cancel go straight to
 * the injected service with Model, while loading and both discovery paths pass the service and
 * storage adapter factory, plus the settings manager for file output, to base-class helpers.
 */
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Config;
namespace garvoTor.Discovery.CLI.CliModels;

public class SnowflakeCliModel : BaseCliModel<SnowflakeModel>, ICliModel
{
    private readonly IService<SnowflakeModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    public SnowflakeCliModel(IService<SnowflakeModel> service, SettingsManager settingsManager, SnowflakeModel model, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger)
    : base(model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }

    #region Properties
    public string? Database
    {
        get => Model.Database;
        set
        {
            // String == compares contents, so equal values are skipped.
            if (value == Model.Database)
            {
                return;
            }

            // The ! suppresses only the compiler warning, so a differing null still reaches the
            // model.
            Model.Database = value!;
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
    /// Starts null regardless of the model, so an existing model password is not visible through
    /// the getter.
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

            // Prevents a null from wiping the model's password.
            if (value != null)
            {
                Model.Password = value;
            }
        }
    }

    public string? Account
    {
        get => Model.Account;
        set
        {
            if (value == Model.Account)
            {
                return;
            }

            // Account, Role and Warehouse are assigned without !, so a differing null passes
            // through as is.
            Model.Account = value;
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

            Model.Schema = value!;
        }
    }

    public string? Role
    {
        get => Model.Role;
        set
        {
            if (value == Model.Role)
            {
                return;
            }

            Model.Role = value;
        }
    }

    public string? Warehouse
    {
        get => Model.Warehouse;
        set
        {
            if (value == Model.Warehouse)
            {
                return;
            }

            Model.Warehouse = value;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Returns the service's bool unchanged.
    /// </summary>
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
        return "Snowflake";
    }
    #endregion
}
