/*
 * Wraps a UnityCatalogModel for command-line use, exposing workspace URL, catalog and schema names
 * that read the model and write through only when changed. The personal access token is held in a
 * private field returned by its getter and copied to the model only when non-null, so setting null
 * clears the field but leaves the model's token. Save and cancel delegate to the injected service
 * with Model, while loading and discovery generation pass the service, the storage adapter factory
 * and, for file output, the settings manager to base-class helpers.
 */
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Config;
namespace garvoTor.Discovery.CLI.CliModels;

public class UnityCatalogCliModel : BaseCliModel<UnityCatalogModel>, ICliModel
{
    private readonly IService<UnityCatalogModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    public UnityCatalogCliModel(IService<UnityCatalogModel> service, SettingsManager settingsManager, UnityCatalogModel model, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger)
        : base(model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }

    #region Properties
    public string? WorkspaceUrl
    {
        get => Model.WorkspaceUrl;
        set
        {
            // Strings are compared by value, so an unchanged value returns without assigning.
            if (value == Model.WorkspaceUrl)
            {
                return;
            }

            // There is no ! here, so a differing null is written to the model as is, the same as
            // in the catalog and schema setters.
            Model.WorkspaceUrl = value;
        }
    }

    /// <summary>
    /// Starts null, so a token already in the model is not visible through the getter.
    /// </summary>
    private string? _personalAccessToken;
    public string? PersonalAccessToken
    {
        get => _personalAccessToken;
        set
        {
            if (value == _personalAccessToken)
            {
                return;
            }

            _personalAccessToken = value;

            // The guard keeps null from overwriting the model's token.
            if (value != null)
            {
                Model.PersonalAccessToken = value;
            }
        }
    }

    public string? CatalogName
    {
        get => Model.CatalogName;
        set
        {
            if (value == Model.CatalogName)
            {
                return;
            }

            Model.CatalogName = value;
        }
    }

    public string? SchemaName
    {
        get => Model.SchemaName;
        set
        {
            if (value == Model.SchemaName)
            {
                return;
            }

            Model.SchemaName = value;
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
        return "Unity Catalog";
    }
    #endregion
}
