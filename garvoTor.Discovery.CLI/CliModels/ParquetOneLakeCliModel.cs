/*
 * Exposes a ParquetOneLakeModel to the command line as nullable string properties that read from
 * the wrapped model and write through to it, skipping the write when the new value equals the
 * current one. The client secret works differently: its getter returns a private field, and only
 * non-null values are copied into the model, so assigning null empties the field but leaves the
 * model's secret untouched. Save and cancel hand Model to the injected service, while load and
 * discovery generation pass the service, storage adapter factory and settings manager to
 * base-class helpers. Two static lists marked with LookupReference supply the allowed
 * authentication and path types.
 */
using System.Collections.Generic;
using garvoTor.Discovery.CLI.Attributes;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Handlers.DataFormatHandler;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;
using garvoTor.Discovery.Config;
namespace garvoTor.Discovery.CLI.CliModels;

public class ParquetOneLakeCliModel : BaseCliModel<ParquetOneLakeModel>, ICliModel
{
    private readonly IService<ParquetOneLakeModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    public ParquetOneLakeCliModel(IService<ParquetOneLakeModel> service, SettingsManager settingsManager, ParquetOneLakeModel model, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger)
        : base(model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }

    #region Lookup References
    /// <summary>
    /// Expression-bodied with a collection expression, so every read builds a new list, and adding
    /// to the result changes nothing seen by later reads.
    /// </summary>
    [LookupReference]
    public static IList<string> AuthenticationTypes => [ParquetOneLakeModel.DefaultAzureCredentialAuthentication, ParquetOneLakeModel.ServicePrincipalAuthentication];

    /// <summary>
    /// Path types come from ParquetDeltaHandler constants rather than from the model, in this fixed
    /// order.
    /// </summary>
    [LookupReference]
    public static IList<string> PathTypes => [ParquetDeltaHandler.MultipleFoldersPathType, ParquetDeltaHandler.DeltaParquetEntityPathType, ParquetDeltaHandler.SingleFileFilePathType];
    #endregion

    #region Properties
    public string? Workspace
    {
        get => Model.Workspace;
        set
        {
            // String == compares by value, so reassigning an equal string, or null when the model
            // already holds null, leaves the model untouched.
            if (value == Model.Workspace)
            {
                return;
            }

            // The ! only silences the nullable warning, so a differing null is still written to
            // the model.
            Model.Workspace = value!;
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

    public string? TenantId
    {
        get => Model.TenantId;
        set
        {
            if (value == Model.TenantId)
            {
                return;
            }

            Model.TenantId = value!;
        }
    }

    public string? ServicePrincipalClientId
    {
        get => Model.ServicePrincipalClientId;
        set
        {
            if (value == Model.ServicePrincipalClientId)
            {
                return;
            }

            Model.ServicePrincipalClientId = value!;
        }
    }

    /// <summary>
    /// Starts null and is filled only through the setter, so a secret the model already holds never
    /// shows up through the getter.
    /// </summary>
    private string? _servicePrincipalClientSecret;
    public string? ServicePrincipalClientSecret
    {
        get => _servicePrincipalClientSecret;
        set
        {
            if (value == _servicePrincipalClientSecret)
            {
                return;
            }

            _servicePrincipalClientSecret = value;

            // The guard keeps a cleared secret from erasing the model's copy.
            if (value != null)
            {
                Model.ServicePrincipalClientSecret = value;
            }
        }
    }

    public string? FilePathType
    {
        get => Model.FilePathType;
        set
        {
            if (value == Model.FilePathType)
            {
                return;
            }

            Model.FilePathType = value!;
        }
    }

    public string? FilePath
    {
        get => Model.FilePath;
        set
        {
            if (value == Model.FilePath)
            {
                return;
            }

            Model.FilePath = value!;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// The service's bool result is passed back unchanged.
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
        // outputPath is forwarded untouched, and the settings manager goes only to this variant.
        await GenerateDiscoveryWithFileStorageAdapterInternAsync(_service, _storageAdapterFactory, _settingsManager, outputPath);
    }

    public string DiscoveryType()
    {
        return "ParquetOneLake";
    }
    #endregion
}
