/*
 * Binds a Parquet or Delta folder model on Azure storage to command-line properties. Each property
 * reads and writes straight through to Model, except the account key, which reads from a local
 * copy. Save, cancel, load and discovery calls pass Model, the service, the storage adapter
 * factory and the settings manager on to the service or to helpers inherited from BaseCliModel, so
 * this class holds no workflow of its own.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using garvoTor.Discovery.CLI.Attributes;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Handlers.DataFormatHandler;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.CLI.CliModels;

/// <summary>
/// Binds the Parquet/Delta-on-Azure model to the command line; the account key is held locally so
/// its getter never shows the stored value.
/// </summary>
public class DeltaParquetFolderAzureCliModel : BaseCliModel<DeltaParquetFolderAzureModel>, ICliModel
{
    private readonly IService<DeltaParquetFolderAzureModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    /// <summary>
    /// Model and messenger go to the base constructor; the other three dependencies are kept only
    /// for the delegating methods below.
    /// </summary>
    public DeltaParquetFolderAzureCliModel(IService<DeltaParquetFolderAzureModel> service, SettingsManager settingsManager, DeltaParquetFolderAzureModel model, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger) : base(model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }

    /// <summary>
    /// Values come from the handler constants.
    /// </summary>
    [LookupReference]
    public static IList<string> PathTypes => new List<string>
    {
        ParquetDeltaHandler.MultipleFoldersPathType,
        ParquetDeltaHandler.DeltaParquetEntityPathType,
        ParquetDeltaHandler.SingleFileFilePathType
    };
    
    public string FilePathType
    {
        get => Model.FilePathType;
        set
        {
            // Setters return early when the new value equals what Model holds, so writing the same
            // string again never touches Model; FilePath, AzureServiceUri and
            // AzureStorageAccountName repeat this pattern.
            if (value == Model.FilePathType)
            {
                return;
            }

            Model.FilePathType = value;
        }
    }

    public string FilePath
    {
        get => Model.FilePath;
        set
        {
            if (value == Model.FilePath)
            {
                return;
            }

            Model.FilePath = value;
        }
    }

    public string AzureServiceUri
    {
        get => Model.AzureServiceUri;
        set
        {
            if (value == Model.AzureServiceUri)
            {
                return;
            }

            Model.AzureServiceUri = value;
        }
    }

    public string AzureStorageAccountName
    {
        get => Model.AzureStorageAccountName;
        set
        {
            if (value == Model.AzureStorageAccountName)
            {
                return;
            }

            Model.AzureStorageAccountName = value;
        }
    }

    /// <summary>
    /// Starts null whatever Model already stores, so the stored key is never returned.
    /// </summary>
    private string _azureStorageAccountKey;
    public string AzureStorageAccountKey
    {
        get => _azureStorageAccountKey;
        set
        {
            // Compares against the local copy, not Model. If the field is still null and Model
            // already holds a key, setting that same key again still writes it to Model, because
            // the key differs from null.
            if (value == _azureStorageAccountKey)
            {
                return;
            }

            _azureStorageAccountKey = value;
            // A null write leaves the stored key in Model unchanged.
            if (value != null)
                Model.AzureStorageAccountKey = value;
        }
    }
    
    /// <summary>
    /// Saves Model as it stands, including any key written through AzureStorageAccountKey, and
    /// returns the service's result.
    /// </summary>
    public async Task<bool> SaveConfigurationAsync() => await _service.SaveConfigurationAsync(Model);

    public void CancelConfiguration() => _service.CancelConfiguration(Model);

    public async Task LoadSourceSystemData() => await LoadSourceSystemDataInternAsync(_service);
    
    public async Task GenerateDiscoveryWithApiStorageAdapter() => await GenerateDiscoveryWithApiStorageAdapterInternAsync(_service, _storageAdapterFactory);

    /// <summary>
    /// Only the file-based variant needs the settings manager, which is passed along with
    /// outputPath.
    /// </summary>
    public async Task GenerateDiscoveryWithFileStorageAdapter(string outputPath) => await GenerateDiscoveryWithFileStorageAdapterInternAsync(_service, _storageAdapterFactory, _settingsManager, outputPath);
    
    /// <summary>
    /// Label shown to the user; it must differ from the other source types.
    /// </summary>
    public string DiscoveryType() => "Parquet Azure";
}
